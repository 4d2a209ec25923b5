/*
 * Per-environment physics for a cell entity. Once initialized, Update runs a fixed pipeline each
 * frame: server-side jump pad detection, gravity, friction, control, a speed cap, the jump pad and
 * teleport impulses, then integration of pos and rotation, and finally the base update. The
 * collision handlers push pos out of overlaps, bounce or zero speed, set env and spawn effects.
 * Jump pad and teleport jumps are timed states held in the public start-time and active fields,
 * and they end on expiry or on a ceiling hit.
 */
using UnityEngine;

public class PhysicCellEntity : CellEntity
{
	/// <summary>
	/// Frames longer than this many seconds skip gravity, friction, control and movement entirely.
	/// </summary>
	public float maxTimeInterval = 0.05f;
	public float bounceFriction = 0.5f;
	/// <summary>
	/// A bounce happens only above bounceMinSpeed and reflects the speed scaled by bounceFriction,
	/// so with the defaults 4 becomes -2.
	/// </summary>
	public float bounceMinSpeed = 0.5f;

	public float airFriction = 0.1f;
	public float airAccel = 0.1f;
	public float airMaxSpeed = 10.0f;
	public float airGravity = -9.81f;
	public float airMaxVSpeed = 8.0f;
	public float airMaxHSpeed = 6.0f;

	public float groundFriction = 10.0f;
	public float groundAccel = 1000.0f;
	public float groundMaxSpeed = 3.0f;
	public float groundGravity = -9.81f;

	public float iceFriction = 0.1f;
	public float iceAccel = 1.0f;
	public float iceMaxSpeed = 5.0f;
	public float iceGravity = -9.81f;

	public float waterFriction = 5.0f;
	public float waterAccel = 0.4f;
	public float waterMaxUpSpeed = 8.0f;
	public float waterMaxDownSpeed = 8.0f;
	public float waterMaxHSpeed = 5.0f;
	/// <summary>
	/// Positive, so a fully submerged entity is pushed upward; DoGravity blends it with airGravity
	/// by waterDepth.
	/// </summary>
	public float waterGravity = 1.0f;

	public float jumpPadUpSpeed = 12.0f;
	public Vector2 jumpPadDiagSpeed = new Vector2(6.0f, 6.0f);
	public float jumpPadDuration = 0.2f;
	public float jumpPadWidth = 0.75f;

	public float teleportJumpSpeed = 6.0f;
	public float teleportJumpDuration = 0.2f;

	/// <summary>
	/// Read by DoControl: ctrlAccel is added every frame, and a non-zero ctrlSpeed component
	/// replaces that component of speed.
	/// </summary>
	public Vector2 ctrlAccel;
	public Vector2 ctrlSpeed;
	/// <summary>
	/// Degrees per second about z, applied in DoMove and set by the collision handlers from the
	/// rolling speed.
	/// </summary>
	public float rotationSpeed;
	public float rotationFriction;
	public bool bounce;

	//////////
	// jump pad
	public float jumpPadStartTime;
	/// <summary>
	/// While true, DoJumpPad forces the launch speed until jumpPadDuration has passed since
	/// jumpPadStartTime; a jumpPadDir of 0 is straight up, positive is right and negative is left.
	/// </summary>
	public bool jumpPadActive;
	public int jumpPadDir;
	// end jump pad
	//////////

	//////////
	// teleport
	public float teleportJumpStartTime;
	/// <summary>
	/// teleportActive drives the timed upward push; teleportJumping stays set after the push ends,
	/// until landing on ground, entering water or hitting a ceiling.
	/// </summary>
	public bool teleportActive;
	public bool teleportJumping;
	// end teleport
	//////////

