/*
 * Steers a computer-controlled rabbit. On each frame it picks a behavior, chooses a target (an
 * enemy rabbit or a grid cell), and runs a best-first search over the cell grid. The search edges
 * are movement patterns read from a text resource. The first step of the found path becomes a
 * checkpoint and a move type, and the lateral-control, jump and teleport queries answer from
 * these. Pattern lists, per-cell pattern grids and reachability grids are built once per AI level
 * and shared through static fields until ResetGrids clears them. Initialize must run before the
 * rest; Update calls it lazily.
 */
using UnityEngine;

public class PlayerAI : Player
{
	/// <summary>
	/// Enemy rabbit being chased. When it is null and positionTarget is IntPair.NULL, the AI has no
	/// goal and Update does not search.
	/// </summary>
	private Rabbit rabbitTarget;
	private ActualGame actualGame;
	/// <summary>
	/// Per-level caches shared by every instance. Slot 3 serves any aiLevel other than 1 or 2.
	/// </summary>
	private static System.Collections.ArrayList modelListLevel1;
	private static System.Collections.ArrayList modelListLevel2;
	private static System.Collections.ArrayList modelListLevel3;
	/// <summary>
	/// Points at the cache entry for this instance's aiLevel once Initialize has run.
	/// </summary>
	private System.Collections.ArrayList modelList;
	/// <summary>
	/// modelGrid[x, y] lists the patterns whose whole rectangle matches the world when the
	/// pattern's start cell is placed on (x, y), so the search only tries moves valid from that
	/// cell.
	/// </summary>
	private static System.Collections.ArrayList[,] modelGridLevel1;
	private static System.Collections.ArrayList[,] modelGridLevel2;
	private static System.Collections.ArrayList[,] modelGridLevel3;
	private System.Collections.ArrayList[,] modelGrid;
	/// <summary>
	/// True for cells the search reached when it was run from the first spawner without a goal or
	/// an iteration cap.
	/// </summary>
	private static bool[,] reachableGridLevel1;
	private static bool[,] reachableGridLevel2;
	private static bool[,] reachableGridLevel3;
	private bool[,] reachableGrid;
	private bool initialized;
	/// <summary>
	/// Turns a difficulty in 0..1 and an integer seed into behavior odds, a target policy chance,
	/// speed, jump chance and aim accuracy. The seeded generator makes the same pair give the same
	/// values.
	/// </summary>
	public class Personality
	{
		public float difficulty;
		private int personality;
		/// <summary>
		/// Each behavior uses four fields. Its base value blends d and 1-d: p = d*difficulty +
		/// (1-difficulty)*(1-d). Noise is then added and the result is scaled by the weight. For
		/// offense, d is 0.8, so the base is 0.8 at difficulty 1 and 0.2 at difficulty 0.
		/// </summary>
		private float offense_difficulty = 0.8f;
		private float offense_personality_variance = 0.2f;
		private float offense_weight = 2f;
		private float offense_probability;
		private float flee_difficulty = 0f;
		private float flee_personality_variance = 0.2f;
		private float flee_weight = 0.25f;
		private float flee_probability;
		private float jump_difficulty = 1f;
		private float jump_personality_variance = 0.2f;
		private float jump_weight = 1f;
		private float jump_probability;
		private float wander_difficulty = 0f;
		private float wander_personality_variance = 0.5f;
		private float wander_weight = 1f;
		private float wander_probability;
		private float explore_difficulty = 0f;
		private float explore_personality_variance = 0.5f;
		private float explore_weight = 1f;
		private float explore_probability;
		private float sleep_difficulty = .0f;
		private float sleep_personality_variance = 0.5f;
		private float sleep_weight = 0.1f;
		private float sleep_probability;
		/// <summary>
		/// Skill values blend linearly between an easy and a hard endpoint, add noise and are
		/// clamped. jumping_probability and accuracy stay in 0..1.
		/// </summary>
		public float jumping_probability; 
		private float jumping_easy = 0.5f;
		private float jumping_hard = 1f;
		private float jumping_variance = 0.2f;
		private float accuracy_easy = 0.0f;
		private float accuracy_hard = 1f;
		private float accuracy_variance = 0.2f;
		public float accuracy;
		private float closest_difficulty = 0.9f;
		private float closest_personality_variance = 0.1f;
		private float closest_probability;
		private System.Random rng;
		private float speed_easy = 0.5f;
		private float speed_hard = 1.5f;
		private float speed_variance = 0.1f;
		public float speed = 1f;

		public Personality(float _difficulty, int _personality)
		{
			difficulty = _difficulty;
			personality = _personality;
			rng = new System.Random(personality);

			// Worked example at difficulty 0.5: the base is 0.8*0.5 + 0.5*0.2 = 0.5, small noise
			// is added, and the weight of 2 gives about 1.0 before normalisation.
			offense_probability = offense_difficulty * difficulty + (1-difficulty) * (1-offense_difficulty);
			offense_probability += NormalDistribution(offense_personality_variance);
			offense_probability *= offense_weight;
			// The floor keeps each weight positive, so the total used for normalisation cannot be
			// zero and every behavior keeps some chance.
			if (offense_probability < 0.001f) offense_probability = 0.001f;

			flee_probability = flee_difficulty * difficulty + (1-difficulty) * (1-flee_difficulty);
			flee_probability += NormalDistribution(flee_personality_variance);
			flee_probability *= flee_weight;
			if (flee_probability < 0.001f) flee_probability = 0.001f;

			jump_probability = jump_difficulty * difficulty + (1-difficulty) * (1-jump_difficulty);
			jump_probability += NormalDistribution(jump_personality_variance);
			jump_probability *= jump_weight;
			if (jump_probability < 0.001f) jump_probability = 0.001f;

			wander_probability = wander_difficulty * difficulty + (1-difficulty) * (1-wander_difficulty);
			wander_probability += NormalDistribution(wander_personality_variance);
			wander_probability *= wander_weight;
			if (wander_probability < 0.001f) wander_probability = 0.001f;

			explore_probability = explore_difficulty * difficulty + (1-difficulty) * (1-explore_difficulty);
			explore_probability += NormalDistribution(explore_personality_variance);
			explore_probability *= explore_weight;
			if (explore_probability < 0.001f) explore_probability = 0.001f;

			sleep_probability = sleep_difficulty * difficulty + (1-difficulty) * (1-sleep_difficulty);
			sleep_probability += NormalDistribution(sleep_personality_variance);
			sleep_probability *= sleep_weight;
			if (sleep_probability < 0.001f) sleep_probability = 0.001f;

			// Converts the weights into cumulative thresholds in the order offense, flee, jump,
			// explore, sleep; wander takes the remainder. Example weights 1, 0.25, 1, 1 (wander),
			// 1 (explore), 0.1 sum to 4.35 and give thresholds 0.230, 0.287, 0.517, 0.747 and
			// 0.770. The last 0.230 is wander's own share.
			float inv_total = 1f/(offense_probability + flee_probability + jump_probability + wander_probability + explore_probability + sleep_probability);
			offense_probability *= inv_total;
			flee_probability = offense_probability + flee_probability * inv_total;
			jump_probability = flee_probability + jump_probability * inv_total;
			explore_probability = jump_probability + explore_probability * inv_total;
			sleep_probability = explore_probability + sleep_probability * inv_total;
			wander_probability = 1f; // to avoid rounding errors

			// Chance that GetTargetPolicy returns NearestTarget. With d = 0.9 it is about 0.9 at
			// full difficulty and 0.1 at zero, clamped to 0..1.
			closest_probability = closest_difficulty * difficulty + (1-difficulty) * (1-closest_difficulty);
			closest_probability += NormalDistribution(closest_personality_variance);
			if (closest_probability < 0) closest_probability = 0;
			else if (closest_probability > 1) closest_probability = 1;

			// Blends 0.5 (easy) to 1.5 (hard); difficulty 0.5 gives about 1.0. The floor of 0.33
			// keeps the rabbit moving. GetLateralControl multiplies by this outside CarrotHunt.
			speed = speed_hard * difficulty + speed_easy * (1-difficulty);
			speed += NormalDistribution(speed_variance);
			if (speed < 0.33f) speed = 0.33f;

			jumping_probability = jumping_hard * difficulty + jumping_easy * (1-difficulty);
			jumping_probability += NormalDistribution(jumping_variance);
			if (jumping_probability < 0) jumping_probability = 0;
			else if (jumping_probability > 1) jumping_probability = 1;

			// findPath compares a fresh uniform draw with this value. A draw above it shifts the
			// aim point, so 1 means the aim is exact and 0 means it is almost always jittered.
			accuracy = accuracy_hard * difficulty + accuracy_easy * (1-difficulty);
			accuracy += NormalDistribution(accuracy_variance);
			if (accuracy < 0) accuracy = 0;
			else if (accuracy > 1) accuracy = 1;

			// Difficulty exactly 0 replaces the thresholds. Draws up to 0.8 give Explorer and
			// draws above give Sleeping; only an exact zero draw reaches the earlier cases.
			if (difficulty == 0)
			{
				offense_probability = 0f;
				flee_probability = 0f;
				jump_probability = 0f;
				explore_probability = 0.8f;
				sleep_probability = 1f;
				wander_probability = 1f;
			}
		}

		/// <summary>
		/// The sum of three uniform draws minus 1.5 is a bell-shaped value in [-1.5, 1.5] with mean
		/// 0. Scaling by 0.33*variance bounds the result to about ±0.5*variance; for example,
		/// variance 0.2 gives at most ±0.099.
		/// </summary>
		public float NormalDistribution(float variance)
		{
			double unNormalized = rng.NextDouble() + rng.NextDouble() + rng.NextDouble() - 3 / 2.0;
			return (float)unNormalized * 0.33f * variance;
		}

		/// <summary>
		/// Walks the cumulative thresholds in order; the first one not below the draw picks the
		/// behavior.
		/// </summary>
		public Behavior GetBehavior()
		{
			float prob = (float)rng.NextDouble();
			if (prob <= offense_probability) return Behavior.Offensive;
			if (prob <= flee_probability) return Behavior.Flee;
			if (prob <= jump_probability) return Behavior.Jumper;
			if (prob <= explore_probability) return Behavior.Explorer;
			if (prob <= sleep_probability) return Behavior.Sleeping;
			return Behavior.Wanderer;
		}

		/// <summary>
		/// The draw is compared with closest_probability; for example, 0.9 gives NearestTarget
		/// about nine times in ten.
		/// </summary>
		public TargetPolicy GetTargetPolicy()
		{
			float prob = (float)rng.NextDouble();
			if (prob < closest_probability) return TargetPolicy.NearestTarget;
			else return TargetPolicy.KeepTarget;
		}

		public void Print()
		{
		}
	}

	/// <summary>
	/// Gatherer is only chosen by the CarrotHunt tables in updateBehavior; Sleeping only comes from
	/// Personality.GetBehavior.
	/// </summary>
	public enum Behavior
	{
		Offensive,
		Flee,
		Jumper,
		Wanderer,
		Gatherer,
		Explorer,
		Sleeping
	}

	public enum TargetPolicy
	{
		KeepTarget,
		NearestTarget
	}
	
