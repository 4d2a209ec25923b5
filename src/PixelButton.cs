/*
 * A sprite button that runs a StartMenu.Action when pressed and plays a short scale pop. When it
 * has no menu, its own Update polls IsTouched and fires Action only on the frame a press begins.
 * Initialize with a menu adds it to menu.buttonList instead, and OnDestroy removes it. Action and
 * AnimatePress record a start time and the resting scale. Update grows the button over the first
 * half of animDuration, holds it while pressed, shrinks it over the second half, and then restores
 * the exact scale.
 */
using System;
using UnityEngine;

public class PixelButton : MonoBehaviour, ButtonIF
{
    public Transform cam;
    public StartMenu.Action myAction;
    public StartMenu menu;
    public PackedSprite packedSprite;

    protected bool touched;
    public bool buttonEnabled = true;
    protected bool inAnimation = false;
    protected bool initialized;
    /// <summary>
    /// Starts far in the past so that no animation is running before the first press.
    /// </summary>
    protected float animStartTime = -10;
    protected float animDuration = 0.2f;
    public float maxScale = 0.5f;
    /// <summary>
    /// Resting scale captured when an animation starts and restored when it ends.
    /// </summary>
    protected Vector3 initLocalScale = Vector3.zero;
    /// <summary>
    /// Multiplier on the sprite's hit area used by IsTouched.
    /// </summary>
    public float size = 1;
    private bool pressed;

    public float GetAnimationDuration()
    {
        return this.animDuration;
    }

    public virtual void Action()
    {
        animStartTime = Time.time;
        // A press during an animation restarts the timing but keeps the first resting scale, so
        // quick repeated taps do not keep enlarging the button.
        if (!inAnimation)
        {
            initLocalScale = transform.localScale;
            inAnimation = true;
        }
        if (myAction != null)
        {
            myAction();
        }
        else
        {
            UnityEngine.Debug.LogError("My action is null");
        }
    }

    public void Initialize(StartMenu menu, StartMenu.Action action)
    {
        this.cam = menu.cam;
        this.menu = menu;
        this.myAction = action;

        menu.buttonList.Add(this);
    }

    public void Initialize(StartMenu.Action action)
    {
        // cam is left as it is, so IsTouched uses whatever camera is already assigned.
        this.menu = null;
        this.myAction = action;
    }


    public void Awake()
    {
        // Runs one Update before initialized is set; AnimatePress is ignored until then.
        Update();
        initialized = true;
    }

    public void Enable(bool enable)
    {
        this.buttonEnabled = enable;
    }

    public void SetStyle(StartMenu.ButtonStyle style)
    {
        switch (style)
        {
            case StartMenu.ButtonStyle.Active:
                this.packedSprite.SetColor(Parameters.colorIconActive);
                break;
            case StartMenu.ButtonStyle.Inactive:
                this.packedSprite.SetColor(Parameters.colorIconInactive);
                break;
            case StartMenu.ButtonStyle.Disabled:
                this.packedSprite.SetColor(Parameters.colorDisabled);
                break;
            case StartMenu.ButtonStyle.Text:
                this.packedSprite.SetColor(Parameters.colorText);
                break;
        }

    }

    public void AnimatePress()
    {
        if (!initialized)
        {
            return;
        }

        if (pressed)
        {
            return;
        }

        animStartTime = Time.time;
        if (!inAnimation)
        {
            initLocalScale = transform.localScale;
            inAnimation = true;
        }
        pressed = true;
    }

    public void AnimateRelease()
    {
        if (!pressed)
        {
            return;
        }

        // Moving the start back by half the duration puts the animation at the start of its shrink
        // phase. With 0.2 s, a release at t = 5 sets the start to 4.9, so the elapsed time is 0.1
        // and the button shrinks from full size.
        animStartTime = Time.time - animDuration / 2;
        pressed = false;
    }