	public GameObject waterSplashPrefab;
	public GameObject waterRipplePrefab;
	/// <summary>
	/// Ripple instance owned by this entity; InWater creates, moves and destroys it, and InAir and
	/// RemoveFromScene destroy it.
	/// </summary>
	private GameObject waterRippleInstance;
	public GameObject groundHitPrefab;
	public GameObject iceHitPrefab;
	public GameObject groundLeavePrefab;
	public GameObject iceLeavePrefab;

	public GameObject spawnPrefab;
	public GameObject removedPrefab;

	public AudioSource audioJumpPad;
	public AudioSource audioTeleport;
	public AudioSource audioSplash;

	public override void RemoveFromScene()
	{
		// The ripple is a separately instantiated object, so it is destroyed here along with the
		// entity.
		if (waterRippleInstance != null)
		{
			Destroy(waterRippleInstance);
		}
		base.RemoveFromScene();

		if (removedPrefab)
		{
			// The removal effect spawns after base.RemoveFromScene, at the transform's current
			// position and rotation.
			Instantiate(removedPrefab, transform.position, transform.rotation);
		}
	}

	public virtual void SetSpeed(Vector2 _speed)
	{
		speed = _speed;
	}

	public virtual void JumpPad(int dir)
	{
		// Starts the timed launch; DoJumpPad applies the speed each frame until jumpPadDuration
		// passes.
		jumpPadActive = true;
		jumpPadStartTime = Time.time;
		jumpPadDir = dir;
		if (audioJumpPad && world.game.FXSoundOn)
		{
			audioJumpPad.Play();
		}

		// play jump pad anim
		JumpPadEntity closestJumpPad = null;
		float closestDist = 10000.0f;
		// Picks the nearest JumpPadEntity by distance from pos; a pad 10000 units or farther away
		// is never chosen.
		foreach (CellEntity entity in world.entityList)
		{
			if (entity is JumpPadEntity)
			{
				float dist = (pos - entity.pos).magnitude;
				if (dist < closestDist)
				{
					closestJumpPad = (JumpPadEntity)entity;
					closestDist = dist;
				}
			}
		}
		if (closestJumpPad)
		{
			closestJumpPad.PlayAnim();
		}
	}

	public virtual void JumpPadNetwork(int dir, float time)
	{
		// Unlike JumpPad, this sets speed once instead of starting the timed jumpPadActive state,
		// and the straight-up case also lifts posy by 0.5.
		if (dir == 0)
		{
			speed.y = jumpPadUpSpeed;
			posy += 0.5f;
		}
		else if (dir > 0)
		{
			speed.x = jumpPadDiagSpeed.x;
			speed.y = jumpPadDiagSpeed.y;
		}
		else
		{
			speed.x = -jumpPadDiagSpeed.x;
			speed.y = jumpPadDiagSpeed.y;
		}
		if (audioJumpPad && world.game.FXSoundOn)
		{
			audioJumpPad.Play();
		}

		// play jump pad anim
		JumpPadEntity closestJumpPad = null;
		float closestDist = 10000.0f;
		foreach (CellEntity entity in world.entityList)
		{
			if (entity is JumpPadEntity)
			{
				float dist = (pos - entity.pos).magnitude;
				if (dist < closestDist)
				{
					closestJumpPad = (JumpPadEntity)entity;
					closestDist = dist;
				}
			}
		}
		if (closestJumpPad)
		{
			closestJumpPad.PlayAnim();
		}
	}

	public virtual bool IsTouchingJumpPad()
	{
		if (env != CellWorld.Env.Air)
		{
			foreach (CellWorld.JumpPad pad in world.jumpPadList)
			{
				// A pad counts only when the entity is not in Air, posy lies between 0.1 and 1.0
				// above the pad's row, and WorldCollidesWidth passes with jumpPadWidth.
				if (posy > pad.y + 0.1f && posy < pad.y + 1.0f && WorldCollidesWidth(pad.x, pad.y, jumpPadWidth))
				{
					return true;
				}
			}
		}
		return false;
	}
	public virtual void CheckForJumpPad()
	{
		// Only the server starts jump pads. Each matching pad calls JumpPad, so with two overlaps
		// the later pad's type wins, and every frame spent inside the window restarts
		// jumpPadStartTime.
		if (world.game is ActualGame && ((ActualGame)world.game).isServer && env != CellWorld.Env.Air)
		{
			foreach (CellWorld.JumpPad pad in world.jumpPadList)
			{
				if (posy > pad.y + 0.1f && posy < pad.y + 1.0f && WorldCollidesWidth(pad.x, pad.y, jumpPadWidth))
				{
					JumpPad(pad.type);
				}
			}
		}
	}

