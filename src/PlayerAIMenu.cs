/*
 * Drives a computer-controlled player whose input comes from GetLateralControl and GetJump, both
 * of which return no input while IsPaused reports a pause window. The walking direction flips at
 * random intervals and turns away from the map edges. Collisions may reverse it or start a pause.
 * Jumps fire at random times, before solid cells ahead, or sometimes when the rabbit has barely
 * moved.
 */
using UnityEngine;

public class PlayerAIMenu : Player
{
    public float pauseStartTime;
    public float pauseDuration;
    public float lastCollisionTime;
    public float defaultPauseDuration = 2.0f;
    public float defaultPauseInterval = 3.0f;
    public float collisionResolutionTime = 0.2f;
    private int currentDirection;
    private float nextChangeTime;
    private float nextJumpTime;
    private float jumpDuration;
    private float lastPosX;
    private bool jumping;

    public void Awake()
    {
        this.isAI = true;
    }

    public void Start()
    {
        // The first scheduled jump falls 0 to 15 seconds after start.
        nextJumpTime = Time.time + (float)world.rng.NextDouble() * 15.0f;
    }

    public bool IsPaused()
    {
        // Both comparisons are strict, so at exactly the start time the player is not yet paused.
        if (Time.time > pauseStartTime && Time.time < pauseStartTime + pauseDuration)
            return true;
        if (Time.time > pauseStartTime + pauseDuration)
        {
            // Once a pause has ended, the next one is scheduled. Its delay is the sum of three
            // draws in [0, defaultPauseInterval), which gives 0 to 9 s with the defaults,
            // clustered near 4.5. Its duration is built the same way, 0 to 6 s around 3.
            float nextPauseDelay = (float)(world.rng.NextDouble() * defaultPauseInterval +
                                           world.rng.NextDouble() * defaultPauseInterval +
                                           world.rng.NextDouble() * defaultPauseInterval);
            pauseStartTime = Time.time + nextPauseDelay;
            pauseDuration = (float)(world.rng.NextDouble() * defaultPauseDuration +
                                    world.rng.NextDouble() * defaultPauseDuration +
                                    world.rng.NextDouble() * defaultPauseDuration);
        }
        return false;
    }

    public override float GetLateralControl()
    {
        if (rabbit == null) return 0.0f;

        if (IsPaused()) return 0.0f;

        if (nextChangeTime < Time.time)
        {
            // Next() % 2 gives 0 or 1, which maps to -1 (left) or 1 (right).
            currentDirection = ((world.rng.Next() % 2) * 2) - 1;
            nextChangeTime = Time.time + (float)world.rng.NextDouble() * 15.0f;
        }

        //do not go at the border
        if (currentDirection == -1 && rabbit.posx < 5)
            currentDirection = 1;
        // These checks run after the random pick, so the edge rule wins; with cellX = 40 the
        // rabbit turns left once past x = 35.
        if (currentDirection == 1 && rabbit.posx > world.cellX - 5)
            currentDirection = -1;

        return currentDirection;
    }

    public override void OnRabbitCollision()
    {
        // Collisions within collisionResolutionTime of the last handled one are ignored, so a
        // contact lasting several frames is handled once.
        if (Time.time > lastCollisionTime + collisionResolutionTime)
        {
            // There is a 40% chance to reverse, a 15% chance to start a pause now using the last
            // drawn duration, and a 45% chance of no change.
            double aRand = world.rng.NextDouble();
            if (aRand < 0.4)
                currentDirection = -currentDirection;
            else if (aRand < 0.55)
                pauseStartTime = Time.time;

            lastCollisionTime = Time.time;
        }
    }

    public override bool GetJump()
    {
        if (rabbit == null)
            return false;

        if (IsPaused())
            return false;

        if (jumping)
        {
            // A jump holds the jump input for jumpDuration seconds, counted down each frame, then
            // releases it for one call.
            if (jumpDuration > 0.0f)
            {
                jumpDuration -= Time.deltaTime;
                return true;
            }
            else
            {
                jumping = false;
                return false;
            }
        }
        else
        {
            // The rabbit jumps when a solid cell lies one or two cells ahead in the current
            // direction, bounds-checked against the grid, or with a 1-in-10 chance when it moved
            // less than 0.05 since the last call.
            if ((currentDirection == -1 && ((int)rabbit.posx - 1 >= 0) && world.IsSolid(world.GetEnv((int)rabbit.posx - 1, (int)rabbit.posy))) ||
                (currentDirection == -1 && ((int)rabbit.posx - 2 >= 0) && world.IsSolid(world.GetEnv((int)rabbit.posx - 2, (int)rabbit.posy))) ||
                (currentDirection == 1 && ((int)rabbit.posx + 1 < world.cellX) && world.IsSolid(world.GetEnv((int)rabbit.posx + 1, (int)rabbit.posy))) ||
                (currentDirection == 1 && ((int)rabbit.posx + 2 < world.cellX) && world.IsSolid(world.GetEnv((int)rabbit.posx + 2, (int)rabbit.posy))) ||
                (Mathf.Abs(lastPosX - rabbit.posx) < 0.05 && (world.rng.Next() % 10 == 0)))
            {
                lastPosX = rabbit.posx;
                // Pushing back the next direction change keeps the current heading while jumping.
                nextChangeTime = Time.time + (float)world.rng.NextDouble() * 15.0f;
                // A jump lasts 0 to 1/3 second.
                jumpDuration = (float)world.rng.NextDouble() / 3.0f;
                jumping = true;
                return true;
            }

            lastPosX = rabbit.posx;

            // Otherwise the rabbit jumps at the scheduled random time, and the next jump is
            // rescheduled 0 to 15 s ahead.
            if (nextJumpTime < Time.time)
            {
                nextJumpTime = Time.time + (float)world.rng.NextDouble() * 15.0f;
                jumpDuration = (float)world.rng.NextDouble() / 3.0f;
                jumping = true;
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