    public void Update()
    {
        if (menu == null)
        {
            if (IsTouched())
            {
                if (!touched)
                {
                    Action();
                }
                touched = true;

            }
            else
            {
                touched = false;
            }
        }

        if (Time.time - animStartTime < animDuration || pressed)
        {
            if (Time.time - animStartTime < animDuration / 2)
            {
                // Growth phase. With maxScale 0.5, at 0.05 s of 0.2 s the factor is 1 + 0.5 × 0.5
                // = 1.25.
                transform.localScale = initLocalScale * (1 + maxScale * (2 * (Time.time - animStartTime) / animDuration));
            }
            else if (pressed)
            {
                transform.localScale = initLocalScale * (1 + maxScale);
            }
            else
            {
                // Shrink phase: at 0.15 s the factor is 1 + 0.5 × (2 − 1.5) = 1.25, and at 0.2 s
                // it is back to 1.
                transform.localScale = initLocalScale * (1 + maxScale * (2 - 2 * (Time.time - animStartTime) / animDuration));
            }
        }
        else
        {
            if (inAnimation)
            {
                transform.localScale = initLocalScale;
                inAnimation = false;
            }
        }
    }
    
    public bool IsTouched()
    {
        if (!buttonEnabled)
        {
            return false;
        }
        // Touches take priority; the mouse is checked only when there are no touches.
        if (Input.touches.Length > 0)
        {


            foreach (Touch t in Input.touches)
            {
                float posX = t.position.x / Screen.width;
                float posY = t.position.y / Screen.height;
                float aspect = (float)Screen.width / (float)Screen.height;
                // Maps the button's world box to 0..1 screen fractions, treating the orthographic
                // camera as centred on world x = 0. With size 5 and aspect 1.5 the half-width is
                // 7.5; a button at x = 3 and width 2 spans (3 − 1 + 7.5)/15 ≈ 0.633 to 0.767.
                float minX = (transform.position.x - packedSprite.width * transform.localScale.x * size * .5f + cam.camera.orthographicSize * aspect) / (2 * cam.camera.orthographicSize * aspect);
                float maxX = (transform.position.x + packedSprite.width * transform.localScale.x * size * .5f + cam.camera.orthographicSize * aspect) / (2 * cam.camera.orthographicSize * aspect);
                float minY = (transform.position.y - packedSprite.height * transform.localScale.y * size * .5f + cam.camera.orthographicSize) / (2 * cam.camera.orthographicSize);
                float maxY = (transform.position.y + packedSprite.height * transform.localScale.y * size * .5f + cam.camera.orthographicSize) / (2 * cam.camera.orthographicSize);

                bool res = (posX >= minX && posX <= maxX && posY >= minY && posY <= maxY);
                if (res)
                {
                    return true;
                }
            }
        }
        else
        {
            if (Input.GetMouseButton(0))
            {
                float mX = (Input.mousePosition.x / Screen.width);
                float mY = Input.mousePosition.y / Screen.height;
                // The mouse path takes the aspect from the camera; the touch path computes it from
                // the screen.
                float aspect = cam.camera.aspect;
                float minX = (transform.position.x - packedSprite.width * transform.localScale.x * size * .5f + cam.camera.orthographicSize * aspect) / (2 * cam.camera.orthographicSize * aspect);
                float maxX = (transform.position.x + packedSprite.width * transform.localScale.x * size * .5f + cam.camera.orthographicSize * aspect) / (2 * cam.camera.orthographicSize * aspect);
                float minY = (transform.position.y - packedSprite.height * transform.localScale.y * size * .5f + cam.camera.orthographicSize) / (2 * cam.camera.orthographicSize);
                float maxY = (transform.position.y + packedSprite.height * transform.localScale.y * size * .5f + cam.camera.orthographicSize) / (2 * cam.camera.orthographicSize);

                // The mouse test returns at once, while the touch path tries every touch.
                return (mX >= minX && mX <= maxX && mY >= minY && mY <= maxY);


            }
        }
        return false;

    }

    public void OnDestroy()
    {
        if (menu)
        {
            menu.buttonList.Remove(this);
        }
    }
}
