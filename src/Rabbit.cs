using UnityEngine;
using System.Collections;
using System.Collections.Generic;	// For the Queue class

/**
 * @ingroup RabbitKart
 * @{
 */

/**
 * @file
 * Rabbit entity implementation
 */

/**
 * @class Rabbit
 * @brief Rabbit entity implementation
 * 
 * A rabbit is the entity a player is controling. It has custom physics, animations gore system and behaviors
 * (taking jump pads or teleporters).
 */
public class Rabbit: PhysicCellEntity
{
	/** My owner! (Only one player per rabbit) */
    public Player player;
	
	/** Jump attributes */
	public float jumpDuration = 0.5f;                   // Time until the jump is gradually cancelled (controls the rabbit jump height).
    public float jumpSpeed = 10f;                       // The initial speed delta of the rabbit while it's jumping (controls the rabbit jump height).
    public float jumpStartTime;                     // The current time at which a jump is initiated.
    public int lastTeleportId = -1;
    public float telePortImunityDuration = 0.5f;

    public bool isJumping;                          // Flag of current jump.
    public bool jumpEnded;                          // Flag to check rigidbody is not already jumping.
    public bool jumpCeilingCancel;                  // Flag to check execute jump ceiling cancel once.
    public bool jumpFromWater;
	
	/** Animations names (legacy animations), should match names in the animations of animatedModel GameObject */
	public string runAnimationName = "run";
	public string jumpUpAnimationName = "jumpup";
	public string jumpDownAnimationName = "jumpdown";
	
	/** Displayable GameObject with first animations and a second one with all animation types */
	public GameObject animatedModel;
	
	/** 3D displayable GameObject */
	public GameObject displayModel;
	
	/** Custom shader material used for decoartions and color effect */
	public Material selfMaterial;
	
	/** Wether or not the rabbit is painted with a random color */
	public bool randomColor;

	/** Available colors to rabbit */
    public List<Color> availableColors = new List<Color>();
	
	/** The rabbit new color */
	public Color selfColor;
    
	/** Leader representation on the game area */
    private GameObject leaderHalo;
    public GameObject leaderHaloPrefab;

	/** Carrot owner representation on the game area */
    private GameObject ownerHalo;
    public GameObject ownerHaloPrefab;

	/** Carrot capture halo */
    public float captureTime = -10f;
    private GameObject captureHalo;
    public GameObject captureHaloPrefab;
    public float captureHaloDuration = 1f;

	/** Local player game spawn fx (ground hit fx) */
    public GameObject localSpawnFXPrefab;
    private GameObject localSpawnFX;
    public float localSpawnFXDuration = 4f;
    private float localSpawnFXStartTime = -10f;
	
	/** Local player teleport ground fx (ground hit fx) */
    public GameObject localTeleportFXPrefab;
    private GameObject localTeleportFX;
    private float localTeleportFXDuration = 2f;

	/** Collection holding different decorations types */
	public enum Decoration { None, SuperSmall, SuperBig, Halo, Trail, Stars };
	
	/** Current rabbit decoration */
	public Decoration decoration;
	
	/** Halo decoration element */
    public GameObject decorationHaloPrefab;
    private GameObject decorationHalo;
	
	/** Trail decoration element */
    public GameObject decorationTrailPrefab;
    private GameObject decorationTrail;
	
	/** Stars decoration element */
    public GameObject decorationStarsPrefab;
    public GameObject decorationStars;
	
	/** Size scale decoration value */
    private bool decorationScaled;
	
	/** Right rotation */
	public float rightRotation = 180f;
	
	/** Left rotation */
	public float leftRotation = 0f;
	
	/** Speed of rotation when going from right to left */
	public float turnSpeed = 800f;
	
	/** Target rotation */
	public float targetRotation = 0f;
	
	/** Ground pound sound */
	public AudioSource audioGroundHit;
	
	/** Jump sound */
	public AudioSource audioJump;
	
	/** Secondary jump sound */
	public AudioSource audioJump2;
	
	/** Sound played on carrot capture */
	public AudioSource audioCarrotCapture;
	
	/** Swim sound */
	public AudioSource audioSwim;
	
	/** Leave water sound */
	public AudioSource audioLeaveWater;

	/** Does the rabbit blink (re spawn invincibility) */
    public bool invincible = false;
	
	/** Gore prefab */
    public GameObject goreSplashPrefab;
	
	/** No gore prefab */
    public GameObject nogoreSplashPrefab;
    public List<RabbitGuts> gutPrefabList = new List<RabbitGuts>();
	public List<float> gutProbaList = new List<float>();
	public List<float> gutProbaIntervalList = new List<float>();
	public List<Vector2> gutSpreadList = new List<Vector2>();
    public int gutSpawnCount = 5;
    protected float maxGutCount = 30; // max alive guts

    /// <summary>
    /// Static, so all rabbits share this queue. The total of live guts across every rabbit is
    /// capped, not the number per rabbit.
    /// </summary>
    private static Queue<RabbitGuts> gutQueue = new Queue<RabbitGuts>();
	
	/** DEFAULT CONSTRUCTOR */
	public Rabbit() {}
	
