/*
 * Pushes the world's lighting settings into targetModel's material once: the grid size, the light
 * buffer texture, the sun colour and direction, the ambient factor and the upward ambient colour.
 * This happens on the first frame where the world and its light buffer both exist.
 */
using UnityEngine;

public class AmbientUpdater : MonoBehaviour {

    private bool initialized;
    public GameObject targetModel;

	// Update is called once per frame
	public void Update() {
        if (!initialized)
        {
            CellWorld world = CellWorld.GetWorld();
            if ((world) && (world.lightBuffer))
            {
                // Renderer.material gives this renderer its own material instance, so other users
                // of the shared asset are left unchanged.
                Material mat=targetModel.GetComponentInChildren<Renderer>().material;
                mat.SetFloat("_gridX",world.cellX);
                mat.SetFloat("_gridY",world.cellY);
                mat.SetTexture("_LB", world.lightBuffer);
                mat.SetColor("_SunColor", world.sunColor);
                mat.SetVector("_SunDir", world.sunDirection);
                mat.SetFloat("_Ambient", world.ambientFactor);
                mat.SetColor("_Up", world.upAmbientColor);
                
                // The flag is set only after every property is written, so frames that run before
                // the world is ready just try again.
                initialized = true;
            }
        }
	}
}