	/// <summary>
	/// Cell goal. IntPair.NULL, which is (-1, -1), means none. Update clears it when the rabbit's
	/// cell equals it or when the rabbit stalls.
	/// </summary>
	private IntPair positionTarget = IntPair.NULL;
	/// <summary>
	/// Initialize overwrites this per level. ModelsFromString counts file blocks against it;
	/// mirrored copies are not counted.
	/// </summary>
	public int nbPossibleMoves = 1000; // number of possible moves that will be translated into models.

	/// <summary>
	/// Difficulty 1 with seed 0 is used until SetPersonality replaces it.
	/// </summary>
	public Personality personality = new Personality(1f, 0);

	/// <summary>
	/// Set when a jump starts or a fall begins. The ground-arrival test in Update needs it, so
	/// standing on the start cell's floor does not end a move.
	/// </summary>
	public bool hasBeenOffGround = true;

	public Behavior behavior;
	public TargetPolicy targetPolicy;
	/// <summary>
	/// True while heading for checkpoint. It is cleared by arrival, the 1.5 s timeout, a lost
	/// target, teleporting or death.
	/// </summary>
	public bool inMove = false;
	public bool jumping = false;
	/// <summary>
	/// checkpoint is the first cell of the found path; curPos is the rabbit's cell when that path
	/// was computed.
	/// </summary>
	private IntPair checkpoint;
	private IntPair curPos;
	/// <summary>
	/// Path reconstruction in findPath sets this to the path node whose parent cell holds a jump
	/// pad; OnJumpPad switches the checkpoint to it.
	/// </summary>
	private IntPair afterJumpPad; // Used if the checkpoint is under a jump pad
	private System.Collections.ArrayList path = new System.Collections.ArrayList();

	public IntPair lastTargetPosition;
	public bool unreachable = false;

	/// <summary>
	/// Chosen in Update from the geometry between curPos and checkpoint. It selects the steering
	/// branch in _GetLateralControl, when startJump fires, and what GetTeleport returns.
	/// </summary>
	public enum MoveType
	{
		Horizontal,
		Vertical,
		Obstacle,
		FloatingObstacle,
		LateralJump,
		ObliqueJump,
		Fall,
		Teleport,
		ObliqueJumpPad
	}

	public MoveType moveType;

	/// <summary>
	/// Selects how long startJump holds the jump input.
	/// </summary>
	public enum JumpType
	{
		Weak,
		Middle,
		Strong
	}

	public JumpType jumpType;

	/// <summary>
	/// Deadline set one second after a rabbit target first proves unreachable; after it the target
	/// is dropped.
	/// </summary>
	public float timeUnreachable = 0f;
	/// <summary>
	/// GetJump keeps returning true until jumpStartTime + jumpTime passes.
	/// </summary>
	public float jumpTime = 0f;
	private float jumpStartTime = 0f;
	public float moveTime = 0f;

	/// <summary>
	/// Stall detection samples the position about every 0.1 s and compares it with the previous
	/// sample.
	/// </summary>
	private Vector2 previousPos = Vector2.zero;
	private float checkpointTime = 0f;

	/// <summary>
	/// Only recomputed in the level-3 CarrotHunt branch of updateBehavior; otherwise it keeps its
	/// last value. When true, chooseTarget skips grabbing a nearby carrot.
	/// </summary>
	private bool alliesWithCarrots = false;

	/// <summary>
	/// Replanning is throttled per instance by lastComputationTime and across all instances by the
	/// static frame number, so at most one AI searches in a given frame.
	/// </summary>
	public float lastComputationTime = 0f;
	public static int lastFrameWithComputation;

	public float behaviorEndTime = 0f;

	/// <summary>
	/// Holds up to the last 10 checkpoints. visitedRecentlyGrid stores a decaying penalty that
	/// addNode adds to the path cost, which pushes the search away from recently used cells.
	/// </summary>
	private System.Collections.Generic.Queue<IntPair> visitedRecently = new System.Collections.Generic.Queue<IntPair>();
	private int[,] visitedRecentlyGrid;

	void Awake()
	{
		isAI = true;
	}

	/// <summary>
	/// Sets nbPossibleMoves for the level, then either reuses the static cache for that level or
	/// builds and stores it.
	/// </summary>
	void Initialize()
	{
		actualGame = (ActualGame)game;
		visitedRecentlyGrid = new int[world.cellX, world.cellY];
		FP_blockingEnemies = new System.Collections.ArrayList();
		FP_blockingEnemyGrid = new bool[world.cellX, world.cellY];
		// Level 1 reads only 28 blocks of the move file, so it knows fewer patterns. Levels 2 and
		// above read up to 1000.
		if (aiLevel == 1)
		{
			nbPossibleMoves = 28;
		}
		else if (aiLevel == 2)
		{
			nbPossibleMoves = 1000;
		}
		else
		{
			nbPossibleMoves = 1000;
		}

		// Cache lookup keyed by aiLevel. Every level other than 1 and 2 shares the third slot, so
		// they share patterns and reachability.
		if ((aiLevel == 1) && modelListLevel1 != null)
		{
			modelList = modelListLevel1;
			reachableGrid = reachableGridLevel1;
			modelGrid = modelGridLevel1;
		}
		else if ((aiLevel == 2) && modelListLevel2 != null)
		{
			modelList = modelListLevel2;
			reachableGrid = reachableGridLevel2;
			modelGrid = modelGridLevel2;
		}
		else if ((aiLevel != 1 && aiLevel != 2) && modelListLevel3 != null)
		{
			modelList = modelListLevel3;
			reachableGrid = reachableGridLevel3;
			modelGrid = modelGridLevel3;
		}
		else
		{
			// Fills modelList and modelGrid for the current world.
			ModelsFromFile();

			// We calculate the reachable grid
			reachableGrid = new bool[world.cellX, world.cellY];

			// Target (-1, -1) is never a cell, and creatingReachableList disables the iteration
			// cap, so the search runs until the open list is empty. Every node it touches ends up
			// with open set. The new, all-false reachableGrid also keeps the enemy-zone step from
			// recording any blocking enemy here.
			findPath(world.spawnerList[0].x, world.spawnerList[0].y, -1, -1, true);

			for (int i = 0; i < world.cellX; i++)
			{
				for (int j = 0; j < world.cellY; j++)
				{
					// Node.open is never cleared once set, so it marks every cell the search
					// reached, closed or not.
					reachableGrid[i, j] = FP_nodes[i, j].open;
				}
			}

			if (aiLevel == 1)
			{
				modelListLevel1 = modelList;
				reachableGridLevel1 = reachableGrid;
				modelGridLevel1 = modelGrid;
			}
			else if (aiLevel == 2)
			{
				modelListLevel2 = modelList;
				reachableGridLevel2 = reachableGrid;
				modelGridLevel2 = modelGrid;
			}
			else
			{
				modelListLevel3 = modelList;
				reachableGridLevel3 = reachableGrid;
				modelGridLevel3 = modelGrid;
			}
		}
		initialized = true;
	}

	/// <summary>
	/// Replaces the personality, including its seeded generator. The current behavior stays until
	/// behaviorEndTime passes.
	/// </summary>
	public void SetPersonality(float diff, int pers)
	{
		personality = new Personality(diff, pers);
	}

	/// <summary>
	/// Clears every per-level cache, so the next Initialize of each level rebuilds patterns and
	/// reachability from the current world instead of reusing grids built for an earlier one.
	/// </summary>
	public static void ResetGrids()
	{
		modelListLevel1 = null;
		modelListLevel2 = null;
		modelListLevel3 = null;
		modelGridLevel1 = null;
		modelGridLevel2 = null;
		modelGridLevel3 = null;
		reachableGridLevel1 = null;
		reachableGridLevel2 = null;
		reachableGridLevel3 = null;
	}

	/// <summary>
	/// Static search budget shared by all AIs and adjusted in Update from frame time. Starting at
	/// 1024, it halves while frames exceed 1/30 s, down to 64. It doubles while frames are faster,
	/// up to 32768, because doubling stops only once it reaches 20000 or more.
	/// </summary>
	public static int itrLimit = 1024;

