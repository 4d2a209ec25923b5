using UnityEngine;

/*
 * For instantiation;
 * Displays an error message during 3 secs.
 */
public class ErrorMessage : MonoBehaviour {

	private void Awake()
	{
		// Survives a scene load so the notice stays up across a transition, and removes itself
		// after 3 seconds.
		DontDestroyOnLoad(this);
		Destroy(gameObject, 3f);
	}
}