	public virtual void Teleport(int x, int y)
	{
		float csize = world.cellSize;
		// Centre of cell (x, y); with cellSize 1, cell (3, 4) gives (3.5, 4.5).
		pos = new Vector2(x * csize + csize * 0.5f, y * csize + csize * 0.5f);

		UpdatePos();

		teleportActive = true;
		teleportJumping = true;
		teleportJumpStartTime = Time.time;

		// sound
		if (audioTeleport && world.game.FXSoundOn)
		{
			audioTeleport.Play();
		}

		// find teleport entity
		TeleportEntity closestTeleport = null;
		float closestDist = 10000.0f;
		// Searched after pos is moved, so the nearest teleport found is the one at the
		// destination.
		foreach (CellEntity entity in world.entityList)
		{
			if (entity is TeleportEntity)
			{
				float dist = (pos - entity.pos).magnitude;
				if (dist < closestDist)
				{
					closestTeleport = (TeleportEntity)entity;
					closestDist = dist;
				}
			}
		}

		// play teleport animation
		if (closestTeleport)
		{
			closestTeleport.PlayAnim();
		}
		else
		{
			Debug.LogError("No closest teleport");
		}

		// callback to child
		OnTeleport(x, y);
	}

	public virtual void TeleportNetwork(int x, int y, float teleportTime)
	{
		// The network path leaves pos unchanged, so the nearest teleport is measured from the
		// current position, and finding none logs nothing.
		teleportActive = true;
		teleportJumping = true;
		teleportJumpStartTime = Time.time;

		// sound
		if (audioTeleport && world.game.FXSoundOn)
		{
			audioTeleport.Play();
		}

		// find teleport entity
		TeleportEntity closestTeleport = null;
		float closestDist = 10000.0f;
		foreach (CellEntity entity in world.entityList)
		{
			if (entity is TeleportEntity)
			{
				float dist = (pos - entity.pos).magnitude;
				if (dist < closestDist)
				{
					closestTeleport = (TeleportEntity)entity;
					closestDist = dist;
				}
			}
		}

		// play teleport animation
		if (closestTeleport)
		{
			closestTeleport.PlayAnim();
		}

		// callback to child
		OnTeleport(x, y);
	}

	/// <summary>
	/// Hook for subclasses, called at the end of both teleport paths.
	/// </summary>
	public virtual void OnTeleport(int x, int y)
	{

	}

	public virtual void DoGravity()
	{
		if (Time.deltaTime > maxTimeInterval)
			return; // error during lags, so we discard that
		// A paused game freezes these time-based steps, but DoJumpPad, DoTeleportJump and
		// DoSpeedLimit still run.
		if (world.game.isPaused())
			return;

		// apply gravity
		if (env == CellWorld.Env.Air)
			speed += new Vector2(0.0f, airGravity * Time.deltaTime);
		else if (env == CellWorld.Env.Ground)
			speed += new Vector2(0.0f, groundGravity * Time.deltaTime);
		else if (env == CellWorld.Env.Ice)
			speed += new Vector2(0.0f, iceGravity * Time.deltaTime);
		else if (env == CellWorld.Env.Water)
		{
			// waterDepth blends the two: at 0.5 it gives 0.5·1 + 0.5·(-9.81) ≈ -4.4, and at 1 it
			// gives +1, a net upward pull.
			float gravity = waterDepth * waterGravity + (1.0f - waterDepth) * airGravity;
			speed += new Vector2(0.0f, gravity * Time.deltaTime);
		}
	}