	/// <summary>
	/// Order matters. Lazy init comes first, then the exits for no rabbit or a paused game, then
	/// blocking-enemy refresh and move-completion checks, then behavior update, then replanning
	/// when idle, and finally the position-dependent jump triggers.
	/// </summary>
	public void Update()
	{
		base.Update();
		if (!initialized) Initialize();

		if (rabbit == null) return;

		if (game.isPaused()) return;

		updateBlockingEnemies();

		if (inMove)
		{
			// Once the rabbit is half a cell above the checkpoint row the jump counts as done, and
			// the arrival tests below apply again.
			if (jumping && rabbit.pos.y > checkpoint.y + 0.5f)
			{
				jumping = false;
			}
			if (!jumping)
			{
				// Ground arrival needs hasBeenOffGround. Without it, the floor under the start
				// cell would end the move immediately.
				if (world.IsSolid(rabbit.env) && hasBeenOffGround && rabbit.pos.y < checkpoint.y + 0.5f)
				{
					inMove = false;
				}
				// Being within 0.1 of the checkpoint column's centre ends the move at any height.
				if (Mathf.Abs(rabbit.pos.x - ((float)checkpoint.x + 0.5f)) < 0.1)
				{
					inMove = false;
				}
				// In water, arrival is being at or below the checkpoint centre while not rising.
				if (rabbit.inWater &&
				   rabbit.pos.y < (float)checkpoint.y + 0.5f &&
				    rabbit.speed.y <= 0 &&
				   hasBeenOffGround)
				{
					inMove = false;
				}
			}
			if (positionTarget != IntPair.NULL)
			{
				// Reaching the goal cell itself clears positionTarget, so chooseTarget picks a new
				// one for wandering or exploring behaviors.
				if ((int)rabbit.posx == positionTarget.x && (int)rabbit.posy == positionTarget.y)
				{
					inMove = false;
					positionTarget = IntPair.NULL;
				}
			}
			if (rabbitTarget == null && positionTarget == IntPair.NULL)
			{
				inMove = false;
			}

			// Each move gets 1.5 s (set when the path is chosen) before it is abandoned and
			// replanned.
			if (moveTime < Time.time)
			{
				inMove = false;
			}

			// If the rabbit moved less than 0.1 on both axes since the last sample, both targets
			// are dropped. The move itself continues until another test ends it.
			if (Time.time > checkpointTime+0.1f)
			{
				if (Mathf.Abs(rabbit.posx - previousPos.x) < 0.1f &&
				    Mathf.Abs(rabbit.posy - previousPos.y) < 0.1f)
				{
					positionTarget = IntPair.NULL;
					rabbitTarget = null;
				}
				checkpointTime = Time.time;
				previousPos = rabbit.pos;
			}

		}

		updateBehavior();


		if (!inMove)
		{
			// A target already flagged unreachable is not searched for again until it changes
			// cell.
			if (!unreachable || rabbitTarget == null || (int)rabbitTarget.pos.x != lastTargetPosition.x || (int)rabbitTarget.pos.y != lastTargetPosition.y)
			{
				// Limits searching to once per 0.2 s per AI and to one AI per frame.
				if (lastComputationTime + 0.2f < Time.time && lastFrameWithComputation != Time.frameCount)
				{
					lastComputationTime = Time.time;
					lastFrameWithComputation = Time.frameCount;

					// Adapts the shared budget: a slow frame (over about 33 ms) halves it and a
					// fast one doubles it.
					if (itrLimit > 64 && Time.deltaTime > (1f / 30f))
					{
						itrLimit /= 2;
					}

					else if (itrLimit < 20000 && Time.deltaTime < (1f / 30f))
					{
						itrLimit *= 2;
					}
					// chooseTarget may leave both targets empty, for example while Sleeping, in
					// which case no search runs.
					chooseTarget();
					if (rabbitTarget != null || positionTarget != IntPair.NULL)
					{
						IntPair checkpoint_tmp = findPath();
						if (checkpoint_tmp != IntPair.NULL)
						{
							unreachable = false;
							checkpoint = new IntPair(checkpoint_tmp.x, checkpoint_tmp.y);
							inMove = true;

							if (checkpoint.x != -1)
							{
								// The new checkpoint gets a penalty of 10, then every queued entry
								// decays by 1, so the newest ends at 9. An entry pushed three
								// decisions ago holds 6. Duplicates in the queue decay once per
								// copy, and the oldest entry beyond 10 is zeroed.
								visitedRecently.Enqueue(checkpoint);
								visitedRecentlyGrid[checkpoint.x, checkpoint.y] = 10;

								foreach (IntPair pos in visitedRecently)
								{
									if (visitedRecentlyGrid[pos.x, pos.y] > 0)
										visitedRecentlyGrid[pos.x, pos.y]--;
								}
								if (visitedRecently.Count > 10)
								{
									IntPair pos = visitedRecently.Dequeue();
									visitedRecentlyGrid[pos.x, pos.y] = 0;
								}
							}

							// Deadline for this move, checked at the top of Update.
							moveTime = Time.time + 1.5f;
							hasBeenOffGround = false;

							// Classifies the step. If the start cell holds a teleport and the
							// checkpoint is its other end, it is Teleport. Otherwise the same row
							// gives a lateral case, a higher row gives a climbing case and a lower
							// row gives Fall.
							CellWorld.Teleport t = world.GetTeleport(curPos.x, curPos.y);
							if (t != null &&
								((curPos.x == t.x
										 && checkpoint_tmp.x == t.u
										 && curPos.y == t.y
										 && checkpoint_tmp.y == t.v)
										 ||
										 (curPos.x == t.u
										 && checkpoint_tmp.x == t.x
										 && curPos.y == t.v
										 && checkpoint_tmp.y == t.y)))
							{
								moveType = MoveType.Teleport;
							}
							else if (checkpoint_tmp.y == curPos.y)
							{
								// Scans the row under the cells strictly between start and
								// checkpoint. Any non-solid cell there means the gap must be
								// jumped. Row 0 has nothing below, so it counts as no gap.
								bool lateralGap = false;
								if (curPos.y != 0)
								{
									for (int i = Mathf.Min(curPos.x, checkpoint_tmp.x) + 1;
									     i < Mathf.Max(curPos.x, checkpoint_tmp.x); ++i)
									{
										if (!world.IsSolid(world.GetEnv(i, curPos.y - 1)))
										{
											lateralGap = true;
											break;
										}
									}
								}

								if (lateralGap)
								{
									moveType = MoveType.LateralJump;
									
									// Jump strength grows with distance, and water raises it one
									// step. Example: distX 4 on land gives Middle, and in water
									// gives Strong.
									int distX = Mathf.Abs(curPos.x - checkpoint_tmp.x);
									if (distX <= 3)
									{
										if (rabbit.inWater) jumpType = JumpType.Middle;
										else jumpType = JumpType.Weak;
									}
									else if (distX <= 5)
									{
										if (rabbit.inWater) jumpType = JumpType.Strong;
										else jumpType = JumpType.Middle;
									}
									else
									{
										jumpType = JumpType.Strong;
									}
								}
								else
								{
									moveType = MoveType.Horizontal;
								}
							}
							else if (checkpoint_tmp.y > curPos.y)
							{
								if (curPos.x == checkpoint_tmp.x)
								{
									moveType = MoveType.Vertical;
								}
								else if (Mathf.Abs(curPos.x - checkpoint_tmp.x) > 1)
								{
									// More than one column away with a jump pad under the start
									// and at most 3 columns gives FloatingObstacle. Farther, it is
									// an oblique jump whose strength depends on rise and distance;
									// a rise of 2 and 4 columns on land gives Middle.
									CellWorld.JumpPad jp = world.GetJumpPad(curPos.x, curPos.y);
									if (jp != null && Mathf.Abs(curPos.x - checkpoint_tmp.x) <= 3)
									{
										moveType = MoveType.FloatingObstacle;
									}
									else
									{
										moveType = MoveType.ObliqueJump;
										int distX = Mathf.Abs(curPos.x - checkpoint_tmp.x);
										int distY = Mathf.Abs(curPos.y - checkpoint_tmp.y);
										if (distY == 1)
										{
											if (distX <= 3)
											{
												if (rabbit.inWater) jumpType = JumpType.Middle;
												else jumpType = JumpType.Weak;
											}
											else if (distX <= 5)
											{
												if (rabbit.inWater) jumpType = JumpType.Strong;
												else jumpType = JumpType.Middle;
											}
											else
											{
												jumpType = JumpType.Strong;
											}
										}
										else if (distY == 2)
										{
											if (distX <= 5)
											{
												if (rabbit.inWater) jumpType = JumpType.Strong;
												else jumpType = JumpType.Middle;
											}
											else
											{
												jumpType = JumpType.Strong;
											}
										}
										else
										{
											jumpType = JumpType.Strong;
										}
									}
								}
								else
								{
									// Exactly one column over and higher. It checks the checkpoint
									// column from the start row up to two rows below the
									// checkpoint. Any non-solid cell there gives FloatingObstacle;
									// a fully solid column or a one-row rise gives Obstacle.
									bool floatingObstacle = false;
									for (int i = curPos.y; i < checkpoint_tmp.y - 1; ++i)
									{
										if (!world.IsSolid(world.GetEnv(checkpoint_tmp.x, i)))
										{
											floatingObstacle = true;
											break;
										}
									}
									if (floatingObstacle)
									{
										moveType = MoveType.FloatingObstacle;
									}
									else
									{
										moveType = MoveType.Obstacle;
									}
								}
							}
							else
							{
								// A lower checkpoint is a fall. The steering only holds the rabbit
								// over the start cell and gravity does the rest.
								moveType = MoveType.Fall;
							}

							// Jump strength for climbing moves comes from the rise alone: 1 row
							// gives Weak (Middle in water), 2 rows give Middle (Strong in water),
							// and more give Strong.
							if (moveType == MoveType.Vertical || moveType == MoveType.Obstacle || moveType == MoveType.FloatingObstacle)
							{
								int distY = Mathf.Abs(curPos.y - checkpoint_tmp.y);
								if (distY == 1)
								{
									if (rabbit.inWater) jumpType = JumpType.Middle;
									else jumpType = JumpType.Weak;
								}
								else if (distY == 2)
								{
									if (rabbit.inWater) jumpType = JumpType.Strong;
									else jumpType = JumpType.Middle;
								}
								else
								{
									jumpType = JumpType.Strong;
								}
							}

							// These moves jump at once. LateralJump and FloatingObstacle wait for
							// the position checks near the end of Update. Fall only marks the
							// rabbit as off the ground so that landing ends the move.
							if (moveType == MoveType.Vertical || moveType == MoveType.Obstacle || moveType == MoveType.ObliqueJump)
							{
								startJump();
							}
							if (moveType == MoveType.Fall)
							{
								hasBeenOffGround = true;
							}
						}
						else if (rabbitTarget != null)
						{
							// No path to a rabbit. The first failure flags it unreachable for 1 s
							// and records its cell; a second failure while flagged ends the
							// current behavior and draws a new one.
							if (unreachable)
							{
								behaviorEndTime = Time.time;
								updateBehavior();
							}
							else
							{
								unreachable = true;
								timeUnreachable = Time.time + 1f;
								lastTargetPosition = new IntPair((int)rabbitTarget.pos.x, (int)rabbitTarget.pos.y);
							}
						}
					}
				}
			}
		}


		// After the grace second the unreachable rabbit is dropped, so the next replan picks
		// something else.
		if (unreachable && timeUnreachable < Time.time)
		{
			rabbitTarget = null;
			inMove = false;
		}


		// The lateral jump fires at the far edge of the start cell: past 0.8 when heading right,
		// below 0.2 when heading left.
		if (moveType == MoveType.LateralJump && !hasBeenOffGround)
		{
			if ((curPos.x < checkpoint.x && rabbit.pos.x >= curPos.x + 0.8f) ||
				(curPos.x > checkpoint.x && rabbit.pos.x <= curPos.x + 0.2f))
				startJump();
		}



		// The rabbit jumps once the checkpoint column is free at its current row and its
		// horizontal speed is at most 1, which _GetLateralControl brings about while
		// hasBeenOffGround is false.
		if (moveType == MoveType.FloatingObstacle && !hasBeenOffGround)
		{
			if (!rabbit.WorldCollides(checkpoint.x, (int)rabbit.posy)
				&& Mathf.Abs(rabbit.speed.x) <= 1)
			{
				startJump();
			}
		}

		// Draws the current path in the editor view only; it has no effect on play.
		if (inMove)
		{
			for (int i = 0; i < path.Count - 1; ++i)
			{
				drawLine(((IntPair)path[i]).x, ((IntPair)path[i]).y, ((IntPair)path[i + 1]).x, ((IntPair)path[i + 1]).y);
			}
		}

	}

	/// <summary>
	/// Forgets any blocking enemy whose rabbit has moved from its recorded position, then rebuilds
	/// the blocking grid from the rest. New entries are added only inside findPath.
	/// </summary>
	void updateBlockingEnemies()
	{
		bool removed = false;
		for (int i = 0; i < FP_blockingEnemies.Count; ++i)
		{
			BlockingEnemy enemy = (BlockingEnemy)FP_blockingEnemies[i];
			if (enemy.posX != enemy.rabbit.posx || enemy.posY != enemy.rabbit.posy)
			{
				FP_blockingEnemies.RemoveAt(i);
				i--;
				removed = true;
			}
		}
		if (removed)
		{
			for (int i = 0; i < world.cellX; ++i)
			{
				for (int j = 0; j < world.cellY; ++j)
				{
					FP_blockingEnemyGrid[i, j] = false;
				}
			}
			foreach (BlockingEnemy enemy in FP_blockingEnemies)
			{
				enemy.ResetBlockingCells(world, FP_blockingEnemyGrid);
			}
		}
	}

