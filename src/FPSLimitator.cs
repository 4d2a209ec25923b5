using UnityEngine;

public class FPSLimitator : MonoBehaviour {
	public double v;
	public int workload = 100000;
	void Update () {
		// Burns CPU each frame to lower the frame rate on purpose; raise workload to slow it
		// further.
		long work = workload;
		System.Random rand = new System.Random ();
		v = 2.0;
		while (work-- > 0) {
			v = Mathf.Pow((float)v, (float)rand.NextDouble());	
		}
	}
}
