/*
 * Implements a sprite button whose touch area is computed from its world position and PackedSprite
 * size, seen through a perspective camera. Without a menu, Update polls IsTouched and fires Action
 * once when a touch starts; with a menu set, Update does no touch polling. Action, AnimatePress
 * and AnimateRelease only set animStartTime, pressed and inAnimation, and Update turns that shared
 * state into a scale pulse. Initialize with a menu adds the button to menu.buttonList, and
 * OnDestroy removes it.
 */
using UnityEngine;

public class ButtonSprite : InputRegion, ButtonIF {
	
	public Transform cam;
	public StartMenu.Action myAction;
	public StartMenu menu;
	public PackedSprite packedSprite;
    public bool buttonEnabled = true;
    public float maxScale = 0.5f;
    public float size = 1.0f;
    
    // animation for press
    float animStartTime = -10;
    float animDuration = 0.2f;	// in seconds
    Vector3 initLocalScale;
    bool inAnimation = false;
    bool pressed = false;
    
    /// <summary>
    /// Remembers last frame's touch, so Action fires on the first touched frame only, not on every
    /// frame the touch lasts.
    /// </summary>
    bool touched = false;


    public virtual void Action() {
        animStartTime = Time.time;
        if (!inAnimation) {
            // The scale is captured only when no pulse is running, so a second trigger mid-pulse
            // does not save an enlarged scale as the rest size.
            initLocalScale = transform.localScale;
            inAnimation = true;
        }
    	if (myAction != null)
    		myAction();	// Launch the action associated with this button
    	
    }
    
    
    public void Initialize(StartMenu menu, StartMenu.Action action) {
    	this.cam = menu.cam;
    	this.menu = menu;
    	myAction = action;
    	menu.buttonList.Add(this);
    }


    public void Initialize(Transform cam, StartMenu.Action action) {
    	this.cam = cam;
    	this.menu = null;
    	myAction = action;
    }


    private void Awake() {
        initLocalScale = transform.localScale;
    	Update();
    }
    
    
	public void Enable(bool enable) {
		buttonEnabled = enable;
	}
	
	
    public void SetStyle(StartMenu.ButtonStyle style) {
        switch(style) {
            case StartMenu.ButtonStyle.Active:
                packedSprite.SetColor(Parameters.colorIconActive);
                break;
            case StartMenu.ButtonStyle.Inactive:
                packedSprite.SetColor(Parameters.colorIconInactive);
                break;
            case StartMenu.ButtonStyle.Disabled:
                packedSprite.SetColor(Parameters.colorDisabled);                
                break;
            case StartMenu.ButtonStyle.Text:
                packedSprite.SetColor(Parameters.colorText);
                break;            
        }
    }
    
    
    public void EnableAndSetStyle(bool enable) {
    	Enable(enable);
		SetStyle( enable ? StartMenu.ButtonStyle.Active : StartMenu.ButtonStyle.Disabled );
    }


    public void AnimatePress() {
    	if (pressed)
    		return;
    	
        animStartTime = Time.time;
        if (!inAnimation) {
            initLocalScale = transform.localScale;
            inAnimation = true;
        }
        pressed = true;
    }
    
    
    public void AnimateRelease() {
    	if (!pressed)
    		return;
        // Backdating by half the duration puts the pulse at its peak, so Update shrinks it back to
        // rest over the remaining 0.1 s.
        animStartTime = Time.time - animDuration/2; // this means a full de-animation will happen soon
        pressed = false;
    }
    
    
	public void Update()
	{		
		// Actions if the button is touched
		if ((menu == null) && buttonEnabled) {
			if (IsTouched()) {
				if (!touched)
					Action();
				touched = true;
			}
			else
				touched = false;
		}
				
        // With animDuration 0.2 and maxScale 0.5, the scale is 1.25x at 0.05 s and 1.5x at 0.1 s,
        // and it is held there while pressed. Otherwise it is back to 1.25x at 0.15 s, and after
        // 0.2 s the rest scale is restored once.
        if (Time.time - animStartTime < animDuration || pressed) {
            if (Time.time - animStartTime < animDuration/2)
                transform.localScale = initLocalScale*(1 + maxScale*(2*(Time.time - animStartTime) / animDuration));
            else if (pressed)
                transform.localScale = initLocalScale*(1+maxScale);
            else
                transform.localScale = initLocalScale*(1 + maxScale*(2-2*(Time.time - animStartTime) / animDuration));
		}
		else if (inAnimation) {
            transform.localScale = initLocalScale;
            inAnimation = false;
		}
	}
	
	
	/// <summary>
	/// This is a recalculation of the button coordinates and size.
	/// </summary>
	public override bool IsTouched() {
		if ((cam == null) || !buttonEnabled)
			return false;
		
		// Calculate the screen-relative coordinates of the button
		Vector3 botLeft = cam.InverseTransformPoint(transform.position -
									 new Vector3(transform.localScale.x*packedSprite.width*0.5f,
									 	transform.localScale.y*packedSprite.height*0.5f));
        Vector3 topRight = cam.InverseTransformPoint(transform.position +
									 new Vector3(transform.localScale.x*packedSprite.width*0.5f,
									 	transform.localScale.y*packedSprite.height*0.5f));

		// The vertical field of view in radians gives the half extents of the view at the button's
		// depth, botLeft.z.
		float angleV = cam.camera.fov*Mathf.PI/180;
        float halfHeight = Mathf.Tan(angleV/2) * botLeft.z;
        float halfWidth = halfHeight * cam.camera.aspect;
        
        // Maps camera-space x from [-halfWidth, halfWidth] to [0, 1]; for example, halfWidth 2 and
        // botLeft.x -1 give posx 0.25.
        posx = (halfWidth + botLeft.x)/(2*halfWidth);
        posy = (halfHeight + botLeft.y)/(2*halfHeight);
	    sizex = (halfWidth + topRight.x)/(2*halfWidth) - posx;
	    sizey = (halfHeight + topRight.y)/(2*halfHeight) - posy;
	    
	    // Modify touch area
	    posx -= (size-1)*sizex/2;
	    // Scales the area around its center: size 0.5 with posx 0.25 and sizex 0.2 gives posx 0.3
	    // and sizex 0.1.
	    posy -= (size-1)*sizey/2;
	    sizex *= size;
	    sizey *= size;
		
		return base.IsTouched();
	}
	
	
	public virtual void OnDestroy () {
		if (menu) {
			menu.buttonList.Remove(this);
		}
	}

}
