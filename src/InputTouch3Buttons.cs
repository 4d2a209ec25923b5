/*
 * Reads lateral and jump input from touch regions, falling back to arrow keys and, for jump,
 * joystick buttons 0 to 3. Each read also presses or releases the matching PixelButton, so both
 * getters are meant to be polled every frame. Initialize tints the buttons and label, then
 * recenters the move controls.
 */
using UnityEngine;

public class InputTouch3Buttons : InputAbstraction {

    public InputRegion leftRightRegion;
    public InputRegion jumpRegion;
    public float leftPos = 0.33f;
    public float rightPos = 0.66f;
    public PixelButton jumpButton;
    public PixelButton rightButton;
    public PixelButton leftButton;    
    public KeyCode keyLeft = KeyCode.LeftArrow;
    public KeyCode keyRight = KeyCode.RightArrow;
    public KeyCode keyJump = KeyCode.UpArrow;
    

    public void CheckFields() {
        Dbg.NotNull(leftRightRegion, "InputTouch3Buttons->leftRightRegion");
        Dbg.NotNull(jumpRegion, "InputTouch3Buttons->jumpRegion");
        // leftPos and rightPos must satisfy 0 ≤ leftPos ≤ rightPos ≤ 1 so that the interpolation
        // zone between them is well formed.
        Dbg.InRange(leftPos, 0.0f, rightPos, "InputTouch3Buttons->leftPos");
        Dbg.InRange(rightPos, leftPos, 1.0f, "InputTouch3Buttons->rightPos");
    }


    public void Awake() {
        CheckFields();
    }

    
    public void Initialize(PixelButton jump, PixelButton left, PixelButton right, PackedSprite moveLabel, Color buttonColor, Camera hudCam) {
        jumpButton = jump;
        leftButton = left;
        rightButton = right;
        if (jumpButton)
            jumpButton.packedSprite.SetColor(buttonColor);
        if (leftButton)
            leftButton.packedSprite.SetColor(buttonColor);
        if (rightButton)
            rightButton.packedSprite.SetColor(buttonColor);
        if (moveLabel)
            moveLabel.SetColor(buttonColor);
            
        PositionMoveButtons(left, right, moveLabel, hudCam);
    }
    

    protected void PositionMoveButtons(PixelButton left, PixelButton right, PackedSprite moveLabel, Camera hudCam) {
        float aspect = (float)(Screen.width)/(float)(Screen.height);
        // Takes the midpoint of the interpolation zone as a screen fraction, recenters it on 0 and
        // scales by the full view width. For example, posx 0, sizex 1 and the defaults give
        // -0.005, and with orthographicSize 5 and aspect 1.6 that is -0.08.
        float xNew = (leftRightRegion.posx + leftRightRegion.sizex * (rightPos+leftPos)/2f - 0.5f) * hudCam.orthographicSize * aspect * 2.0f;
    
        // All three objects move by the same offset, so their layout relative to one another is
        // kept.
        float shift = xNew - moveLabel.transform.position.x;
        moveLabel.transform.Translate(shift, 0, 0);
        left.transform.Translate(shift, 0, 0);
        right.transform.Translate(shift, 0, 0);            
    }


    public override float GetLateralControl() {
        float lateral;
        
        if (leftRightRegion.IsTouched()) {
            Vector2 touchedPos = leftRightRegion.GetTouchPosition();
            if (touchedPos.x < leftPos) {
                lateral = -1;
            }
            else if (touchedPos.x > rightPos) {
                lateral = 1;
            }            
            else {
                // Maps x linearly across the zone as 2·ratio − 1; with the defaults, x 0.495 gives
                // 0 and x 0.6 gives about 0.64.
                float ratio = (touchedPos.x - leftPos) / (rightPos - leftPos);
                lateral = 1f*ratio - 1f*(1f-ratio);
            }
        }
        else if (Input.GetKey(keyLeft))
            lateral = -1;
        else if (Input.GetKey(keyRight))
            lateral = 1;            
        else 
            lateral = 0;
        
        
        if (leftButton) {
            if (lateral < 0)
                leftButton.AnimatePress();
            else
                leftButton.AnimateRelease();
        }
        if (rightButton) {
            if (lateral > 0)
                rightButton.AnimatePress();
            else
                rightButton.AnimateRelease();
        }
        
        
        return lateral;
    }
	
	
	public override bool GetJump() {
        bool jump = jumpRegion.IsTouched() || Input.GetKey(keyJump)
                || Input.GetKey(KeyCode.JoystickButton0) || Input.GetKey(KeyCode.JoystickButton1)
                || Input.GetKey(KeyCode.JoystickButton2) || Input.GetKey(KeyCode.JoystickButton3);
        if (jumpButton) {
            if (jump)
                jumpButton.AnimatePress();
            else
                jumpButton.AnimateRelease();
        }
        return jump;
	}
	
}
