/*
 * Physics-driven debris entity that ignores entity collisions and jump pads, stops its animation
 * once nearly still on the ground, and destroys itself after a randomized lifetime.
 */
using UnityEngine;

public class RabbitGuts : PhysicCellEntity
{
    public float startTime = 0.0f;
    public float standardDuration = 5.0f;
    public float duration = 5.0f;

    public RabbitGuts()
    {
    }

    void Start()
    {	
        startTime = Time.time;
        // If NextDouble yields [0,1), the lifetime lands in [standardDuration,
        // 2*standardDuration), so between 5 and 10 seconds by default.
        duration = (float)( world.rng.NextDouble() * standardDuration + standardDuration );
        base.Start();
    }

    public override void JumpPad(int dir)
    {
    }

    public override void OnCollision(CellEntity collider)
    {
        return;
    }

    public override void OnGroundCollision(float ydist, CellWorld.Env env)
    {
        if(speed.magnitude < 0.5f && animation != null)
        {
            animation.Stop();
        }
        base.OnGroundCollision(ydist,env);
    }

	// Update is called once per frame
	public void Update ()
    {
        // Expiry only destroys the object while env is nonzero, so an expired piece lingers until
        // that holds.
        if(Time.time > startTime + duration && env != 0)
            GameObject.Destroy(gameObject);
        base.Update();
    }
}
