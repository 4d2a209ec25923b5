/*
 * Lowers the frame rate on purpose by running workload random Pow calls every frame.
 */
using UnityEngine;

public class FPSLimitator : MonoBehaviour {
	public double result;
	public int workload = 100000;
	void Update () {
		long work = workload;
		System.Random rand = new System.Random ();
		result = 2.0;
		while (work-- > 0) {
			result = Mathf.Pow((float)result, (float)rand.NextDouble());	
		}
	}
}
