/*
 * Contract for touchable buttons: touch query, enabling, action and cleanup.
 */
using System;
using UnityEngine;

public interface ButtonIF
{
	bool IsTouched();
    void Enable( bool enable );
	void Action();
	void OnDestroy();
}