	public virtual void DoFriction()
	{
		if (Time.deltaTime > maxTimeInterval)
			return; // error during lags, so we discard that
		if (world.game.isPaused())
			return;

		// Each frame removes friction·dt of the current speed; with groundFriction 10 and dt
		// capped at 0.05, one frame removes at most half.
		if (env == CellWorld.Env.Air)
			speed -= speed * airFriction * Time.deltaTime;
		else if (env == CellWorld.Env.Ground)
			speed -= speed * groundFriction * Time.deltaTime;
		else if (env == CellWorld.Env.Ice)
			speed -= speed * iceFriction * Time.deltaTime;
		else if (env == CellWorld.Env.Water)
			speed -= speed * waterFriction * Time.deltaTime;
	}

	private void DoControl()
	{
		if (Time.deltaTime > maxTimeInterval)
			return; // error during lags, so we discard that
		if (world.game.isPaused())
			return;

		speed += ctrlAccel * Time.deltaTime;

		if (ctrlSpeed.x != 0.0f)
			speed.x = ctrlSpeed.x;

		// Vertical control is ignored while a jump pad or teleport impulse runs, so it cannot
		// cancel the launch.
		if (ctrlSpeed.y != 0.0f && !jumpPadActive && !teleportActive)
			speed.y = ctrlSpeed.y;
	}

	public virtual void DoJumpPad()
	{
		if (jumpPadActive)
		{
			if (Time.time < (jumpPadStartTime + jumpPadDuration))
			{
				if (jumpPadDir == 0)
					speed.y = jumpPadUpSpeed;
				else if (jumpPadDir > 0)
				{
					speed.x = jumpPadDiagSpeed.x;
					speed.y = jumpPadDiagSpeed.y;
				}
				else
				{
					speed.x = -jumpPadDiagSpeed.x;
					speed.y = jumpPadDiagSpeed.y;
				}
			}
			else
				jumpPadActive = false;
		}
	}

	private void DoTeleportJump()
	{
		if (teleportActive)
		{
			if (Time.time < (teleportJumpStartTime + teleportJumpDuration))
			{
				// Overrides speed.y on every frame of the window, including gravity's change;
				// afterwards teleportActive clears but teleportJumping waits for a landing.
				speed.y = teleportJumpSpeed;
			}
			else
				teleportActive = false;
		}
	}

	/// <summary>
	/// Scales the whole vector and keeps its direction, so (4, 3) with limit 3 becomes (2.4, 1.8).
	/// </summary>
	private void LimitSpeed(float limit)
	{
		float mag = speed.magnitude;
		if (mag > limit)
		{
			speed = speed * (limit / mag);
		}
	}

	public virtual void DoSpeedLimit()
	{
		// separated limit for platformers
		if (env == CellWorld.Env.Air)
		{
			// Air clamps each axis on its own, as water does below, while ground and ice cap the
			// magnitude.
			if (speed.x > airMaxHSpeed)
				speed.x = airMaxHSpeed;
			else if (speed.x < -airMaxHSpeed)
				speed.x = -airMaxHSpeed;

			if (speed.y > airMaxVSpeed)
				speed.y = airMaxVSpeed;
			else if (speed.y < -airMaxVSpeed)
				speed.y = -airMaxVSpeed;
		}
		else if (env == CellWorld.Env.Ice)
			LimitSpeed(iceMaxSpeed);
		else if (env == CellWorld.Env.Ground)
			LimitSpeed(groundMaxSpeed);
		else if (env == CellWorld.Env.Water)
		{
			if (speed.x > waterMaxHSpeed)
				speed.x = waterMaxHSpeed;
			else if (speed.x < -waterMaxHSpeed)
				speed.x = -waterMaxHSpeed;

			if (speed.y > waterMaxUpSpeed)
				speed.y = waterMaxUpSpeed;
			else if (speed.y < -waterMaxDownSpeed)
				speed.y = -waterMaxDownSpeed;
		}
	}

