using UnityEngine;

/// <summary>
/// Determines where an editable display is on the screen, for use by the shaders
/// that are in charge of drawing it.
/// </summary>
public class DisplayRegion : MonoBehaviour {

    public float posx;
    public float posy;
    public float sizex;
    public float sizey;
    public bool liveUpdate;
    
    protected Material currentMaterial;

	
	public void CheckFields() {
		Dbg.NotNull(currentMaterial, "DisplayRegion->currentMaterial");
	}

	
	/// <summary>
	/// Tells the shader the region where the display is.
	/// </summary>
	public virtual void UpdateShader() {
		// Renderer.material gives an instance copy, so it is fetched once and reused.
		if (!currentMaterial)
   			currentMaterial = renderer.material;
   			
        currentMaterial.SetFloat("_CenterX", posx);
        currentMaterial.SetFloat("_CenterY", posy);
        currentMaterial.SetFloat("_SizeX", sizex);
        currentMaterial.SetFloat("_SizeY", sizey);
	}


	public void Awake() {
        currentMaterial = renderer.material;
		CheckFields();
		UpdateShader();
	}

	
	/// <summary>
	/// With liveUpdate off, changes to the public fields reach the shader only through SetPos or
	/// UpdateShader.
	/// </summary>
	public void Update() {
		if (liveUpdate) {
			UpdateShader();
		}
	}
	
	
	/// <summary>
	/// Definitely change this display's position.
	/// </summary>
	public void SetPos(Vector2 pos) {
		posx = pos.x;
		posy = pos.y;
		UpdateShader();
	}
	
	
}