	/// <summary>
	/// When behaviorEndTime has passed, draws a new behavior and target policy. Survival and
	/// CarrotHunt use fixed per-level tables with world.rng; other modes ask Personality. A
	/// behavior lasts a uniform 0 to 15 s (0 to 10 s via Personality), and Flee (and Sleeping) last
	/// at most 3 s.
	/// </summary>
	public void updateBehavior()
	{
		if (actualGame.gameMode == ActualGame.GameMode.Survival)
		{
			if (Time.time >= behaviorEndTime)
			{
				// Survival level 1 shares: Jumper 5%, Offensive 15%, Explorer 40%, Wanderer 36%,
				// Flee 4%.
				if (aiLevel == 1)
				{
					float rand = (float)world.rng.NextDouble();
					if (rand < 0.05f)
					{
						behavior = Behavior.Jumper;
						targetPolicy = TargetPolicy.NearestTarget;
					}
					else if (rand < 0.2f)
					{
						behavior = Behavior.Offensive;
						targetPolicy = TargetPolicy.NearestTarget;
					}

					else if (rand < 0.6f)
					{
						behavior = Behavior.Explorer;
						targetPolicy = TargetPolicy.NearestTarget;
					}
					else if (rand < 0.96f)
					{
						behavior = Behavior.Wanderer;
						targetPolicy = TargetPolicy.NearestTarget;
					}
					else if (rand < 1f)
					{
						behavior = Behavior.Flee;
						targetPolicy = TargetPolicy.NearestTarget;
					}

					behaviorEndTime = Time.time + (float)world.rng.NextDouble() * 15;
					if (behavior == Behavior.Flee) behaviorEndTime = Time.time + (float)world.rng.NextDouble() * 3;
				}
				else if (aiLevel == 2)
				{
					// Survival level 2 shares: Jumper 20%, Offensive 40%, Wanderer 20%, Explorer
					// 18%, Flee 2%.
					float rand = (float)world.rng.NextDouble();
					if (rand < 0.2f)
					{
						behavior = Behavior.Jumper;
						targetPolicy = TargetPolicy.NearestTarget;
					}
					else if (rand < 0.6f)
					{
						behavior = Behavior.Offensive;
						targetPolicy = TargetPolicy.NearestTarget;
					}

					else if (rand < 0.8f)
					{
						behavior = Behavior.Wanderer;
						targetPolicy = TargetPolicy.NearestTarget;
					}
					else if (rand < 0.98f)
					{
						behavior = Behavior.Explorer;
						targetPolicy = TargetPolicy.NearestTarget;
					}
					else if (rand < 1f)
					{
						behavior = Behavior.Flee;
						targetPolicy = TargetPolicy.NearestTarget;
					}

					behaviorEndTime = Time.time + (float)world.rng.NextDouble() * 15;
					if (behavior == Behavior.Flee) behaviorEndTime = Time.time + (float)world.rng.NextDouble() * 3;
				}
				else
				{
					// Survival level 3 and above: Jumper 70%, Offensive 20%, Wanderer 5%, Explorer
					// 5%. There is no Flee, so the duration is always up to 15 s.
					float rand = (float)world.rng.NextDouble();
					if (rand < 0.7f)
					{
						behavior = Behavior.Jumper;
						targetPolicy = TargetPolicy.NearestTarget;
					}
					else if (rand < 0.9f)
					{
						behavior = Behavior.Offensive;
						targetPolicy = TargetPolicy.NearestTarget;
					}

					else if (rand < 0.95f)
					{
						behavior = Behavior.Wanderer;
						targetPolicy = TargetPolicy.NearestTarget;
					}
					else if (rand < 1f)
					{
						behavior = Behavior.Explorer;
						targetPolicy = TargetPolicy.NearestTarget;
					}


					behaviorEndTime = Time.time + (float)world.rng.NextDouble() * 15;
				}
			}

		}
		else if (actualGame.gameMode == ActualGame.GameMode.CarrotHunt)
		{
			if (Time.time >= behaviorEndTime)
			{
				if (aiLevel == 1)
				{
					// CarrotHunt level 1 shares: Gatherer 30%, Jumper 5%, Offensive 15%, Explorer
					// 20%, Wanderer 26%, Flee 4%.
					float rand = (float)world.rng.NextDouble();
					if (rand < 0.3f)
					{
						behavior = Behavior.Gatherer;
						targetPolicy = TargetPolicy.NearestTarget;
					}
					else if (rand < 0.35f)
					{
						behavior = Behavior.Jumper;
						targetPolicy = TargetPolicy.NearestTarget;
					}
					else if (rand < 0.5f)
					{
						behavior = Behavior.Offensive;
						targetPolicy = TargetPolicy.NearestTarget;
					}

					else if (rand < 0.7f)
					{
						behavior = Behavior.Explorer;
						targetPolicy = TargetPolicy.NearestTarget;
					}

					else if (rand < 0.96f)
					{
						behavior = Behavior.Wanderer;
						targetPolicy = TargetPolicy.NearestTarget;
					}
					else if (rand < 1f)
					{
						behavior = Behavior.Flee;
						targetPolicy = TargetPolicy.NearestTarget;
					}
					behaviorEndTime = Time.time + (float)world.rng.NextDouble() * 15;
					if (behavior == Behavior.Flee) behaviorEndTime = Time.time + (float)world.rng.NextDouble() * 3;
				}
				else if (aiLevel == 2)
				{
					// CarrotHunt level 2 shares: Gatherer 60%, Jumper 5%, Offensive 15%, Wanderer
					// 18%, Flee 2%.
					float rand = (float)world.rng.NextDouble();
					if (rand < 0.6f)
					{
						behavior = Behavior.Gatherer;
						targetPolicy = TargetPolicy.NearestTarget;
					}
					else if (rand < 0.65f)
					{
						behavior = Behavior.Jumper;
						targetPolicy = TargetPolicy.NearestTarget;
					}
					else if (rand < 0.8f)
					{
						behavior = Behavior.Offensive;
						targetPolicy = TargetPolicy.NearestTarget;
					}

					else if (rand < 0.98f)
					{
						behavior = Behavior.Wanderer;
						targetPolicy = TargetPolicy.NearestTarget;
					}
					else if (rand < 1f)
					{
						behavior = Behavior.Flee;
						targetPolicy = TargetPolicy.NearestTarget;
					}
					behaviorEndTime = Time.time + (float)world.rng.NextDouble() * 15;
					if (behavior == Behavior.Flee) behaviorEndTime = Time.time + (float)world.rng.NextDouble() * 3;
				}
				else
				{
					// CarrotHunt level 3 and above: 70% gathering, 20% Jumper, 5% Offensive, 5%
					// Wanderer.
					float rand = (float)world.rng.NextDouble();
					if (rand < 0.7f)
					{
						// The gathering slot becomes Jumper when this player holds no carrots but
						// some other AI player, of any team, does.
						alliesWithCarrots = false;
						if (carrotIdList.Count == 0)
						{
							foreach (Player ally in actualGame.playerList)
							{
								if (ally != this && ally.isAI && ally.carrotIdList.Count > 0) alliesWithCarrots = true;
							}
						}
						if (carrotIdList.Count > 0 || !alliesWithCarrots)
						{
							behavior = Behavior.Gatherer;
							targetPolicy = TargetPolicy.NearestTarget;
						}
						else
						{
							behavior = Behavior.Jumper;
							targetPolicy = TargetPolicy.NearestTarget;
						}
					}
					else if (rand < 0.9f)
					{
						behavior = Behavior.Jumper;
						targetPolicy = TargetPolicy.NearestTarget;
					}

					else if (rand < 0.95f)
					{
						behavior = Behavior.Offensive;
						targetPolicy = TargetPolicy.NearestTarget;
					}
					else if (rand < 1f)
					{
						behavior = Behavior.Wanderer;
						targetPolicy = TargetPolicy.NearestTarget;
					}

					behaviorEndTime = Time.time + (float)world.rng.NextDouble() * 15;
				}
			}

		}
		else
		{
			// Other game modes take behavior and policy from the Personality generator, with
			// durations up to 10 s.
			if (Time.time >= behaviorEndTime)
			{
				behavior = personality.GetBehavior();
				targetPolicy = personality.GetTargetPolicy();
				behaviorEndTime = Time.time + (float)world.rng.NextDouble() * 10;
				if (behavior == Behavior.Sleeping || behavior == Behavior.Flee) behaviorEndTime = Time.time + (float)world.rng.NextDouble() * 3;
			}

		}
	}

	/// <summary>
	/// Hold times: Weak 0.02 to 0.03 s, Middle 0.2 to 0.3 s, Strong 0.25 to 0.375 s, each base
	/// scaled by 1 to 1.5 with world.rng.
	/// </summary>
	public void startJump()
	{
		jumping = true;
		if (jumpType == JumpType.Weak)
			jumpTime = 0.02f * (1 + (float)world.rng.NextDouble() / 2);
		else if (jumpType == JumpType.Middle)
			jumpTime = 0.2f * (1 + (float)world.rng.NextDouble() / 2);
		else
			jumpTime = 0.25f * (1 + (float)world.rng.NextDouble() / 2);
		jumpStartTime = Time.time;
		hasBeenOffGround = true;
	}

	/// <summary>
	/// Skips teammates. With mustCarryCarrots it keeps only carriers; at level 3 it skips AI
	/// carriers while this player holds nothing. The initial bound of cellX + cellY excludes
	/// anything farther, and null means no candidate.
	/// </summary>
	Rabbit findClosestEnemy(bool mustCarryCarrots)
	{
		float minDist = world.cellX + world.cellY;
		Rabbit ret = null;
		foreach (Rabbit map_rabbit in world.rabbitList)
		{
			if (map_rabbit.player.team == team)
				continue;
			if (mustCarryCarrots && map_rabbit.player.carrotIdList.Count == 0)
				continue;
			if (map_rabbit.player.isAI && aiLevel >= 3 && map_rabbit.player.carrotIdList.Count > 0 && carrotIdList.Count == 0)
				continue;

			float dist = Mathf.Sqrt((map_rabbit.posx - rabbit.posx + 0.5f) * (map_rabbit.posx - rabbit.posx + 0.5f)
					+ (map_rabbit.posy - rabbit.posy + 0.3f) * (map_rabbit.posy - rabbit.posy + 0.5f));

			if (dist < minDist)
			{
				minDist = dist;
				ret = map_rabbit;
			}
		}
		return ret;
	}

	/// <summary>
	/// Returns null outside CarrotHunt or when no carrot lies within the cellX + cellY starting
	/// bound.
	/// </summary>
	Carrot findClosestCarrot()
	{
		if (actualGame.gameMode != ActualGame.GameMode.CarrotHunt) return null;

		float minDist = world.cellX + world.cellY;
		Carrot ret = null;
		foreach (Carrot carrot in ((CarrotHunt)actualGame.rules).carrotList)
		{
			float dist = Mathf.Sqrt((carrot.posx - rabbit.posx + 0.5f) * (carrot.posx - rabbit.posx + 0.5f)
					+ (carrot.posy - rabbit.posy + 0.3f) * (carrot.posy - rabbit.posy + 0.5f));

			if (dist < minDist)
			{
				minDist = dist;
				ret = carrot;
			}
		}
		return ret;
	}

