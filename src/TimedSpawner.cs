/*
 * Spawns one copy of the prefab at this object's position and rotation once the delay after Start
 * has passed, logging progress or a missing prefab.
 */
using UnityEngine;

public class TimedSpawner : MonoBehaviour
{
    public GameObject prefab;

    private float startTime;
    private bool spawned = false;

    public float time = 10.0f;

    void Start ()
    {
        startTime = Time.time;
        Dbg.Log( "TimedSpawner '" + gameObject.name + "' started, spawn in " + time + "s" );

    }

    void Update ()
    {
        if( !spawned && Time.time >= startTime + time ) {
            if( prefab ) {
                Dbg.Log( "TimedSpawner '" + gameObject.name + " SPAWNING!" );
                GameObject.Instantiate( prefab, transform.position, transform.rotation );
                Dbg.Log( "TimedSpawner '" + gameObject.name + " SPAWNED!" );
            }
            else {
                Dbg.LogError( "TimedSpawner '" + gameObject.name + "' : prefab is NULL" );
            }
            // Set even when prefab is missing, so the spawn check fires at most once.
            spawned = true;
        }
    }

}
