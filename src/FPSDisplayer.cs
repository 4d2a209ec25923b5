/*
 * Shows frames per second as the average of the last 20 frames, kept in a ring buffer with a
 * running total.
 */
using UnityEngine;

public class FPSDisplayer : TextDisplayer {
	
	void Start() {
		Initialize (null, 0);		
	}
		
	private int pos = 0;
	private float total = 0.0f;
	float[] values = new float[20];
	
	void Update () {
		total -= values[pos];
		values[pos] = 1.0f/Time.deltaTime;
		total += values[pos];
		pos = (pos + 1) % values.Length;
		setIntValue((int)(total / values.Length));
		base.Update();
	}
}