	public virtual void DoMove()
	{
		if (Time.deltaTime > maxTimeInterval)
			return; // error during lags, so we discard that
		if (world.game.isPaused())
			return;
		// The rotation is in degrees about z.
		pos += speed * Time.deltaTime;
		transform.Rotate(0.0f, 0.0f, rotationSpeed * Time.deltaTime);
	}

	public override void DoCollisions()
	{
		if (!world)
		{
			Debug.LogError("World not found... cannot do collisions...");
			return;
		}

		// world does all the work
		world.WorldCollision(this);

		base.DoCollisions();
	}

	public override void OnCollision(CellEntity collider)
	{
		if (collider.solid)
		{
			// clamp pos to boundaries
			Vector2 clamp = CollisionVector(collider);

			// move away from the most important direction only
			if (Mathf.Abs(clamp.x) > Mathf.Abs(clamp.y))
			{
				pos.x += clamp.x;
				// take the speed of the object we pushed against only if rabbit
				if (collider is Rabbit)
				{
					Rabbit rabbit = (Rabbit)collider;
					speed.x = rabbit.speed.x;
				}
			}
			else
				if (env == CellWorld.Env.Air || env == CellWorld.Env.Water)
				{
					// only allow Y movement in Air Env or in Water env
					pos.y += clamp.y;
					// take the speed of the object we pushed against only if rabbit
					if (collider is Rabbit)
					{
						Rabbit rabbit = (Rabbit)collider;
						speed.y = rabbit.speed.y;
					}
				}
		}
	}

	public override void OnWallCollision(float xdist)
	{
		pos.x += xdist;
		if (bounce && Mathf.Abs(speed.x) > bounceMinSpeed)
			speed.x = -speed.x * bounceFriction;
		else
			speed.x = 0.0f;

		if (rotationFriction > 0.0f)
		{
			// Rolling rate is 360 / (π·|size|) degrees per unit travelled; size (1, 1) gives about
			// 81 degrees per unit, and the sign follows which side the wall was hit from.
			if (xdist > 0.0f)
				rotationSpeed = (360.0f / (Mathf.PI * size.magnitude)) * speed.y * rotationFriction;
			else
				rotationSpeed = (360.0f / (Mathf.PI * size.magnitude)) * -speed.y * rotationFriction;
		}
	}

	public override void OnGroundCollision(float ydist, CellWorld.Env _env)
	{
		// check for teleport control
		if (!teleportActive && teleportJumping)
		{
			// A teleport jump ends on the first ground contact after its impulse window.
			teleportJumping = false;
		}

		// new env if not a water cell
		if (env != CellWorld.Env.Water)
		{
			env = _env;
		}

		pos.y += ydist;
		// Without a bounce only downward speed is zeroed, so upward speed set on the same frame is
		// kept.
		if (bounce && Mathf.Abs(speed.y) > bounceMinSpeed)
			speed.y = -speed.y * bounceFriction;
		else
			if (speed.y < 0.0f)
				speed.y = 0.0f;

		if (rotationFriction > 0.0f)
		{
			rotationSpeed = (360.0f / (Mathf.PI * size.magnitude)) * -speed.x * rotationFriction;
		}
	}

	public override void OnCeilingCollision(float ydist)
	{
		// A ceiling hit cancels both timed impulses so they stop pushing upward.
		jumpPadActive = false;
		teleportActive = false;
		teleportJumping = false;

		pos.y += ydist;
		if (bounce && Mathf.Abs(speed.y) > bounceMinSpeed)
			speed.y = -speed.y * bounceFriction;
		else
			speed.y = 0.0f;

		if (rotationFriction > 0.0f)
		{
			rotationSpeed = (360.0f / (Mathf.PI * size.magnitude)) * speed.x * rotationFriction;
		}
	}

