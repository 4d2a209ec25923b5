/*
 * Component that destroys its own game object after a configurable delay in seconds.
 */
using UnityEngine;

public class TempEntity : MonoBehaviour
{
    public float duration = 1.0f;

    void Start ()
    {
        Dbg.InRange( duration, 0.0f, 5000.0f, "TempEntity->duration" );

        Destroy( gameObject, duration );
    }
}