	/** Check that the required fields are set */
	public void CheckFields(string msg)
	{
		Dbg.NotNull( player,       msg+":Rabbit->player" );
	}
	
	/** Initialize instances (Server side) after network instantiation */
	public virtual void Initalize(CellWorld _world, Vector2 _pos, Player _player) {
		base.Initalize(_world, _pos);
		groundHitPrefab = world.groundHitPrefab;
		player = _player;
		decoration = player.rabbitDecoration;
		localSpawnFXStartTime = Time.time;
		CheckFields("Good Initalize ");
	}
	
	/** Initialize instances (Client side) after network instantiation */
	public override void Initalize(CellWorld _world, Vector2 _pos) {
		base.Initalize(_world, _pos);
		groundHitPrefab = world.groundHitPrefab;
		CheckFields("Bad Initalize ");
	}

	/** Initialize instances after network instantiation or after client server architecture initialization */
	public override bool AutoInitialize() {
		if (base.AutoInitialize())
			return true;
		return false;
	}
	
	/** Spawn a bunch of blood drops upon death */
	public void SpawnGut(Vector2 speed, RabbitGuts _gutPrefab) {
        RabbitGuts rabbitGuts = (RabbitGuts) Instantiate(_gutPrefab, transform.position, Quaternion.identity);
        rabbitGuts.Initalize(world, pos);
        rabbitGuts.SetSpeed(speed);
        // Spin is uniform in [-180, 180).
        rabbitGuts.rotationSpeed = (float) world.rng.NextDouble() * 360f - 180f;
        gutQueue.Enqueue(
            rabbitGuts
        );
        // When the queue is over the cap, only the oldest gut is removed. One removal per spawn
        // keeps the count at the cap. An entry that was already destroyed comes back as null under
        // Unity's object equality and is skipped.
        if (gutQueue.Count > maxGutCount) {
            RabbitGuts oldRabbitGuts = gutQueue.Dequeue();
            if (oldRabbitGuts != null) {
                oldRabbitGuts.RemoveFromScene();
            }
        }
    }

	/** Pick a random gut index according to the gut probabilities */
    public int GetRandomGutIndex() {
		// convert proba to proba interval
		if (gutProbaIntervalList.Count != gutProbaList.Count) {
			// Rebuilt only when the interval list and the probability list differ in length, so
			// changing a probability value without changing the count keeps the stale intervals.
			// The intervals are a running sum: probabilities 0.2, 0.5, 0.3 give 0.2, 0.7, 1.0.
			gutProbaIntervalList = new List<float>();
			float total = 0f; // will be 1f if I don't forget some values is this list
			foreach (float proba in gutProbaList) {
				if (gutProbaIntervalList.Count == 0) {
					gutProbaIntervalList.Add(proba);
					total += proba;
				} else {
					float lastTotal = gutProbaIntervalList[gutProbaIntervalList.Count-1];
					gutProbaIntervalList.Add(lastTotal + proba);
					total += proba;
				}
			}
			// rescale (not needed)
			float inv_total = 1f/total;
			for (int i = 0; i < gutProbaIntervalList.Count; ++i)
				gutProbaIntervalList[i] *= inv_total;
		}
		// do the work
		
		float r = (float) world.rng.NextDouble();
		// The first interval bound above r wins, so r = 0.6 with bounds 0.2, 0.7, 1.0 picks index
		// 1.
		for (int i = 0; i < gutProbaIntervalList.Count; ++i) {
			if (r < gutProbaIntervalList[i])
				return i;
		}
		// Reached only through float rounding at the top bound or an empty list; an empty list
		// returns -1, which is not a valid index for the gut lists.
		return gutProbaIntervalList.Count-1;
	}
	
	/** Spawn a bunch of blood drops upon death */
    public void SpawnGuts(int count, Vector2 scale) {
		if (gutPrefabList.Count == 0) {
			Debug.LogWarning( "WARNING: No gut prefab provided to the rabbit prefab" );
			return;
		}
        while (count-- > 0) {
			// The index from the probability list is used on both the prefab list and the spread
			// list, so all three lists must hold the same number of entries in the same order.
			int index =  GetRandomGutIndex();
			RabbitGuts gutPrefab = gutPrefabList[index];
			Vector2 spread = gutSpreadList[index];
            // A random direction inside the unit square, normalized to unit length. If both random
            // values land exactly on 0.5, the vector stays zero.
            Vector2 speed = new Vector2((float) (world.rng.NextDouble() - 0.5f), (float) (world.rng.NextDouble() - 0.5f));
            speed.Normalize();
            float module = (float) world.rng.NextDouble(); // module between 0 and 1
            // The spread gives the minimum speed, and module adds up to one more spread, so each
            // axis ends up between spread and 2*spread, times scale. For example, spread.x = 3 and
            // module = 0.5 give 4.5 times the direction's x component.
            speed.x = scale.x * speed.x * (spread.x + module * spread.x);
            speed.y = scale.y * speed.y * (spread.y + module * spread.y);
            SpawnGut(speed,gutPrefab);
        }
    }
	
