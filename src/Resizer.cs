/*
 * Scales a UI object by the screen height relative to a 600-pixel reference, and points its text
 * or sprite at a camera found by name.
 */
using UnityEngine;

public class Resizer : MonoBehaviour 
{
	protected static float heightRatio = 0;
	protected const int REFERENCE_HEIGHT = 600;
	protected Vector3 scale;
	public SpriteText spriteText;
	public PackedSprite packedSprite;
	public string cameraName;
	
	public virtual void Awake()
	{
		if (spriteText != null && cameraName != null)
		{
			GameObject cameraObject = GameObject.Find(cameraName);
			if (cameraObject != null)
				spriteText.renderCamera = cameraObject.camera;
			else
				Debug.LogError("Camera " + cameraName + " does not exist in object " + name);
		}
		if (packedSprite != null && cameraName != null)
		{
			GameObject cameraObject = GameObject.Find(cameraName);
			if (cameraObject != null)
				packedSprite.renderCamera = cameraObject.camera;
			else
				Debug.LogError("Camera " + cameraName + " does not exist in object " + name);
		}
		// The ratio is static and is computed once, by the first Resizer to wake; for example, a
		// 900-pixel-high screen gives 1.5.
		if (heightRatio == 0)
		{
			heightRatio = Screen.height / (float)REFERENCE_HEIGHT;
		}
		// This multiplies the scale already set on the object.
		this.transform.localScale *= heightRatio;
		scale = this.transform.localScale;
    }
}
