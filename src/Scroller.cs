/*
 * Animates a material by writing a time value to its _T property each frame: game time scaled,
 * offset by delay, and optionally wrapped to its fraction.
 */
using UnityEngine;

public class Scroller : MonoBehaviour
{
    public Material scrollMaterial;

	public float delay = 0;
	public float timeScale = 1.0f;
	public bool restrictToZeroOne = true;

    public void CheckFields()
    {
        Dbg.NotNull(scrollMaterial, "Scroller->scrollMaterial");
    }

    /*********Mono Methods**********/
    void Awake()
    {
        scrollMaterial = renderer.material;
        CheckFields();
    }
    
    // Update is called once per frame
    void Update()
    {
		
		float t = Time.time;
		t *= timeScale;
		t += delay;
		
		if (restrictToZeroOne)
		{
			// The truncating cast keeps only the fraction, so 2.75 becomes 0.75.
			t -= (int)t;
		}
		
		scrollMaterial.SetFloat("_T", t);
	}    
}