	/** On a client rabbit, check if the teleport is supposed to be active */
    public virtual void CheckForTeleport() {
        // Only starts a teleport when none is active, the rabbit is not airborne (Air) and the
        // player holds the teleport input.
        if (!teleportActive && env != CellWorld.Env.Air && player.GetTeleport()) {
			// Do not Teleport if the game is not playing
			if (! (world.game is ActualGame) || ((ActualGame)world.game).rules.PlayerCanMove(player))
			{
				// A teleport links two ends. Touching either end sends the rabbit to the other
				// one. The first matching pair in list order wins, and the method returns right
				// away, so only one teleport runs per call.
				for (int i = 0; i < world.teleportList.Count; ++i)
				{
					if (WorldCollides(world.teleportList[i].x, world.teleportList[i].y)) {
						lastTeleportId = world.teleportList[i].id;
						Teleport(world.teleportList[i].u, world.teleportList[i].v);
						return;
					}
					else if (WorldCollides(world.teleportList[i].u, world.teleportList[i].v)) {
						lastTeleportId = world.teleportList[i].id;
						Teleport(world.teleportList[i].x, world.teleportList[i].y);
						return;
					}
				}
			}
        }
    }
	
	/** Called by the CellWorld when a rabbit dies. Health is removed, water dilution effect for gore and player die gets called */
	public virtual void Die()
	{
        if (PlayerPrefs.GetInt("GORE") > 0) {
            if (goreSplashPrefab) {
				GameObject goreSplash = (GameObject)Instantiate(goreSplashPrefab, transform.position, transform.rotation);
				Destroy(goreSplash, 1f);
				// Guts are spawned only when the rabbit dies off the ground or ice.
				if (env != CellWorld.Env.Ground && env != CellWorld.Env.Ice)
					SpawnGuts(gutSpawnCount,new Vector2(1f,1f));
            }
        } else {
            if (nogoreSplashPrefab) {
                GameObject nogore = (GameObject)Instantiate(nogoreSplashPrefab, transform.position, transform.rotation);
                nogore.GetComponent<ParticleRenderer>().material.SetColor( "_TintColor", player.UIColor * 0.35f );
                Destroy(nogore, 1f);
            }
        }
		// The player's death is handled before the rabbit object is removed. RemoveFromScene then
		// clears player.rabbit if it still points here.
		player.Die();
		RemoveFromScene();
	}
	
	/** When removing a rabbit from the scene, kill all its attached gameobjects + its attachment to player.rabbit */
	public override void RemoveFromScene()
	{
		if (player.rabbit == this)
			player.rabbit = null;
		if (leaderHalo != null)
            Destroy(leaderHalo);
        if (ownerHalo != null)
            Destroy(ownerHalo);
        if (captureHalo != null)
            Destroy(captureHalo);
        if (decorationHalo != null)
            Destroy(decorationHalo);
        if (decorationStars != null)
            Destroy(decorationStars);
        if (decorationTrail != null)
            Destroy(decorationTrail);
		base.RemoveFromScene();
	}
	
	/** On OnTeleport event, network send teelport information to client, if on network, we are on the server and we are a local player, respawn the teleport fx */
	public override void OnTeleport(int x, int y)
	{
		// This cast assumes the game is an ActualGame; other game types would throw here.
		if ( ((ActualGame)world.game).isServer && ((ActualGame)world.game).onlineGame) {
            Messenger.GetMessenger().SendTeleport(player, x, y);
        }
        if (player.local){
            if (localTeleportFX){
                Destroy(localTeleportFX);
            }
            // A new teleport replaces any teleport effect that is still showing.
            localTeleportFX = (GameObject)Instantiate(localTeleportFXPrefab, transform.position, Quaternion.identity);
            localTeleportFX.transform.parent = transform;
            Destroy(localTeleportFX, localTeleportFXDuration);
            GameObject arrow = localTeleportFX.transform.Find("rotateArrows/topArrow/localTeleportArrow").gameObject;
            arrow.renderer.material.SetColor("_Color", player.UIColor);
            arrow = localTeleportFX.transform.Find("rotateArrows/bottomArrow/localTeleportArrow").gameObject;
            arrow.renderer.material.SetColor("_Color", player.UIColor);
            arrow = localTeleportFX.transform.Find("rotateArrows/rightArrow/localTeleportArrow").gameObject;
            arrow.renderer.material.SetColor("_Color", player.UIColor);
            arrow = localTeleportFX.transform.Find("rotateArrows/leftArrow/localTeleportArrow").gameObject;
            arrow.renderer.material.SetColor("_Color", player.UIColor);
        }
		player.ResetAirDistance();
	}
	
	/** On OnJumpPad event, call base.JumpPad, network send jump pad information to client, and call player.OnJumpPad */
	public override void JumpPad(int dir)
	{
		base.JumpPad(dir);
		if ( ((ActualGame)world.game).isServer && ((ActualGame)world.game).onlineGame) {
			Messenger.GetMessenger().SendJumpPad(player, dir);
		}
		player.OnJumpPad();
		player.ResetAirDistance();
	}
	
	/** On JumpPad event in network, call client JumpPad code and call player.OnJumpPad*/
	public override void JumpPadNetwork(int dir, float time)
	{
		base.JumpPadNetwork(dir, time);
		player.OnJumpPad();
		player.ResetAirDistance();
	}