	/// <summary>
	/// Sets rabbitTarget and/or positionTarget for the current behavior. In CarrotHunt, a carrot
	/// closer than 3 cells on both axes overrides every behavior unless alliesWithCarrots is set.
	/// </summary>
	void chooseTarget()
	{
		if (actualGame.gameMode == ActualGame.GameMode.CarrotHunt && !alliesWithCarrots)
		{
			Carrot carrot = findClosestCarrot();
			if (carrot != null)
			{
				if (Mathf.Abs(carrot.posx - rabbit.posx) < 3 && Mathf.Abs(carrot.posy - rabbit.posy) < 3)
				{
					positionTarget = new IntPair((int)carrot.posx, (int)carrot.posy);
					rabbitTarget = null;
					return;
				}
			}
		}

		if (behavior == Behavior.Flee)
		{
			Rabbit closestEnemy = findClosestEnemy(false);
			if (positionTarget == IntPair.NULL || targetPolicy == TargetPolicy.NearestTarget)
			{
				if (closestEnemy != null)
				{
					// Reflects the enemy through this rabbit: goal = 2*self - enemy. Example: self
					// at x 10 and enemy at x 7 give 12.5, truncated to 12. The result is clamped
					// into the grid, then moved to the nearest reachable cell.
					IntPair pos = new IntPair((int)(2 * rabbit.posx - closestEnemy.posx - 0.5f), (int)(2 * rabbit.posy - closestEnemy.posy - 0.3f));
					if (pos.x < 0) pos.x = 0;
					else if (pos.x >= world.cellX) pos.x = world.cellX - 1;
					if (pos.y < 0) pos.y = 0;
					else if (pos.y >= world.cellY) pos.y = world.cellY - 1;
					positionTarget = findReachableAround(pos);
				}
			}
		}
		else if (behavior == Behavior.Wanderer)
		{
			// An enemy within Manhattan distance 8 is chased; otherwise a random reachable cell is
			// kept until it is reached or cleared.
			Rabbit closestEnemy = findClosestEnemy(false);
			if (closestEnemy != null
				&& Mathf.Abs(closestEnemy.posx - rabbit.posx) + Mathf.Abs(closestEnemy.posy - rabbit.posy) < 8)
			{
				rabbitTarget = closestEnemy;
				positionTarget = IntPair.NULL;
			}
			else
			{
				rabbitTarget = null;
				if (positionTarget == IntPair.NULL)
				{
					positionTarget = findReachableAround(new IntPair(world.rng.Next() % world.cellX, world.rng.Next() % world.cellY));
				}
			}
		}
		else if (behavior == Behavior.Explorer)
		{
			// Explorer ignores enemies and keeps one random reachable goal until it is reached or
			// cleared.
			rabbitTarget = null;
			if (positionTarget == IntPair.NULL)
			{
				positionTarget = findReachableAround(new IntPair(world.rng.Next() % world.cellX, world.rng.Next() % world.cellY));
			}
		}
		else if (behavior == Behavior.Sleeping)
		{
			// Sleeping has no target. An enemy within squared distance 10, about 3.2 cells, wakes
			// the rabbit by expiring the behavior and drawing a new one at once.
			rabbitTarget = null;
			positionTarget = IntPair.NULL;
			Rabbit closestEnemy = findClosestEnemy(false);
			if (closestEnemy)
			{
				float dist2 = ((rabbit.posx - closestEnemy.posx) * (rabbit.posx - closestEnemy.posx)) + ((rabbit.posy - closestEnemy.posy) * (rabbit.posy - closestEnemy.posy));
				if (dist2 < 10)
				{
					behaviorEndTime = Time.time;
					updateBehavior();
				}
			}
		}
		else if (behavior == Behavior.Gatherer)
		{
			{
				// Priority is the nearest carrot, then the nearest enemy carrying carrots, then a
				// random reachable cell.
				Carrot carrot = findClosestCarrot();
				if (carrot != null)
				{
					positionTarget = new IntPair((int)carrot.posx, (int)carrot.posy);
					rabbitTarget = null;
					return;
				}

				Rabbit closestEnemy = findClosestEnemy(true);
				if (closestEnemy != null)
				{
					rabbitTarget = closestEnemy;
					positionTarget = IntPair.NULL;
					return;
				}

				rabbitTarget = null;
				if (positionTarget == IntPair.NULL)
				{
					positionTarget = findReachableAround(new IntPair(world.rng.Next() % world.cellX, world.rng.Next() % world.cellY));
				}

			}
		}
		else if (targetPolicy == TargetPolicy.KeepTarget)
		{
			// Offensive and Jumper fall through to here. KeepTarget picks a random enemy once and
			// keeps it until something clears it; NearestTarget re-picks the closest enemy on
			// every call.
			if (rabbitTarget == null)
			{
				System.Collections.Generic.List<Rabbit> enemies = new System.Collections.Generic.List<Rabbit>();
				foreach (Rabbit _rabbit in world.rabbitList)
				{
					if (_rabbit.player.team != team)
					{
						enemies.Add(_rabbit);
					}
				}
				if (enemies.Count > 0)
				{
					rabbitTarget = enemies[world.rng.Next() % enemies.Count];
				}
				return;
			}
		}
		else
		{
			rabbitTarget = findClosestEnemy(false);
		}
	}

	/// <summary>
	/// Out-of-range cells count as unreachable. Inside the grid, a cell needs the precomputed
	/// reachability and no blocking enemy.
	/// </summary>
	bool isReachable(int x, int y)
	{
		if (x < 0 || y < 0 ||
			x >= reachableGrid.GetLength(0) || y >= reachableGrid.GetLength(1))
		{
			return false;
		}
		return reachableGrid[x, y] && !FP_blockingEnemyGrid[x, y];
	}

	/// <summary>
	/// findPath passes pattern cells that lie inside the world, because ModelMatches only registers
	/// patterns whose whole rectangle fits.
	/// </summary>
	bool isBlocked(int x, int y)
	{
		if (reachableGrid == null) return false;
		return FP_blockingEnemyGrid[x, y];
	}

	/// <summary>
	/// Returns the position if it is reachable. Otherwise it walks a square spiral outwards: up 1,
	/// right 1, down 2, left 2, up 3, right 3, and so on. Steps outside the grid are skipped, and
	/// it gives IntPair.NULL once the leg length reaches the smaller grid dimension.
	/// </summary>
	IntPair findReachableAround(IntPair position)
	{
		if (isReachable(position.x, position.y))
		{
			return position;
		}
		int incr = 1;
		bool alongY = true;
		int max = 1;
		int itr = 1;
		// The parameter is a struct copy, so moving it here leaves the caller's value unchanged.
		while (max < world.cellX && max < world.cellY)
		{
			if (alongY) position.y += incr;
			else position.x += incr;
			if (0 <= position.x && position.x < world.cellX
			 && 0 <= position.y && position.y < world.cellY
			 && isReachable(position.x, position.y)) return position;
			itr--;
			if (itr == 0)
			{
				if (alongY)
				{
					itr = max;
					alongY = false;
				}
				else
				{
					max++;
					incr = -incr;
					itr = max;
					alongY = true;
				}
			}
		}
		return IntPair.NULL;
	}

	/// <summary>
	/// Per-cell search state. A cost of -1 means not reached yet; heuristic is the cost plus the
	/// estimate to the goal; firstMove is the first cell after the start on the best route so far;
	/// previousX/Y point to the parent cell.
	/// </summary>
	private class Node
	{
		public int x;
		public int y;
		public float heuristic;
		public float cost = -1;
		public bool closed;
		public bool open;
		public bool solid;
		public bool aboveSolid;
		public bool isWater;
		public IntPair firstMove = new IntPair(-1, -1);
		public int previousX;
		public int previousY;
		public Node(int x, int y)
		{
			this.x = x;
			this.y = y;
		}
	}

	/// <summary>
	/// Cell coordinates compared by value through == and !=. NULL, which is (-1, -1), is the "no
	/// cell" sentinel throughout this class.
	/// </summary>
	public struct IntPair
	{
		public int x;
		public int y;
		public IntPair(int x, int y)
		{
			this.x = x;
			this.y = y;
		}
		public static IntPair NULL = new IntPair(-1, -1);

		public override string ToString()
		{
			return "(" + x + "," + y + ")";
		}

		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public static bool operator ==(IntPair a, IntPair b)
		{
			return (a.x == b.x && a.y == b.y);
		}

		public static bool operator !=(IntPair a, IntPair b)
		{
			return (a.x != b.x || a.y != b.y);
		}
	}

	/// <summary>
	/// Relaxes the edge prevNode to node. The cost adds the Manhattan length of the move, minus a
	/// bonus of rise + 1 for a Jumper's upward diagonal, plus 2.5 in water and the recent-visit
	/// penalty. Teleport edges cost exactly 1. Example: cost 4 and a move from (3,2) to (5,3) give
	/// 7, or 5 for a Jumper.
	/// </summary>
	void addNode(Node node, Node prevNode, int targetX, int targetY, bool teleportNode)
	{
		callsToAddNode++;
		float prevCost = node.cost;
		float prevHeuristic = node.heuristic;
		float cost = prevNode.cost + Mathf.Abs(prevNode.x - node.x) + Mathf.Abs(prevNode.y - node.y);
		if (behavior == Behavior.Jumper && node.y > prevNode.y && node.x != prevNode.x)
			cost -= (float)(node.y - prevNode.y + 1);
		if (world.GetEnv(node.x, node.y) == CellWorld.Env.Water) cost += 2.5f;
		cost += visitedRecentlyGrid[node.x, node.y];
		if (teleportNode) cost = prevNode.cost + 1;
		// The estimate is the Manhattan distance to the goal, or the distance through either end
		// of any teleport when that is shorter.
		float heuristic = cost + (Mathf.Abs(targetX - node.x) + Mathf.Abs(targetY - node.y));
		foreach (CellWorld.Teleport t in world.teleportList)
		{
			heuristic = Mathf.Min(heuristic, cost + (Mathf.Abs(t.x - node.x) + Mathf.Abs(t.y - node.y)) + (Mathf.Abs(targetX - t.u) + Mathf.Abs(targetY - t.v)));
			heuristic = Mathf.Min(heuristic, cost + (Mathf.Abs(t.u - node.x) + Mathf.Abs(t.v - node.y)) + (Mathf.Abs(targetX - t.x) + Mathf.Abs(targetY - t.y)));
		}
		// Only the first or a cheaper arrival rewrites the cost, the parent and firstMove.
		// firstMove starts at the node reached directly from the start and is then inherited along
		// the path.
		if (prevCost == -1 || cost < prevCost)
		{
			node.cost = cost;
			node.heuristic = heuristic;
			if (prevNode == FP_initNode)
			{
				node.firstMove = new IntPair(node.x, node.y);
			}
			else
			{
				node.firstMove = prevNode.firstMove;
			}
			node.previousX = prevNode.x;
			node.previousY = prevNode.y;
		}
		// The open list is a bucket array indexed by the integer heuristic, clamped into the last
		// bucket. Lowering FP_currentIndex makes a better node the next one popped; a node already
		// open just moves between buckets when its value changes.
		if (!node.open)
		{
			int heuristicIndex = Mathf.Min((int)node.heuristic, FP_openList.Length - 1);
			if (FP_openList[heuristicIndex] == null)
			{
				FP_openList[heuristicIndex] = new System.Collections.ArrayList();
			}
			FP_openList[heuristicIndex].Add(node);
			if (heuristicIndex < FP_currentIndex) FP_currentIndex = heuristicIndex;
			node.open = true;
		}
		else
		{
			int newIndex = Mathf.Min((int)node.heuristic, FP_openList.Length - 1);
			int oldIndex = Mathf.Min((int)prevHeuristic, FP_openList.Length - 1);
			if (newIndex != oldIndex)
			{
				if (FP_openList[newIndex] == null)
				{
					FP_openList[newIndex] = new System.Collections.ArrayList();
				}
				FP_openList[oldIndex].Remove(node);
				FP_openList[newIndex].Add(node);
				if (newIndex < FP_currentIndex) FP_currentIndex = newIndex;
			}
		}
		draw(prevNode.x, prevNode.y, node.x - prevNode.x, node.y - prevNode.y);
	}

