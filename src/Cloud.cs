/*
 * Drifts right at speed units per second, wrapping to x = -150 for an unrotated object once x
 * reaches limitRight.
 */
using UnityEngine;

public class Cloud : MonoBehaviour
{
	public float speed = 0.5f;
	public float limitRight;

	void Update()
	{
		transform.Translate(new Vector3(speed * Time.deltaTime, 0.0f, 0.0f));
		if (transform.position.x >= limitRight)
			transform.Translate(new Vector3(-transform.position.x - 150.0f, 0.0f, 0.0f));
	}
}