	/** On collision between a rabbit and another, check contact type to kill via smash or push linearly each other */
	public void OnRabbitCollision(Vector2 currPos, Vector2 cvec, Vector2 colliderPos, Rabbit collider)
	{
		// Only the rabbit that is higher handles the vertical case, so each pair is resolved once
		// from above.
		if (currPos.y < colliderPos.y)
			return;
		
        // It counts as a stomp only when the rabbit is more than 0.2 units above the other and the
        // horizontal overlap is more than a third of the vertical overlap, which means the boxes
        // overlap mostly from above.
        if (currPos.y > colliderPos.y + 0.2f && Mathf.Abs(cvec.x*3f) > Mathf.Abs(cvec.y))
        {
            // When the rabbit on top is moving up faster than the one below, the stomp is ignored.
            // Both are put back to their swept positions and the top one is pushed out vertically.
            if (speed.y > collider.speed.y) 
            {
                pos = currPos;
                pos.y += cvec.y;
                collider.pos = colliderPos;
                return;
            }
            else if (world.game is ActualGame
				  && ((ActualGame)world.game).gameMode == ActualGame.GameMode.Survival 
				  && player.local && collider.player.local) 
			{
				// Survival with two local players: the top rabbit rides the one below it, taking
				// on its vertical speed and standing on it as if it were ground.
				speed.y = collider.speed.y;
                pos = currPos;
                pos.y += cvec.y;
				env = CellWorld.Env.Ground; // Setting false on ground hit here :s
            } 
            else if (world.game is ActualGame
				  && ((ActualGame)world.game).phase == ActualGame.GamePhase.Playing 
				  && !collider.invincible 
				  && player.team != collider.player.team) 
			{
				// Only the server decides kills and sends them out. Clients still bounce locally
				// so the bounce does not lag.
				if (world.game is ActualGame && ((ActualGame)world.game).isServer) 
				{
                    player.Kill(collider.player);
                    collider.Die();

                    if (((ActualGame)world.game).onlineGame) {
                        Messenger.GetMessenger().SendKill(player, collider.player);
                    }
                }

                // Fixed upward bounce after a stomp kill. Env is set to Ground, which allows a new
                // jump.
                speed.y = 6f; // KILL OTHER RABBIT BY SMASHING IT
                env = CellWorld.Env.Ground;
            } 
			else // Annul the vertical speed by stopping
			{
				speed.y = 0f;
				pos = currPos;
				pos.y += cvec.y;
				env = CellWorld.Env.Ground;
			}
        }
        else // Lateral collision
        {
            // A sideways hit sets both rabbits to their average horizontal speed. For example,
            // speeds 4 and -2 both become 1. The overlap is split in half between them.
            float newLatSpeed = (speed.x + collider.speed.x) / 2f;

            speed.x = newLatSpeed;
            collider.speed.x = newLatSpeed;
            pos.x += cvec.x* 0.5f;
            collider.pos.x -= cvec.x* 0.5f;
        }
		player.ResetAirDistance();
	}
	
	/** On collision between a rabbit and another, sweep collision on a certain distance before applying the collision code */
	public void OnRabbitCollisionSweep(Rabbit collider)
	{
		Vector2 motion = speed * Time.deltaTime;
		Vector2 othermotion = collider.speed * Time.deltaTime;

		// Goes back to where both rabbits were at the start of the frame, then replays the motion
		// step by step to find the first contact.
		Vector2 currentPos = pos - motion;
		Vector2 colliderCurrentPos = collider.pos - othermotion;
		
		// Sub-steps of at most 0.05 units along the larger of the two frame motions. For example,
		// a motion of 0.3 gives 6 steps. This stops fast rabbits from passing through each other
		// within one frame.
		int steps = (int)(Mathf.Max(motion.magnitude, othermotion.magnitude) / 0.05f);
		if (steps > 1)
		{
			Vector2 stepVector = motion / (float) steps;
			Vector2 colliderStepVector = othermotion / (float) steps;
			for (int i = 0; i < steps; ++i)
			{	
				currentPos += stepVector;	
				colliderCurrentPos += colliderStepVector;
				// The red and blue boxes are debug drawings of each sub-step.
				bool collision = BoxCollidesBox( currentPos, size, colliderCurrentPos, collider.size );
				DrawBox(currentPos, size, Color.red);
				DrawBox(colliderCurrentPos, collider.size, Color.blue);
				if ( collision )
				{
					Vector2 cvec = CellEntity.BoxCollisionVectorBox(currentPos, size, colliderCurrentPos, collider.size);
					OnRabbitCollision(currentPos, cvec, colliderCurrentPos, collider);
					// The return skips the ResetAirDistance at the end of this method, but
					// OnRabbitCollision has already called it.
					return;
				}
			}
		}
		else
		{
			Vector2 cvec = CollisionVector(collider);
			OnRabbitCollision(pos,cvec,collider.pos, collider);
		}
		player.ResetAirDistance();
	}
	
	/** On collision, check if it's a rabbit collision, call special attention or general collision code (geometrically to pad, block or abyss */
	public override void OnCollision (CellEntity collider)
	{
		if (collider is Rabbit)
		{
			OnRabbitCollisionSweep( (Rabbit)collider );
		}
		else
		{
			base.OnCollision(collider);
		}
		player.OnRabbitCollision();
	}
	