	public override void OnWaterHit()
	{
		teleportJumping = false;

		if (audioSplash && world.game.FXSoundOn)
		{
			audioSplash.Play();
		}

		if (waterSplashPrefab != null)
		{
			// The splash is placed at posd raised by waterDepth·size.y.
			Instantiate(waterSplashPrefab, new Vector3(posx, posd + waterDepth * size.y, 0.0f), Quaternion.identity);
		}

		base.OnWaterHit();
	}

	public override void OnGroundHit(CellWorld.Env env, Vector2 speed)
	{
		// Here env and speed are the parameters, which hide the fields of the same names; ground
		// hits need speed.y below -9, while ice hits always spawn their effect.
		if (env == CellWorld.Env.Ground && groundHitPrefab != null)
		{
			if (speed.y < -9.0f)
			{
				Instantiate(groundHitPrefab, new Vector3(posx, posd, 0.0f), Quaternion.identity);
			}
		}
		else if (env == CellWorld.Env.Ice && iceHitPrefab != null)
		{
			Instantiate(iceHitPrefab, new Vector3(posx, posd, 0.0f), Quaternion.identity);
		}
		base.OnGroundHit(env, speed);
	}

	public override void OnGroundLeave(CellWorld.Env env)
	{
		if (env == CellWorld.Env.Ground && groundLeavePrefab != null)
		{
			Instantiate(groundLeavePrefab, new Vector3(posx, posd, 0.0f), Quaternion.identity);
		}
		else if (env == CellWorld.Env.Ice && iceLeavePrefab != null)
		{
			Instantiate(iceLeavePrefab, new Vector3(posx, posd, 0.0f), Quaternion.identity);
		}
		base.OnGroundLeave(env);
	}

	public override void InWater(float depth)
	{
		// make waterRipple
		if (waterRipplePrefab != null)
		{
			// Ripple lifecycle: depth ≥ 1 destroys it, 0 < depth < 1 moves it to the surface, and
			// depth 0 or below leaves it in place; with no ripple present, any depth below 1
			// spawns one.
			if (waterRippleInstance != null)
			{
				if (depth >= 1.0f)
				{
					Destroy(waterRippleInstance);
					waterRippleInstance = null;
				}
				else if (depth > 0.0f && depth < 1.0f)
				{
					// do wiggle
					waterRippleInstance.transform.position = new Vector3(posx, posd + depth * size.y, 0.0f);
				}
			}
			else
			{
				// spawn one
				if (depth < 1.0f)
				{
					Dbg.NotNull(waterRipplePrefab, "PhysicCellEntity->waterRipplePrefab");
					waterRippleInstance = (GameObject)Instantiate(waterRipplePrefab, new Vector3(posx, posd + depth * size.y, 0.0f), Quaternion.identity);
				}
			}
		}

		base.InWater(depth);
	}

	public override void InAir()
	{
		if (waterRippleInstance != null)
		{
			Destroy(waterRippleInstance);
			waterRippleInstance = null;
		}

		base.InAir();
	}

	public void Start()
	{
		if (spawnPrefab)
		{
			Instantiate(spawnPrefab, transform.position, transform.rotation);
		}
	}

	public void Update()
	{
		// Nothing runs until the base class reports initialized.
		if (!initialized)
			return;
		// Order matters. Gravity and friction act before control can overwrite an axis. The cap
		// runs before DoJumpPad and DoTeleportJump, so launch speeds above it survive, such as a
		// jumpPadUpSpeed of 12 over an airMaxVSpeed of 8. DoMove then integrates the result.
		CheckForJumpPad();
		DoGravity();
		DoFriction();
		DoControl();
		DoSpeedLimit();
		DoJumpPad();
		DoTeleportJump();
		DoMove();
		base.Update();
	}
}