	/// <summary>
	/// Search scratch state, rebuilt on every call of the five-argument findPath. Initialize reads
	/// FP_nodes after it returns.
	/// </summary>
	private Node[,] FP_nodes;
	private System.Collections.ArrayList FP_blockingEnemies;
	private bool[,] FP_blockingEnemyGrid;
	private System.Collections.ArrayList[] FP_openList;
	private int FP_currentIndex;
	private Node FP_initNode;

	/// <summary>
	/// Works out the rabbit's cell and the goal cell, adds aim error and goal adjustments, then
	/// runs the search. It returns the first cell to move to, or IntPair.NULL.
	/// </summary>
	IntPair findPath()
	{
		if (rabbitTarget == null && positionTarget == IntPair.NULL) return IntPair.NULL;
		if (rabbit == null) return IntPair.NULL;
		// Round(pos - 0.5) gives the containing cell; for example, pos 3.7 rounds 3.2 to cell 3.
		int curX = (int)Mathf.Round(rabbit.pos.x - 0.5f);
		int curY = (int)Mathf.Round(rabbit.pos.y - 0.5f);
		curPos = new IntPair(curX, curY);
		int targetX;
		int targetY;
		if (rabbitTarget == null)
		{
			targetX = positionTarget.x;
			targetY = positionTarget.y;
		}
		else
		{
			// The goal is the cell one row above the enemy's cell.
			targetX = (int)Mathf.Round(rabbitTarget.pos.x - 0.5f);
			targetY = (int)Mathf.Round(rabbitTarget.pos.y - 0.5f + 1);

			// When the draw exceeds accuracy, it shifts the aim by -1..1 columns and -2..0 rows,
			// because Next excludes its upper bound. A shift that leaves the grid is zeroed on
			// that axis, and the shift is applied only when the shifted cell is reachable.
			float rand = (float)world.rng.NextDouble();
			if (rand > personality.accuracy)
			{
				int tx = world.rng.Next(-1, 2);
				int ty = world.rng.Next(-2, 1);
				if (targetX + tx < 0 || targetX + tx >= world.cellX) tx = 0;
				if (targetY + ty < 0 || targetY + ty >= world.cellY) ty = 0;
				if (isReachable(targetX + tx, targetY + ty))
				{
					targetX += tx;
					targetY += ty;
				}
			}
		}
		// Three goal adjustments. With the goal directly below and every cell down to it
		// reachable, the goal moves one more row down. An unreachable goal also moves one row
		// down. A Jumper more than 3 cells away raises the goal to the top of the reachable column
		// above it.
		if (curX == targetX && curY > targetY)
		{
			bool verticalLine = true;
			for (int i = targetY; i < curY && verticalLine; i++)
			{
				if (!isReachable(curX, i))
				{
					verticalLine = false;
				}
			}
			if (verticalLine)
			{
				targetY--;
			}
		}
		else if (!isReachable(targetX, targetY))
		{
			targetY--;
		}
		else if (behavior == Behavior.Jumper &&
				(Mathf.Abs(curX - targetX) > 3
				 || Mathf.Abs(curY - targetY) > 3))
		{
			while (isReachable(targetX, targetY + 1)) targetY++;
		}

		return findPath(curX, curY, targetX, targetY, false);
	}

	int callsToAddNode;

	/// <summary>
	/// Best-first search over the pattern graph. It stops at the goal or, unless building the
	/// reachability list, after itrLimit pops or more than 350 addNode calls. It then records path
	/// (goal first) and afterJumpPad and returns the popped node's firstMove. It returns
	/// IntPair.NULL for a start outside the grid or when the open list empties.
	/// </summary>
	IntPair findPath(int posX, int posY, int targetX, int targetY, bool creatingReachableList)
	{
		callsToAddNode = 0;
		// One bucket per integer heuristic up to 2*(cellX + cellY). Larger estimates share the
		// last bucket.
		FP_openList = new System.Collections.ArrayList[(world.cellX + world.cellY) * 2];
		FP_openList[0] = new System.Collections.ArrayList();
		FP_currentIndex = 0;
		// aboveSolid marks standing cells: ground directly below, or row 0.
		FP_nodes = new Node[world.cellX, world.cellY];

		for (int i = 0; i < world.cellX; ++i)
		{
			for (int j = 0; j < world.cellY; ++j)
			{
				FP_nodes[i, j] = new Node(i, j);
				if (world.IsSolid(world.GetEnv(i, j)))
				{
					FP_nodes[i, j].solid = true;
				}
				if (world.GetEnv(i, j) == CellWorld.Env.Water)
				{
					FP_nodes[i, j].isWater = true;
				}
				if (j == 0 || world.IsSolid(world.GetEnv(i, j - 1)))
				{
					FP_nodes[i, j].aboveSolid = true;
				}
			}
		}
		if (posX < 0 || posY < 0 || posX >= world.cellX || posY >= world.cellY)
		{
			return IntPair.NULL;
		}
		else
		{
			// The start is closed immediately so that no pattern can lead back to it.
			FP_initNode = FP_nodes[posX, posY];
			FP_initNode.open = true;
			FP_initNode.closed = true;
			FP_initNode.cost = 0;
			FP_openList[0].Add(FP_initNode);
		}

		// A 3 by 3 zone covering columns posX-1..posX+1 and the three rows above the rabbit,
		// matching the rectangle drawn below. Enemies overlapping it are marked here and recorded
		// as blocking.
		bool[,] enemyGrid = new bool[3, 3];

		drawLine(posX - 1, posY + 1, posX + 1, posY + 1);
		drawLine(posX + 1, posY + 1, posX + 1, posY + 3);
		drawLine(posX + 1, posY + 3, posX - 1, posY + 3);
		drawLine(posX - 1, posY + 3, posX - 1, posY + 1);

		for (int i = 0; i < 3; ++i)
		{
			for (int j = 0; j < 3; ++j)
			{
				enemyGrid[i, j] = false;
			}
		}
		// An enemy is added to FP_blockingEnemies only once; its constructor marks cells in
		// FP_blockingEnemyGrid at once, and updateBlockingEnemies removes it after it moves.
		foreach (Rabbit enemy in world.rabbitList)
		{
			if (enemy.player.team != team)
			{
				for (int i = 0; i < 3; ++i)
				{
					for (int j = 0; j < 3; ++j)
					{
						if (enemy.WorldCollides(posX + i - 1, posY + j + 1) &&
						    posX + i - 1 >= 0 && posX + i - 1 < world.cellX &&
						    posY + j >= 0 && posY + j < world.cellY &&
						    isReachable(posX + i - 1, posY + j))
						{
							enemyGrid[i, j] = true;
							bool found = false;
							foreach (BlockingEnemy blockingEnemy in FP_blockingEnemies)
							{
								if (blockingEnemy.rabbit == enemy)
								{
									found = true;
								}
							}
							if (!found)
							{
								FP_blockingEnemies.Add(new BlockingEnemy(enemy, FP_blockingEnemyGrid));
							}
						}
					}
				}
			}
		}


		// The loop ends when FP_currentIndex runs past the last bucket, which means every bucket
		// is empty.
		int itr = 0;
		while (FP_currentIndex < FP_openList.Length)
		{
			itr++;

			// Pops the oldest node in the lowest non-empty bucket, then advances the index past
			// empty buckets so the next pop finds a node.
			Node current = (Node)FP_openList[FP_currentIndex][0];
			FP_openList[FP_currentIndex].RemoveAt(0);
			while (FP_currentIndex < FP_openList.Length
			&& (FP_openList[FP_currentIndex] == null
				|| FP_openList[FP_currentIndex].Count == 0))
			{
				FP_currentIndex++;
			}

			current.closed = true;
			int curX = current.x;
			int curY = current.y;
			// The budget stop returns the best-ranked node so far. This lets a partial path still
			// give a first step toward a distant goal.
			if (((curX == targetX && curY == targetY)) || (!creatingReachableList && (itr >= itrLimit || callsToAddNode > 350)))
			{
				afterJumpPad = IntPair.NULL;
				path = new System.Collections.ArrayList();
				path.Add(new IntPair(curX, curY));
				Node nodeAux = current;
				// Walks parent links back to the start. Walking backwards, the last assignment to
				// afterJumpPad is the jump-pad exit nearest the start.
				while (nodeAux != FP_initNode)
				{
					if (world.GetJumpPad(nodeAux.previousX, nodeAux.previousY) != null)
					{
						afterJumpPad = new IntPair(nodeAux.x, nodeAux.y);
					}
					nodeAux = FP_nodes[nodeAux.previousX, nodeAux.previousY];
					path.Add(new IntPair(nodeAux.x, nodeAux.y));
				}
				path.Add(new IntPair(posX, posY));
				return new IntPair(current.firstMove.x, current.firstMove.y);
			}
			// Cells the rabbit can stand or swim in expand through teleports and patterns. The
			// start also counts when the rabbit is on solid ground. Mid-air cells can only fall
			// one row.
			if (current.aboveSolid || ((current == FP_initNode) && (rabbit == null || world.IsSolid(rabbit.env))) || current.isWater)
			{
				CellWorld.Teleport t = world.GetTeleport(curX, curY);
				if (t != null)
				{
					if (curX == t.x && curY == t.y)
					{
						addNode(FP_nodes[t.u, t.v], current, targetX, targetY, true);
					}
					else
					{
						addNode(FP_nodes[t.x, t.y], current, targetX, targetY, true);
					}
				}
				// Patterns whose landing cell is already closed are skipped, because a closed node
				// cannot improve.
				foreach (Model model in modelGrid[curX, curY])
				{
					if (FP_nodes[curX - model.startX + model.endX, curY - model.startY + model.endY].closed)
					{
						continue;
					}
					// usable turns false when a pattern cell is occupied by a blocking enemy or
					// crosses the enemy zone above the start.
					bool usable = true;
					for (int i = 0; i < model.width && usable; ++i)
					{
						for (int j = 0; j < model.height && usable; ++j)
						{
							switch (model.grid[i, j])
							{
								case PlayerAI.Element.Air:
									if (isBlocked(curX + i - model.startX, curY + j - model.startY))
									{
										usable = false;
									}
									break;
								case PlayerAI.Element.Water:
									if (isBlocked(curX + i - model.startX, curY + j - model.startY))
									{
										usable = false;
									}
									break;
								default:
									break;
							}
							// For upward patterns, a pattern cell inside the enemy zone, between
							// the start and end rows and between the start and end columns,
							// disables the pattern, so the climb does not pass through an enemy
							// above.
							if (model.startY < model.endY &&
							    curY < curY + j - model.startY - 1 &&
							    curX + i - model.startX - posX + 1 >= 0 &&
							    curX + i - model.startX - posX + 1 < 3 &&
							    curY + j - model.startY - posY - 1 >= 0 &&
							    curY + j - model.startY - posY - 1 < 3 &&
							    enemyGrid[curX + i - model.startX - posX + 1, curY + j - model.startY - posY - 1] &&
							    model.startY <= j && j <= model.endY)
							{
								if ((model.startX <= i && i <= model.endX)
									|| (model.startX >= i && i >= model.endX))
								{
									usable = false;
								}
							}
						}
					}
					// The landing cell is the start cell offset by end minus start of the pattern.
					if (usable)
						addNode(FP_nodes[curX + model.endX - model.startX, curY - model.startY + model.endY], current, targetX, targetY, false);
				}

			}
			else
			{
				// Falling: only the cell directly below, if it exists, is open and not solid.
				if (curY != 0 && !FP_nodes[curX, curY - 1].closed && !FP_nodes[curX, curY - 1].solid)
					addNode(FP_nodes[curX, curY - 1], current, targetX, targetY, false);
			}

		}
		return IntPair.NULL;
	}