	/** Called by Update, modify rotation of model to target rotation terget for right rotation and left rotation */
	public virtual void DoRabbitRotation()
	{
		if (! animatedModel)
			return;
		Vector3 currentEuler = animatedModel.transform.rotation.eulerAngles;
		// The difference is not wrapped to ±180, so the turn can take the long way. Steps larger
		// than ±1000 degrees per frame, or NaN, are dropped.
		float currentRotation = targetRotation - currentEuler.y;
		float deltaRotation = 0f;
		if (currentRotation > 0)
		{
			deltaRotation = turnSpeed * Time.deltaTime;
			if (deltaRotation > currentRotation)
				deltaRotation = currentRotation;
		}
		else
		{
			deltaRotation = -turnSpeed * Time.deltaTime;
			if (deltaRotation < currentRotation)
				deltaRotation = currentRotation;
		}
		if (float.IsNaN(deltaRotation) || deltaRotation < -1000f ||  deltaRotation > 1000f)
			return;
		animatedModel.transform.Rotate(new Vector3(0,deltaRotation,0));
	}
	
	/** Called by Update, map lateral control 1f, -1f of the player depending on the entityu env to accelleration force to add **/
	public virtual void MoveLateral( float dir )
	{
		if (world.game.isPaused())
			return;
		
		if (player.isAI || ! player.local)
		{
			if (speed.x > 0f)
				targetRotation = rightRotation;
			else if (speed.x < 0f)
				targetRotation = leftRotation;
		}
		else
		{
			if (dir > 0f)
				targetRotation = rightRotation;
			else if (dir < 0f)
				targetRotation = leftRotation;
		}
		
		switch (env)
		{
		case CellWorld.Env.Air:
			ctrlAccel = new Vector2(dir * airAccel,0);
			if (teleportActive)
			{
				ctrlAccel *= 2.5f;
			}
			break;
			
		case CellWorld.Env.Ground:
			ctrlAccel = new Vector2(dir * groundAccel,0);
			break;
			
		case CellWorld.Env.Ice:
			ctrlAccel = new Vector2(dir * iceAccel,0);
			break;
			
		case CellWorld.Env.Water:
			ctrlAccel = new Vector2(dir * waterAccel,0);
			break;
		}
	}
	
	/** Called by Update, Jump action of a player */
	public virtual void Jump() {
		// A remote player that is not AI: its jump is judged against the position recorded at the
		// time the input was sent. dt is the local time minus the network delay. This path assumes
		// the input is an InputNetwork.
		if (!player.isAI && !player.local) { // lag compensation for network
			InputNetwork input = (InputNetwork)player.input;
			float dt = Time.time - ((float) Network.time - input.dataTime);
			
			Player.PositionArchive arch = player.GetPos( dt );
			if (IsTouchingJumpPad())
				return;
			// Deep water (deeper than 0.5): holding jump gives a constant swim speed of 70% of
			// jumpSpeed every frame, with no jump state.
			if (inWater && waterDepth > 0.5f)
				ctrlSpeed.y = jumpSpeed * 0.7f;
			else if (!isJumping && arch.env != CellWorld.Env.Air && ! jumpCeilingCancel) {			// <= |
				jumpStartTime = Time.time;															// <= |
				isJumping = true;																	// <= |
				jumpEnded = false;																	// <= |
				ctrlSpeed.y = jumpSpeed;															// <= |

				if (inWater) {
					if (audioLeaveWater && world.game.FXSoundOn)
						audioLeaveWater.Play();
				} else if (audioJump && audioJump2 && ! teleportActive && world.game.FXSoundOn) {
					int r = world.rng.Next(2);
					if (r > 0)
						audioJump.Play();
					else
						audioJump2.Play();
				}
			} else if (Time.time < jumpStartTime + jumpDuration && !jumpEnded) {					// <= |
				if (inWater)
					jumpFromWater = true;
				// A jump that touched water during its hold keeps only 60% of jumpSpeed for the
				// rest of the hold.
				if (jumpFromWater)													// hydroelectric jump at key press on first frame
					ctrlSpeed.y = jumpSpeed * 0.6f;
				else 
					ctrlSpeed.y = jumpSpeed;															// <= |
			}
		} else {
			// Local and AI players check the rabbit's current env instead of a recorded one.
			if (world.game.isPaused())
				return;
			if (IsTouchingJumpPad())
				return;
			if (inWater && waterDepth > 0.5f)
				ctrlSpeed.y = jumpSpeed * 0.7f;
			else if (!isJumping && env != CellWorld.Env.Air && ! jumpCeilingCancel) {				// <= |
				jumpStartTime = Time.time;															// <= |
				isJumping = true;																	// <= |
				jumpEnded = false;																	// <= |
				ctrlSpeed.y = jumpSpeed;															// <= |

				if (inWater) {
					if (audioLeaveWater && world.game.FXSoundOn)
						audioLeaveWater.Play();
				} else if (audioJump && audioJump2 && ! teleportActive && world.game.FXSoundOn) {
					int r = world.rng.Next(2);
					if (r > 0)
						audioJump.Play();
					else
						audioJump2.Play();
				}
			} else if (Time.time < jumpStartTime + jumpDuration && !jumpEnded) {					// <= |
				if (inWater)
					jumpFromWater = true;
				if (jumpFromWater)													// hydroelectric jump at key press on first frame
					ctrlSpeed.y = jumpSpeed * 0.6f;
				else 
					ctrlSpeed.y = jumpSpeed;															// <= |
			}
		}
	}

