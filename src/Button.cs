using UnityEngine;

/// <summary>
/// A button that uses one of two colors: text or inactive.
/// This class should be attached to a box or a plane.
/// This class needs the shader BoxButton.shader to work.
/// When this object is clicked, it can either call an action,
/// or send a message.
/// </summary>
public class Button : InputRegion, ButtonIF {
	
	public Transform cam;
	public StartMenu.Action myAction;
	public StartMenu menu;
	
	public float _r = 1;
	public float _l = 1;
	public float _rows = 1.0f;
	public float _shift = 0.0f;
	public bool _customRowCount = false;
	
	public bool buttonEnabled = true;
    
    // animation for press
    float animStartTime = -10;
    float animDuration = 0.2f;	// in seconds
    public float maxScale = 0.5f;
    public float size = 1.0f;	// size of touched region compared to graphics [0, 1]
    Vector3 initLocalScale;
    Vector3 initLocalPos;
    bool inAnimation = false;
    bool pressed = false;
    
    bool touched = false;


    /// <summary>
    /// Restarts the press pulse; the rest pose is captured only when idle so a repeated click never
    /// records an enlarged scale as the base.
    /// </summary>
    public virtual void Action() {
        animStartTime = Time.time;
        if (!inAnimation) {
            initLocalPos = transform.localPosition;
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


    /// <summary>
    /// Upon starting, calculates and update the shader's values.
    /// </summary>
    private void Awake() {
        // The rest pose is captured before the first Update so an early press has a base to return
        // to.
        initLocalScale = transform.localScale;
        initLocalPos = transform.localPosition;
        // Calculate coordinates of texture mapping
    	Update();
    }
    
    
	public void Enable(bool enable) {
		buttonEnabled = enable;
	}
	
	
	/// <summary>
	/// Changes the shader's properties to style its appearence and therefore act like button is active.
	/// Shader variables modified here : _Color, _BGColor, _blend
	/// </summary>
    public void SetStyle(StartMenu.ButtonStyle style) {
		Renderer modelRenderer = gameObject.GetComponent<Renderer>();

    	if (modelRenderer != null) {
	    	switch(style) {
	    		case StartMenu.ButtonStyle.Text:
					SetColor(modelRenderer.material, Parameters.colorText, Parameters.colorTextOutline, Parameters.colorBlendText);
	    			break;
	    		case StartMenu.ButtonStyle.Active:
					SetColor(modelRenderer.material, Parameters.colorActive, Parameters.colorActiveOutline, Parameters.colorBlendActive);
	    			break;
	    		case StartMenu.ButtonStyle.Inactive:
					SetColor(modelRenderer.material, Parameters.colorInactive, Parameters.colorInactiveOutline, Parameters.colorBlendInactive);
	    			break;
	    		case StartMenu.ButtonStyle.Disabled:
					SetColor(modelRenderer.material, Parameters.colorDisabled, Parameters.colorDisabledOutline, Parameters.colorBlendDisabled);
	    			break;	    			    			
	    	}
    	}
    	else
    		Debug.LogError("ERROR: StartMenu->SetButtonStyle() : Button '"+name+"' has no renderer");
    }
    
    
    public void EnableAndSetStyle(bool enable) {
    	Enable(enable);
		SetStyle( enable ? StartMenu.ButtonStyle.Active : StartMenu.ButtonStyle.Disabled );
    }


    /// <summary>
    /// Changes the text color and background color of the button.
    /// </summary>
    public void SetColor(Material material, Color fg, Color bg, float blending) {
        material.SetColor("_Color", fg);
        material.SetColor("_BGColor", bg);
        material.SetFloat("_blend", blending);
    }
    
    
    /// <summary>
    /// Ignored while held, so holding does not restart the grow phase each frame.
    /// </summary>
    public void AnimatePress() {
    	if (pressed)
    		return;
    	
        animStartTime = Time.time;
        if (!inAnimation) {
            initLocalPos = transform.localPosition;
            initLocalScale = transform.localScale;
            inAnimation = true;
        }
        pressed = true;
    }
    
    
    public void AnimateRelease() {
    	if (!pressed)
    		return;
        // Backdating by half the duration skips the grow phase and goes straight into shrinking,
        // finishing in animDuration/2.
        animStartTime = Time.time - animDuration/2; // this means a full de-animation will happen soon
        pressed = false;
    }
    
    
	/// <summary>
	/// Tells the shader the round of the edges (_r) and their thickness (_l).
	/// </summary>
	public void Update()
	{
		Renderer renderer = GetComponentInChildren<Renderer>();
		Material material = renderer.material;
		material.SetFloat("_r", _r);
		material.SetFloat("_l", _l);
		material.SetFloat("_shift", _shift);
		if (_customRowCount)
			material.SetFloat("_nr", _rows);
		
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
        
        // Timeline: grow over the first half to 1+maxScale, hold while pressed, then shrink over
        // the second half; e.g. maxScale 0.5 and duration 0.2 gives scale 1.25 at 0.05 s.
        if (Time.time - animStartTime < animDuration || pressed) {
            if (Time.time - animStartTime < animDuration/2) {
                transform.localScale = initLocalScale*(1 + maxScale*(2*(Time.time - animStartTime) / animDuration));
                // Position moves by half the added scale to keep the growth centred, assuming the
                // pivot is at the bottom-left corner.
                transform.localPosition = initLocalPos
                                          - new Vector3(initLocalScale.x*maxScale/2 * (2*(Time.time - animStartTime) / animDuration),
                                                        initLocalScale.y*maxScale/2 * (2*(Time.time - animStartTime) / animDuration),
                                                        0);
            }
            else if (pressed) {
                transform.localScale = initLocalScale*(1+maxScale);
                transform.localPosition = initLocalPos
                                          - new Vector3(initLocalScale.x*maxScale/2,
                                                        initLocalScale.y*maxScale/2,
                                                        0);
            }
            else {
                transform.localScale = initLocalScale*(1 + maxScale*(2-2*(Time.time - animStartTime) / animDuration));
                transform.localPosition = initLocalPos
                                          - new Vector3(initLocalScale.x*maxScale/2 * (2-2*(Time.time - animStartTime) / animDuration),
                                                        initLocalScale.y*maxScale/2 * (2-2*(Time.time - animStartTime) / animDuration),
                                                        0);
            }
		}
		else if (inAnimation) {
            transform.localScale = initLocalScale;
            transform.localPosition = initLocalPos;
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
		Vector3 botLeft = cam.InverseTransformPoint(transform.position);
        // Assumes the pivot is the bottom-left corner, so adding lossyScale reaches the top-right
        // corner.
        Vector3 topRight = cam.InverseTransformPoint(transform.position + transform.lossyScale);

		float angleV = cam.camera.fov*Mathf.PI/180;
        // Half the view height at the button's depth; x and y are then normalized so screen centre
        // is 0.5.
        float halfHeight = Mathf.Tan(angleV/2) * botLeft.z;
        float halfWidth = halfHeight * cam.camera.aspect;
        
        posx = (halfWidth + botLeft.x)/(2*halfWidth);
        posy = (halfHeight + botLeft.y)/(2*halfHeight);
	    sizex = (halfWidth + topRight.x)/(2*halfWidth) - posx;
	    sizey = (halfHeight + topRight.y)/(2*halfHeight) - posy;
	    
	    // Modify touch area
	    posx -= (size-1)*sizex/2;
	    posy -= (size-1)*sizey/2;
	    sizex *= size;
	    sizey *= size;
		
		return base.IsTouched();
	}
	
	
	public virtual void OnDestroy () {
		// Unregisters from the menu list so the menu never holds a destroyed button.
		if (menu) {
			menu.buttonList.Remove(this);
		}
	}
		
}