	/// <summary>
	/// Returns the horizontal input in -1..1, scaled by speed outside CarrotHunt. A sign reversal
	/// within 0.1 s of the last accepted reversal returns 0 instead, which damps jitter. The
	/// remembered direction changes only when a reversal is accepted.
	/// </summary>
	public override float GetLateralControl()
	{
		if (rabbit == null)
			return 0f;

		float c;

		if (actualGame.gameMode == ActualGame.GameMode.CarrotHunt)
			c = _GetLateralControl();
		else
			c = personality.speed * _GetLateralControl();

		if (c * previousDirection < 0)
		{
			if (lastDirectionChangeTime > Time.time - maxDirectionChangeTime)
			{
				return 0f;
			}
			else
			{
				lastDirectionChangeTime = Time.time;
				previousDirection = c;
				return c;
			}
		}
		else
		{
			return c;
		}
	}

	float previousDirection = 1f;
	float lastDirectionChangeTime = 0f;
	float maxDirectionChangeTime = 0.1f;
	/// <summary>
	/// Raw steering, chosen by moveType. Sideways jump pads return 0 so the pad's push is not
	/// fought.
	/// </summary>
	float _GetLateralControl()
	{
		if (moveType == MoveType.ObliqueJumpPad)
		{
			return 0;
		}

		// When idle, it moves away horizontally from the nearest rabbit above it: right if that
		// rabbit is to its left, otherwise left, at personality speed. With no rabbit above it
		// stops.
		if (!inMove)
		{
			if (rabbit != null)
			{
				Rabbit target = null;
				float dist = 10000;
				foreach (Rabbit _rabbit in world.rabbitList)
				{
					if (_rabbit != rabbit && _rabbit.posy > rabbit.posy)
					{
						float d = (_rabbit.pos - rabbit.pos).magnitude;
						if (d < dist)
						{
							dist = d;
							target = _rabbit;
						}
					}
				}
				if (target)
				{
					if (target.posx < rabbit.posx)
					{
						return personality.speed;
					}
					else
					{
						return -personality.speed;
					}
				}
			}
			return 0;
		}
		// y is lowered by 0.3 for the height comparisons below.
		float x = rabbit.pos.x;
		float y = rabbit.pos.y - 0.3f;
		// Head for the checkpoint column's centre; at exactly the centre, fall through to 0.
		if (moveType == MoveType.Horizontal)
		{
			if (x < checkpoint.x + 0.5f)
			{
				return 1f;
			}
			else if (x > checkpoint.x + 0.5f)
			{
				return -1f;
			}
		}
		else if (moveType == MoveType.FloatingObstacle)
		{
			// Before the jump, it centres the rabbit inside the start cell. Past 0.2 or 0.8 it
			// pushes back fully. Nearer the centre it pushes at half strength while the speed is
			// small against the remaining distance, and brakes in proportion when moving faster
			// than 1, with full reverse above 2.
			if (!hasBeenOffGround)
			{
				if (x < curPos.x + 0.5f)
				{
					if (x < curPos.x + 0.2f)
					{
						return 1f;
					}
					else
					{
						if (rabbit.speed.x < curPos.x + 0.5f - x)
						{
							return 0.5f;
						}
						else if (x > curPos.x + 0.2f && rabbit.speed.x > 1f)
						{
							return rabbit.speed.x > 2f ? -1f : -rabbit.speed.x * 0.5f;
						}
						else
						{
							return 0f;
						}
					}
				}
				else if (x > curPos.x + 0.8f)
				{
					return -1f;
				}
				else
				{
					if (rabbit.speed.x > curPos.x + 0.5f - x)
					{
						return -0.5f;
					}
					else if (x < curPos.x + 0.8f && rabbit.speed.x < -1f)
					{
						return rabbit.speed.x < -2f ? 1f : -rabbit.speed.x * 0.5f;
					}
					else
					{
						return 0f;
					}
				}
			}
			else if (y >= checkpoint.y)
			{
				float xpos = rabbit.pos.x;
				float ypos = rabbit.pos.y;
				float xspeed = rabbit.speed.x;
				float yspeed = rabbit.speed.y;
				float g = rabbit.airGravity;
				float yobj = checkpoint.y + 0.3f;
				// Predicts when the trajectory y = ypos + vy*t + g*t*t reaches the checkpoint row
				// plus 0.3. This solves g*t*t + vy*t + (ypos - yobj) = 0, and the landing x is
				// xpos + t*vx. A negative discriminant means that height is not reached, so it
				// steers straight to the checkpoint centre.
				float delta = yspeed * yspeed - 4 * g * (ypos - yobj);
				if (delta < 0)
				{
					if (x < checkpoint.x + 0.5f)
					{
						return 1f;
					}
					else if (x > checkpoint.x + 0.5f)
					{
						return -1f;
					}
					else
					{
						return 0f;
					}
				}
				float xtarget = xpos + (-rabbit.speed.y - Mathf.Sqrt(delta)) / (2 * g) * xspeed;
				if (xtarget < checkpoint.x + 0.5f)
				{
					return 1f;
				}
				else if (xtarget > checkpoint.x + 0.5f)
				{
					return -1f;
				}
			}
			else
			{
				// Still below the checkpoint row. While the horizontal gap is smaller than the
				// height still to climb, it stays over the start cell; otherwise it heads for the
				// checkpoint.
				if (Mathf.Abs(x - checkpoint.x) < checkpoint.y - y)
				{
					if (x < curPos.x + 0.5f)
					{
						return 1f;
					}
					else if (x > curPos.x + 0.5f)
					{
						return -1f;
					}
					else
					{
						return 0f;
					}
				}
				else
				{
					if (x < checkpoint.x + 0.5f)
					{
						return 1f;
					}
					else if (x > checkpoint.x + 0.5f)
					{
						return -1f;
					}
					else
					{
						return 0f;
					}
				}
			}
		}
		else if (moveType == MoveType.LateralJump || moveType == MoveType.ObliqueJump || moveType == MoveType.Obstacle)
		{
			// Jumping moves steer by the predicted landing x against the checkpoint centre, using
			// the same quadratic as above.
			float xpos = rabbit.pos.x;
			float ypos = rabbit.pos.y;
			float xspeed = rabbit.speed.x;
			float yspeed = rabbit.speed.y;
			float g = rabbit.airGravity;
			float yobj = checkpoint.y + 0.3f;
			float delta = yspeed * yspeed - 4 * g * (ypos - yobj);
			if (delta < 0)
			{
				if (x < checkpoint.x + 0.5f)
				{
					return 1f;
				}
				else if (x > checkpoint.x + 0.5f)
				{
					return -1f;
				}
			}
			else
			{
				float xtarget = xpos + (-rabbit.speed.y - Mathf.Sqrt(delta)) / (2 * g) * xspeed;
				if (xtarget < checkpoint.x + 0.5f)
				{
					return 1f;
				}
				else if (xtarget > checkpoint.x + 0.5f)
				{
					return -1f;
				}
			}
		}
		else
		{
			// Vertical, Fall and Teleport moves keep the rabbit centred over the start cell.
			if (x < curPos.x + 0.5f)
			{
				return 1f;
			}
			else if (x > curPos.x + 0.5f)
			{
				return -1f;
			}
		}
		return 0f;
	}

	/// <summary>
	/// Holds the jump input while jumping is set and its time has not run out. The countdown
	/// restarts every frame the rabbit is still rising, so the input lasts the whole ascent plus
	/// jumpTime. After that, jumping is cleared.
	/// </summary>
	public override bool GetJump()
	{
		if (rabbit == null)
			return false;

		// In Survival at difficulty 0, it does not jump while an enemy is within 4 cells on both
		// axes.
		if (actualGame.gameMode == ActualGame.GameMode.Survival && personality.difficulty == 0f)
		{
			Rabbit closestEnemy = findClosestEnemy(false);
			if (closestEnemy != null)
			{
				float dist = Mathf.Max(Mathf.Abs(closestEnemy.posx - rabbit.posx), Mathf.Abs(closestEnemy.posy - rabbit.posy));
				if (dist < 4)
				{
					return false;
				}
			}
		}
		if (jumping && rabbit.speed.y > 0f)
		{
			jumpStartTime = Time.time;
		}
		if (jumping && jumpStartTime + jumpTime > Time.time)
		{
			return true;
		}
		jumping = false;
		return false;
	}

	/// <summary>
	/// Teleports whenever the current move was classified as a teleport step.
	/// </summary>
	public override bool GetTeleport()
	{
		if (moveType == MoveType.Teleport)
			return true;
		else
			return false;
	}

	/// <summary>
	/// Ends any move in progress so the next Update replans from the respawn point.
	/// </summary>
	public override void Die()
	{
		base.Die();
		inMove = false;
		jumping = false;
		hasBeenOffGround = false;
	}

	/// <summary>
	/// The rabbit is now at the other teleport end, so the move is ended and the next Update
	/// replans from there.
	/// </summary>
	public override void OnTeleport()
	{
		inMove = false;
	}

	/// <summary>
	/// Sideways pads (type not 0) switch to ObliqueJumpPad, whose steering returns 0. An upward pad
	/// with a known exit cell continues to that cell: as an oblique jump if it is 3 or more columns
	/// away, otherwise as a floating obstacle.
	/// </summary>
	public override void OnJumpPad()
	{
		if (rabbit == null)
		{
			return;
		}
		hasBeenOffGround = true;
		jumping = true;
		CellWorld.JumpPad jp = world.GetClosestJumpPad(rabbit.posx, rabbit.posy);
		if (jp == null)
		{
			UnityEngine.Debug.LogError("No jumppad in the map");
			return;
		}
		if (jp.type != 0)
		{
			moveType = MoveType.ObliqueJumpPad;
		}
		else if (afterJumpPad != IntPair.NULL)
		{
			curPos = checkpoint;
			checkpoint = afterJumpPad;
			if (Mathf.Abs(curPos.x - checkpoint.x) >= 3)
			{
				moveType = MoveType.ObliqueJump;
			}
			else
			{
				moveType = MoveType.FloatingObstacle;
			}
		}
	}