	/** Called by jump, Cancel the jump effect before the end of jumpDuration */
	public virtual void JumpCancel() {
		jumpEnded = true;
	}

	/** Bring back flags to initial state */
	public virtual void JumpReset() {
		isJumping = false;
		jumpEnded = false;
        jumpFromWater = false;
	}

	/** On hit sealing, execute jump cansel */
	public override void OnCeilingCollision(float ydist) {
		JumpCancel();
		// Stops a new jump from starting until the jump button is released; Update clears the flag
		// on release.
		jumpCeilingCancel = true;
		base.OnCeilingCollision(ydist);
	}

	/** When hitting gounr, make sur player is grounded, reset all player airKills, reset air distance travelled */
	public override void OnGroundHit(CellWorld.Env env, Vector2 speed) {
		base.OnGroundHit(env, speed);
		player.airKills = 0;
		player.ResetAirDistance();
	}
	
	/** On a water hit, reset all player airKills, reset air distance travelled */
	public override void OnWaterHit() {
		base.OnWaterHit();
		player.airKills = 0;
		player.ResetAirDistance();
	}

	/** Do different status sound, grounded or in the air, with audio  (for game FX sound option) */
	public virtual void DoSwimSound() {
		if (audioSwim == null || ! world.game.FXSoundOn)
			return;

		if (!inWater) {
			if (audioSwim.isPlaying) {
				audioSwim.Stop();
			}
			return;
		}

		if (Mathf.Abs(speed.x) > 1f) {
			if (!audioSwim.isPlaying)
				audioSwim.Play();
		} else {
			if (audioSwim.isPlaying)
				audioSwim.Stop();
			return;
		}
	}
	
	/** Animate the rabbit depending on the entity Env, speed, related to a water ground on the ez, airborne to the sky... Mostly rabbit specific (legacy animations) */
	public virtual void DoAnimations()
	{
		if (! animatedModel)
			return;
		
		if (inWater) {
			float maxSpeed = 2.5f;
			// Swim playback speed is speed divided by 2.5 and kept between 0.3 and 1.5.
			float targetAnimSpeed = Mathf.Abs(speed.x) / maxSpeed;
			float maxAnimSpeed = 1.5f;
			if (targetAnimSpeed < 0.3f)
				animatedModel.animation["swim"].speed = 0.3f;
			else if (targetAnimSpeed > maxAnimSpeed)
				animatedModel.animation["swim"].speed = maxAnimSpeed;
			else
				animatedModel.animation["swim"].speed = targetAnimSpeed;
			animatedModel.animation.CrossFade("swim", 0.1f);
			animatedModel.animation.wrapMode = WrapMode.Loop;
			
		} else {
			// Running needs real input for local players, so sliding alone shows idle. Remote
			// non-AI rabbits animate from speed only.
			if (Mathf.Abs(speed.x) > 0.6f && env != CellWorld.Env.Air
			 && (player.GetLateralControl() != 0f 
			  || !player.local && ! player.isAI))
			{
				float maxSpeed = 6f;
				float targetAnimSpeed = Mathf.Abs(speed.x) / maxSpeed;
				float maxAnimSpeed = 1f;
				if (targetAnimSpeed > maxAnimSpeed)
					animatedModel.animation["run"].speed = maxAnimSpeed;			
				else
					animatedModel.animation["run"].speed = targetAnimSpeed;
				animatedModel.animation.CrossFade("run", 0.05f);
				animatedModel.animation.wrapMode = WrapMode.Loop;
			}
			else
			{
				if (env == CellWorld.Env.Air)
				{
					if (speed.y > 0f)
					{
						animatedModel.animation.CrossFade("jumpup");
						animatedModel.animation.wrapMode = WrapMode.ClampForever;
					}
					else
					{
						animatedModel.animation.CrossFade("jumpdown");
						animatedModel.animation.wrapMode = WrapMode.ClampForever;
					}
				}
				else
				{
					if (world.game is ActualGame && ((ActualGame)world.game).phase == ActualGame.GamePhase.LastPlayerAction)
					{
						// After a won survival round nothing is played, and the idle below runs
						// instead.
						if (((ActualGame)world.game).gameMode == ActualGame.GameMode.Survival 
						&& ((Survival)((ActualGame)world.game).rules).IsSurvivalRoundWon()) {
							// Won round, going to new game
						}
						else
						{
							if (player.winner) {
								animatedModel.animation.CrossFade("win", 0.1f);
								animatedModel.animation.wrapMode = WrapMode.Loop;
							}
							else
							{
								// Losers are turned to face 180 degrees.
								targetRotation = 180f;
								animatedModel.animation.CrossFade("lose_loop", 0.3f);
								animatedModel.animation.wrapMode = WrapMode.Loop;
							}
							return;
						}
					}
					animatedModel.animation.CrossFade("idle", 0.1f);
					animatedModel.animation.wrapMode = WrapMode.Loop;
				}
			}
		}
	}
	
	/** Local player game spawn fx (ground hit fx) */
	public void DoLocalSpawnFX()
	{
		if (!localSpawnFXPrefab || ! player.local)
			return;
		// The effect shows for localSpawnFXDuration seconds after Initalize. Before that, the
		// start time of -10 keeps it in the past.
		if (Time.time >= localSpawnFXStartTime && Time.time < localSpawnFXStartTime + localSpawnFXDuration) {
			if (! localSpawnFX) {
				localSpawnFX = (GameObject)Instantiate(localSpawnFXPrefab, transform.position, Quaternion.identity);
				localSpawnFX.transform.parent = transform;

				GameObject fxPart = localSpawnFX.transform.FindChild("Child").gameObject;
				Material childMat = fxPart.renderer.material;
				childMat.SetColor( "_Color", player.UIColor );
				fxPart = localSpawnFX.transform.FindChild("Particles").gameObject;
				Material particleMat = fxPart.particleEmitter.renderer.material;
				particleMat.SetColor( "_TintColor", player.UIColor );

                fxPart = localSpawnFX.transform.Find("rotateArrows/topArrow/localTeleportArrow").gameObject;
                fxPart.renderer.material.SetColor("_Color", player.UIColor);
                fxPart = localSpawnFX.transform.Find("rotateArrows/bottomArrow/localTeleportArrow").gameObject;
                fxPart.renderer.material.SetColor("_Color", player.UIColor);
                fxPart = localSpawnFX.transform.Find("rotateArrows/rightArrow/localTeleportArrow").gameObject;
                fxPart.renderer.material.SetColor("_Color", player.UIColor);
                fxPart = localSpawnFX.transform.Find("rotateArrows/leftArrow/localTeleportArrow").gameObject;
                fxPart.renderer.material.SetColor("_Color", player.UIColor);
			}
		} else {
			if (localSpawnFX) {
				Destroy(localSpawnFX);
				localSpawnFX = null;
			}
		}
	}

	/** Do different decoration effects, halo, star, trail, big, small */
	public void DoDecorations()
	{
		switch (decoration)
		{
		case Decoration.None:
			break;
			
		case Decoration.Halo:
			if (!decorationHalo && decorationHaloPrefab) {
				decorationHalo = (GameObject)Instantiate(decorationHaloPrefab, transform.position + new Vector3(0,0,0.25f), Quaternion.identity);
				decorationHalo.transform.parent = transform;
			}
			break;
		
		case Decoration.Stars:
			if (!decorationStars && decorationStarsPrefab) {
				decorationStars = (GameObject)Instantiate(decorationStarsPrefab, transform.position + new Vector3(0,0,0.25f), Quaternion.identity);
				decorationStars.transform.parent = transform;
			}
			break;
			
		case Decoration.Trail:
			if (!decorationTrail && decorationTrailPrefab) {
				decorationTrail = (GameObject)Instantiate(decorationTrailPrefab, transform.position + new Vector3(0,0,0.25f), Quaternion.identity);
				decorationTrail.transform.parent = transform;
			}
			break;
		
		case Decoration.SuperBig:
			// decorationScaled makes sure the scale is applied only once; without it the size
			// would grow or shrink every frame.
			if (animatedModel && ! decorationScaled)
			{
				decorationScaled = true;
				animatedModel.transform.localScale = animatedModel.transform.localScale*1.6f;
			}
			break;
			
		case Decoration.SuperSmall:
			if (animatedModel && ! decorationScaled)
			{
				decorationScaled = true;
				animatedModel.transform.localScale = animatedModel.transform.localScale*0.7f;
			}
			break;
		}
	}
	
	/** Check if the rabbit should have a halo */
	public void CheckForLeaderHalo() {
		if (! (world.game is ActualGame))
			return;
		
        if (!leaderHaloPrefab)
            return;

		// Survival never shows the leader halo, and the halo is also removed while a teleport is
		// active.
		if (((ActualGame)world.game).gameMode == ActualGame.GameMode.Survival || teleportActive) { // (Teleportation buggs with halo)
			if (leaderHalo) {
                Destroy(leaderHalo);
				leaderHalo = null;
			}
			return;
		}

        int maxCount = 0;
        foreach (Player player in world.game.playerList) {
			if (((ActualGame)world.game).gameMode == ActualGame.GameMode.CarrotHunt) {
				if (player.carrotIdList.Count > maxCount)
					maxCount = player.carrotIdList.Count;
			} else if (((ActualGame)world.game).gameMode == ActualGame.GameMode.DeathMatch) {
				if (player.deathmatchPoints > maxCount)
					maxCount = player.deathmatchPoints;
			}
		}

		if (((ActualGame)world.game).gameMode == ActualGame.GameMode.CarrotHunt) {
			// Ties give the leader halo to every tied player. When the top count is zero, nobody
			// gets it. The leader halo replaces the owner halo.
			if (maxCount > 0 && player.carrotIdList.Count == maxCount) {
				if (!leaderHalo) {
					leaderHalo = (GameObject)Instantiate(leaderHaloPrefab, transform.position + new Vector3(0, 0, 0.25f), Quaternion.identity);
					leaderHalo.transform.parent = transform;
				}
				if (ownerHalo) {
					Destroy(ownerHalo);
					ownerHalo = null;
				}
			} else {
				if (leaderHalo) {
					Destroy(leaderHalo);
					leaderHalo = null;
				}
				if (player.carrotIdList.Count > 0) {
					if (!ownerHalo && ownerHaloPrefab) {
						ownerHalo = (GameObject)Instantiate(ownerHaloPrefab, transform.position + new Vector3(0, 0, 0.25f), Quaternion.identity);
						ownerHalo.transform.parent = transform;
					}
				} else if (ownerHalo) {
					Destroy(ownerHalo);
					ownerHalo = null;
				}
			}
		} else if (((ActualGame)world.game).gameMode == ActualGame.GameMode.DeathMatch) {
			if (maxCount > 0 && player.deathmatchPoints == maxCount) {
				if (!leaderHalo) {
					leaderHalo = (GameObject)Instantiate(leaderHaloPrefab, transform.position + new Vector3(0, 0, 0.25f), Quaternion.identity);
					leaderHalo.transform.parent = transform;
				}
			} else {
				if (leaderHalo) {
					Destroy(leaderHalo);
					leaderHalo = null;
				}
			}
		}
	}