	/*********
	  * GRIDS
	  *********/


	public enum Element
	{
		/// <summary>
		/// Cell kinds in a pattern. Wildcard cells are not checked against the world; the jump pad
		/// kinds require a pad of type 0, 1 or -1 respectively.
		/// </summary>
		Air,
		Water,
		Wildcard,
		JumpUp,
		JumpRight,
		JumpLeft
	}

	/// <summary>
	/// A rectangular movement pattern. grid[x, y] has y growing upwards, with row 0 the bottom line
	/// of its text block. start is the cell the rabbit moves from and end is the cell it reaches.
	/// </summary>
	private class Model
	{
		public int width;
		public int height;
		public Element[,] grid;
		public int startX;
		public int startY;
		public int endX;
		public int endY;
		public Model(int width, int height)
		{
			this.width = width;
			this.height = height;
			grid = new Element[width, height];
		}

		/// <summary>
		/// Mirrors the pattern left to right, swapping JumpRight and JumpLeft. Example: width 3
		/// with startX 0 gives startX 2 in the copy.
		/// </summary>
		public Model generateSymmetricCopy()
		{
			Model sym = new Model(this.width, this.height);
			bool isSymmetric = true;
			// Only odd widths with start and end on the central column can be self-symmetric. For
			// those, null is returned when the mirror equals the original, so the pattern is not
			// registered twice.
			if ((width % 2 == 0) || startX != width/2 || endX != width/2) isSymmetric = false;
			for (int i = 0; i < width; ++i)
			{
				for (int j = 0; j < height; ++j)
				{
					if (grid[width - 1 - i, j] == Element.JumpRight)
					{
						sym.grid[i, j] = Element.JumpLeft;
					}
					else if (grid[width - 1 - i, j] == Element.JumpLeft)
					{
						sym.grid[i, j] = Element.JumpRight;
					}
					else sym.grid[i, j] = grid[width - 1 - i, j];
					if (sym.grid[i, j] != grid[i, j]) isSymmetric = false;
				}
			}
			if (isSymmetric) return null;
			sym.startX = width - 1 - startX;
			sym.startY = startY;
			sym.endX = width - 1 - endX;
			sym.endY = endY;
			return sym;
		}

		/// <summary>
		/// Lists rows from the bottom up, separated by semicolons.
		/// </summary>
		public override string ToString()
		{
			string str = string.Empty;
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					str += grid[x, y] + " ";
				}
				str += "  ;  ";
			}
			return str;
		}
	}

	/// <summary>
	/// True when the rectangle fits inside the world at this start cell and every cell agrees with
	/// its element. Air cells need open air with no jump pad, except at the end cell. Upward
	/// patterns are refused on a teleport cell.
	/// </summary>
	private bool ModelMatches(Model model, int curX, int curY)
	{
		// Example: width 3 with startX 1 at curX 0 puts column -1 outside the world, so the
		// pattern is refused.
		if (curX + model.width - model.startX > world.cellX || curX - model.startX < 0
		 || curY + model.height - model.startY > world.cellY || curY - model.startY < 0)
		{
			return false;
		}
		for (int x = 0; x < model.width; ++x)
		{
			for (int y = 0; y < model.height; ++y)
			{
				int cellX = curX + x - model.startX;
				int cellY = curY + y - model.startY;
				CellWorld.JumpPad jp = null;
				switch (model.grid[x, y])
				{
					case PlayerAI.Element.Air:
						if (world.GetEnv(cellX, cellY) != CellWorld.Env.Air)
							return false;
						if (model.endX == x && model.endY == y)
							break;
						jp = world.GetJumpPad(cellX, cellY);
						if (jp != null)
							return false;
						break;
					case PlayerAI.Element.Water:
						if (world.GetEnv(cellX, cellY) != CellWorld.Env.Water)
							return false;
						break;
					case PlayerAI.Element.JumpUp:
						jp = world.GetJumpPad(cellX, cellY);
						if (jp == null || jp.type != 0)
							return false;
						break;
					case PlayerAI.Element.JumpRight:
						jp = world.GetJumpPad(cellX, cellY);
						if (jp == null || jp.type != 1)
							return false;
						break;
					case PlayerAI.Element.JumpLeft:
						jp = world.GetJumpPad(cellX, cellY);
						if (jp == null || jp.type != -1)
							return false;
						break;
				}
			}
		}
		// An upward pattern started from a teleport cell is rejected.
		if (model.startY < model.endY && world.GetTeleport(curX, curY) != null)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Parses blocks of text rows, each ended by a line starting with '-'; a block that begins with
	/// '-' ends parsing. The width comes from the block's first line. x/X mark the start and y/Y
	/// the end in air or water; _, \ and / are jump pad starts; space is air, W water, and anything
	/// else a wildcard.
	/// </summary>
	private void ModelsFromString(string[] strMoves)
	{
		int i = 0;
		int move = 0;
		modelList = new System.Collections.ArrayList();
		modelGrid = new System.Collections.ArrayList[world.cellX, world.cellY];
		for (int x = 0; x < world.cellX; ++x)
		{
			for (int y = 0; y < world.cellY; ++y)
				modelGrid[x, y] = new System.Collections.ArrayList();
		}
		// move counts file blocks read, so nbPossibleMoves limits patterns before mirroring.
		while (i < strMoves.Length && move < nbPossibleMoves)
		{
			move++;
			if (strMoves[i][0] == '-')
				break;
			// Every line in a block is indexed by this width, so the lines need at least the first
			// line's length.
			int width = strMoves[i].Length;
			int height = 0;
			while (strMoves[i + height][0] != '-')
				height++;
			Model current = new Model(width, height);

			modelList.Add(current);
			for (int x = 0; x < width; ++x)
			{
				for (int y = 0; y < height; ++y)
				{
					// The block's last line is row 0, so the text reads top-down while grid rows
					// count upwards.
					switch (strMoves[i + height - 1 - y][x])
					{
						case 'x':
							current.grid[x, y] = PlayerAI.Element.Air;
							current.startX = x;
							current.startY = y;
							break;
						case 'y':
							current.grid[x, y] = PlayerAI.Element.Air;
							current.endX = x;
							current.endY = y;
							break;
						case ' ':
							current.grid[x, y] = PlayerAI.Element.Air;
							break;
						case '*':
							current.grid[x, y] = PlayerAI.Element.Wildcard;
							break;
						case 'X':
							current.grid[x, y] = PlayerAI.Element.Water;
							current.startX = x;
							current.startY = y;
							break;
						case 'Y':
							current.grid[x, y] = PlayerAI.Element.Water;
							current.endX = x;
							current.endY = y;
							break;
						case 'W':
							current.grid[x, y] = PlayerAI.Element.Water;
							break;
						case '_':
							current.grid[x, y] = PlayerAI.Element.JumpUp;
							current.startX = x;
							current.startY = y;
							break;
						case '\\':
							current.grid[x, y] = PlayerAI.Element.JumpRight;
							current.startX = x;
							current.startY = y;
							break;
						case '/':
							current.grid[x, y] = PlayerAI.Element.JumpLeft;
							current.startX = x;
							current.startY = y;
							break;
						default:
							current.grid[x, y] = PlayerAI.Element.Wildcard;
							break;
					}
				}
			}

			// The mirror is added to modelList and matched against the grid just like the
			// original.
			Model mirrored = current.generateSymmetricCopy();
			if (mirrored != null)
				modelList.Add(mirrored);

			// Precomputes every match per cell: cellX*cellY checks per pattern, done once per
			// cache build.
			for (int ix = 0; ix < world.cellX; ++ix)
			{
				for (int iy = 0; iy < world.cellY; ++iy)
				{
					if (ModelMatches(current, ix, iy))
					{
						modelGrid[ix, iy].Add(current);
					}
					if (mirrored != null && ModelMatches(mirrored, ix, iy))
					{
						modelGrid[ix, iy].Add(mirrored);
					}
				}
			}

			// Skips the block and its separator line.
			i = i + height + 1;
		}

	}

	/// <summary>
	/// Loads the "moves" text asset from Resources. If it is missing, the error is logged and the
	/// application asked to quit, leaving modelList and modelGrid unset.
	/// </summary>
	private void ModelsFromFile()
	{
		TextAsset file = (TextAsset)Resources.Load("moves", typeof(TextAsset));
		if (file == null)
		{
			UnityEngine.Debug.LogError("ERROR: could not load Move file : moves.txt" );
			Application.Quit ();
			return;
		}
		// Unicode normalisation is applied before splitting on newline characters.
		string rawfile = file.text.Normalize();
		string[] strMoves = rawfile.Split(new char[] { '\n' });
		ModelsFromString(strMoves);
	}

	/// <summary>
	/// Draws a debug segment from a cell centre by a cell offset, at z = 1, in the editor view.
	/// </summary>
	private void draw(int x, int y, int deltaX, int deltaY)
	{
		Debug.DrawLine(new Vector3((float)x + 0.5f, (float)y + 0.5f, 1), new Vector3((float)x + deltaX + 0.5f, (float)y + deltaY + 0.5f, 1));
	}

	private void drawLine(int x1, int y1, int x2, int y2)
	{
		Debug.DrawLine(new Vector3((float)x1 + 0.5f, (float)y1 + 0.5f, 1), new Vector3((float)x2 + 0.5f, (float)y2 + 0.5f, 1));
	}

	/// <summary>
	/// Snapshot of an enemy rabbit's position and the cells it blocks. It stays valid only while
	/// that rabbit stays at exactly posX, posY.
	/// </summary>
	public class BlockingEnemy
	{
		public Rabbit rabbit;
		public float posX;
		public float posY;

		public BlockingEnemy(Rabbit rabbit, bool[,] enemyGrid)
		{
			this.rabbit = rabbit;
			this.posX = rabbit.posx;
			this.posY = rabbit.posy;
			ResetBlockingCells(rabbit.world, enemyGrid);
		}

		/// <summary>
		/// Checks the 3 by 3 cells around the enemy's cell. A cell (i, j) above row 0 is blocked
		/// when the enemy collides with the cell just below it, so the space standing on the enemy
		/// is unavailable.
		/// </summary>
		public void ResetBlockingCells(CellWorld world, bool[,] enemyGrid)
		{
			for (int i = (int)posX - 1; i <= (int)posX + 1; ++i)
			{
				if (i >= 0 && i < world.cellX)
				{
					for (int j = (int)posY - 1; j <= (int)posY + 1; ++j)
					{
						if (j > 0 &&
							j < world.cellY &&
							rabbit.WorldCollides(i, j - 1))
						{
							enemyGrid[i, j] = true;
						}
					}
				}
			}
		}
	}

}