	/** Check if there should be a carrot capture halo */
	public void CheckForCaptureHalo() {
		// Before a capture, captureTime is -10, so the halo window has long passed. The halo is
		// not parented and is moved to follow the rabbit each frame.
		if (captureHaloPrefab && Time.time > captureTime) {
			if (Time.time < captureTime + captureHaloDuration) {
				if (! captureHalo) {
					captureHalo = (GameObject)Instantiate(captureHaloPrefab, transform.position, Quaternion.identity);
				}
			} else {
				if (captureHalo) {
					Destroy(captureHalo);
					captureHalo = null;
				}
			}
		}
		if (captureHalo) {
			captureHalo.transform.position = transform.position;
		}
	}

	/** Check if there is an input on the rabbit, position based on the main camera*/
	public bool isTouched(Transform cam) {
		if (!cam) {
			Debug.LogWarning("WARNING: Rabbit->isTouched(): camera is null");
			return false;
		}
        InputRegion inputRegion = GetComponent<InputRegion>();
        // Turns the rabbit's corner into a fraction of the screen using the camera's vertical
        // field of view at the rabbit's depth. The result is a 0.1 by 0.1 touch region centered on
        // that point.
        Vector3 vecCenter = cam.InverseTransformPoint(transform.position - new Vector3(size.x/2,size.y/2,0));
        float viewAngle = cam.camera.fov * Mathf.PI / 180;
        float nearPlaneSize = Mathf.Tan(viewAngle / 2) * vecCenter.z;

        float x = nearPlaneSize * cam.camera.aspect;
        float y = nearPlaneSize;

        inputRegion.posx = (x + vecCenter.x)/(2*x)-0.05f;
        inputRegion.posy = (y + vecCenter.y)/(2*y)-0.05f;
        inputRegion.sizex = 0.1f;
        inputRegion.sizey = 0.1f;
        if (inputRegion.IsTouched())
            return true;
        return false;
	}
	
	/** Actually more an Awake than a Start... */
	public void Start() {
		if (displayModel) {
			selfMaterial = displayModel.renderer.material;
			selfMaterial.SetColor( "_CD", player.rabbitColor );
		}
		base.Start();
	}

	/** Update rabbit's gameobject */
	public void Update () {
		// Control speed is cleared every frame and only jump input sets it again.
		ctrlSpeed = new Vector2(0f, 0f);

		// Jump flags are reset only on landing after a cancel, so holding jump through the landing
		// does not start a new jump until the button is released. Water counts as ground only when
		// deeper than 0.4.
		if (env == CellWorld.Env.Ground || env == CellWorld.Env.Ice || (env == CellWorld.Env.Water && waterDepth > 0.4f)) {
			if (jumpEnded) {
				JumpReset();
			}
		}

		if (!(world.game is ActualGame) || ((ActualGame)world.game).rules.PlayerCanMove(player))
			MoveLateral( player.GetLateralControl() );
		else
			MoveLateral( 0f );

		// Only the server starts teleports. Clients get them as messages.
		if ( world.game is ActualGame && ((ActualGame)world.game).isServer )
			CheckForTeleport();
		if (player.GetJump() && (! (world.game is ActualGame) || ((ActualGame)world.game).rules.PlayerCanMove(player))) {
			Jump();
		} else {
			if (isJumping)
			{
				jumpCeilingCancel = false;
				JumpCancel();
			}
			else
			{
				jumpCeilingCancel = false;
			}
		}

		DoRabbitRotation();
		DoAnimations();
		DoDecorations();
		DoLocalSpawnFX();
		DoSwimSound();
		CheckForLeaderHalo();
		CheckForCaptureHalo();
		
		// Position before the physics step is kept so the airborne path length can be added up.
		// Any env but Air resets that length.
		Vector2 posBefore = pos;

		base.Update();
		
		if (env != CellWorld.Env.Air)
			player.ResetAirDistance();
		else
			player.airDistance += (posBefore-pos).magnitude;
	}
}

/**
 * @}
 */
