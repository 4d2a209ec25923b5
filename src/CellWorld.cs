/*
 * Loads a text-grid level into a grid of Env values and turns marker characters into rabbit
 * spawners, jump pads, paired teleports and carrot spawners. It then answers per-cell queries for
 * terrain, spawning, jump pads and nearby entities. Initialize must run first: it stores the game,
 * checks inspector fields, reads the level through Resources and then builds the visuals, either
 * one prefab or one object per cell. WorldCollision samples the four corner cells of an entity's
 * box and calls that entity's callbacks. Every LateUpdate rebuilds the per-cell entity sets that
 * GetCloseEntities reads.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Awake renames the GameObject to "CellWorld" so that GetWorld can find it with GameObject.Find;
/// if several objects carry that name, Find returns one of them.
/// </summary>
public class CellWorld : MonoBehaviour {

	/// <summary>
	/// Only Ground and Ice count as solid in IsSolid. In level text, '#' is Ground, ':' is Water,
	/// '*' is Ice and any other character is Air.
	/// </summary>
	public enum Env {
		Air,
		Ground,
		Ice,
		Water,
	};
	public enum Apparence {
		Blocks,
		Beautiful
	};


	public GameIF game;
	public Texture2D lightBuffer;

	public Color sunColor;
	public Vector3 sunDirection;
	public float ambientFactor;
	public Color upAmbientColor;

	public GameObject groundHitPrefab;

	public GameObject beautifulWorldPrefab;
	public GameObject beautifulWorld;

	public GameObject cellGroundPrefab;
	public GameObject cellWaterPrefab;
	public GameObject cellIcePrefab;
	public GameObject jumpPadPrefab;
	public GameObject jumpPadLeftPrefab;
	public GameObject jumpPadRightPrefab;
	public GameObject carrotSpawnerPrefab;
	public GameObject teleportPrefab;
	public GameObject spawnerPrefab;

	public Carrot carrotPrefab; 
	public Color cameraClearColor;

	/// <summary>
	/// Passed to Resources.Load, so it names an asset under a Resources folder.
	/// </summary>
	public string levelPath = "/Default/Path.txt";
	public float cellSize = 1.0f;
	/// <summary>
	/// WorldFromString overwrites cellX and cellY with the level's line length and line count;
	/// every bounds check uses them.
	/// </summary>
	public int cellX = 64;
	public int cellY = 32;
	public Apparence apparence = Apparence.Beautiful;
	/// <summary>
	/// Objects made by SpawnBrickWorld and destroyed by DestroyBrickWorld.
	/// </summary>
	private List<GameObject> blockList = new List<GameObject>();
	/// <summary>
	/// Indexed [x, y] with y = 0 as the bottom row, which is the last line of the level text.
	/// </summary>
	private Env[,] world;
	/// <summary>
	/// One set of colliding entities per cell, refilled in every LateUpdate.
	/// </summary>
	private HashSet<CellEntity>[,] entgrid;
	/// <summary>
	/// The cell sets filled since the last rebuild, so UpdateEntityGrid clears only those and not
	/// the whole grid.
	/// </summary>
	private HashSet<HashSet<CellEntity>>touched = new HashSet<HashSet<CellEntity>>();


	/// <summary>
	/// AddEntity and RemoveEntity keep these lists in step; entgrid only holds entities in
	/// collidingEntityList.
	/// </summary>
	public List<CellEntity> entityList = new List<CellEntity>();
	public List<CellEntity> collidingEntityList = new List<CellEntity>();
	public List<Rabbit> rabbitList = new List<Rabbit>();
	public List<Spawner> spawnerList = new List<Spawner>();
	public List<JumpPad> jumpPadList = new List<JumpPad>();
	public List<Teleport> teleportList = new List<Teleport>();
	public List<CarrotSpawner> carrotSpawnerList = new List<CarrotSpawner>();
	public List<Rabbit> spawnedRabbitList = new List<Rabbit>();
	/// <summary>
	/// Picks among the eligible spawners in GetRabbitSpawnPosition.
	/// </summary>
	public System.Random rng = new System.Random();
	
	/// <summary>
	/// The first cell with a given id sets (x, y); the next cell with that id sets (u, v) through
	/// SetDest.
	/// </summary>
	public class Teleport{
		public int x, y;
		public int u, v;
		public int id;

		public Teleport(int _x, int _y, int _id) {
			x = _x;
			y = _y;
			id = _id;
		}
		public void SetDest(int _u, int _v) {
			u = _u;
			v = _v;
		}
	}
	public class Spawner{
		public int x, y;
		public Spawner(int _x, int _y) {
			x = _x;
			y = _y;
		}
	}
	public class CarrotSpawner{
		public int x, y;
		public int id;
		public CarrotSpawner(int _x, int _y, int _id) {
			x = _x;
			y = _y;
			id = _id;
		}
	}
	/// <summary>
	/// type is 0 for '_', -1 for '/' and 1 for '\\'. SpawnBrickWorld uses the right-hand prefab for
	/// positive types and the left-hand prefab for negative ones.
	/// </summary>
	public class JumpPad{
		public int x;
		public int y;
		public int type;
		public JumpPad(int _x, int _y, int _type) {
			x = _x;
			y = _y;
			type = _type;
		}
	}
	
	/// <summary>
	/// Reports null inspector references and null list entries through Dbg; Initialize calls it
	/// before the level loads.
	/// </summary>
	public void CheckFields() {
		Dbg.NotNull(game, "Cellworld->game");
		Dbg.NotNull(levelPath, "Cellworld->levelPath");
		Dbg.NotNull(cellGroundPrefab, "Cellworld->cellGroundPrefab");
		Dbg.NotNull(cellWaterPrefab, "Cellworld->cellWaterPrefab");
		Dbg.NotNull(cellIcePrefab, "Cellworld->cellIcePrefab");
		Dbg.NotNull(jumpPadPrefab, "Cellworld->jumpPadPrefab");
		Dbg.NotNull(jumpPadRightPrefab, "Cellworld->jumpPadRightPrefab");
		Dbg.NotNull(jumpPadLeftPrefab, "Cellworld->jumpPadLeftPrefab");
		Dbg.NotNull(carrotSpawnerPrefab, "Cellworld->carrotSpawnerPrefab");
		Dbg.NotNull(carrotPrefab, "CellWorld->carrotPrefab");
		Dbg.NotNull(teleportPrefab, "CellWorld->teleportPrefab");
		Dbg.NotNull(spawnerPrefab, "CellWorld->spawnerPrefab");
		Dbg.NotContainsNull<CellEntity>(entityList, "CellWorld->entityList");
		Dbg.NotContainsNull<CellEntity>(collidingEntityList, "CellWorld->collidingEntityList");
		Dbg.NotContainsNull<Rabbit>(rabbitList, "CellWorld->rabbitList");
		Dbg.NotContainsNull<Spawner>(spawnerList, "CellWorld->spawnerList");
		Dbg.NotContainsNull<JumpPad>(jumpPadList, "CellWorld->jumpPadList");
		Dbg.NotContainsNull<Teleport>(teleportList, "CellWorld->teleportList");
		Dbg.NotContainsNull<CarrotSpawner>(carrotSpawnerList, "CellWorld->carrotSpawnerList");

	}


	
	/// <summary>
	/// A PhysicCellEntity joins collidingEntityList only if colliding is true at the moment it is
	/// added, so setting the flag later does not put it into entgrid.
	/// </summary>
	public void AddEntity(CellEntity ent) {
		entityList.Add(ent);
		if (ent is Rabbit) {
			rabbitList.Add((Rabbit)ent);
		}
		if (ent is PhysicCellEntity) {
			PhysicCellEntity phent = (PhysicCellEntity)ent;
			if (phent.colliding) {
				collidingEntityList.Add(phent);
			}
		}
	}
	/// <summary>
	/// Teleport ids pair cells: a new id creates a teleport, and a repeated id sets that teleport's
	/// destination. A third cell with the same id overwrites the destination again.
	/// </summary>
	public void AddTeleport(int x, int y, int id) {
		foreach(Teleport t in teleportList) {
			if (t.id == id) {
				t.SetDest(x, y);
				return;
			}
		}
		teleportList.Add(new Teleport(x, y, id));
	}
	
	/// <summary>
	/// Reads colliding at removal time. List.Remove only drops the first match and does nothing if
	/// the entity is absent.
	/// </summary>
	public void RemoveEntity(CellEntity ent) {
		entityList.Remove(ent);
		if (ent is Rabbit) {
			rabbitList.Remove((Rabbit)ent);
		}
		if (ent.colliding) {
			collidingEntityList.Remove(ent);
		}
	}

	/// <summary>
	/// Returns null when no object named "CellWorld" exists.
	/// </summary>
	public static CellWorld GetWorld() {
		GameObject go = GameObject.Find("CellWorld");
		if (!go) {
			return null;
		} else {
			return go.GetComponent<CellWorld>();
		}
	}

	/// <summary>
	/// Distance from a rabbit to a spawner's cell centre: the larger of the horizontal gap and half
	/// the vertical gap. Example: rabbit at (10.5, 8.5) and spawner (10, 4) give max(0, 4 * 0.5) =
	/// 2.
	/// </summary>
	public float GetDist(Rabbit r, Spawner s) {
		return Mathf.Max(Mathf.Abs(r.posx-(s.x+0.5f)), Mathf.Abs((r.posy-(s.y+0.5f)))*0.5f);
	}
	/// <summary>
	/// Picks the spawner whose nearest rabbit is farthest away. With no rabbits every spawner
	/// scores 1000000, and because the test is strict, the first one wins. WorldFromString ensures
	/// spawnerList is never empty.
	/// </summary>
	public Vector2 GetFurthestRabbitSpawnPosition() {
		Spawner furthestSpawner = spawnerList[0];
		float dist = 0.0f;
		foreach(Spawner s in spawnerList) {
			float cdist = 1000000.0f;
			foreach (Rabbit r in rabbitList) {
				float t = GetDist(r, s);
				if (t < cdist) {
					cdist = t;
				}
			}
			if (dist < cdist) {
				dist = cdist;
				furthestSpawner = s;
			}
		}
		return new Vector2((furthestSpawner.x+0.5f)*cellSize, (furthestSpawner.y+0.5f)*cellSize);
	}
	/// <summary>
	/// Left skips spawners with x &gt;= cellX / 2 and Right skips those with x &lt;= cellX / 2;
	/// with cellX = 64, a spawner at x = 32 is skipped on both sides. If every spawner is skipped,
	/// spawnerList[0] is returned whatever its side.
	/// </summary>
	public Vector2 GetFurthestRabbitSpawnPosition(Player.ScreenPosition scrpos) {
		
		Spawner furthestSpawner = spawnerList[0];
		float dist = 0.0f;
		float divide = cellX/2.0f;

		foreach(Spawner s in spawnerList) {
			float cdist = 1000000.0f;

			if (scrpos == Player.ScreenPosition.Left && s.x >= divide) {
				continue;
			} else if (scrpos == Player.ScreenPosition.Right && s.x <= divide) {
				continue;
			}

			foreach (Rabbit r in rabbitList) {
				float t = GetDist(r, s);
				if (t < cdist) {
					cdist = t;
				}
			}
			if (dist < cdist) {
				dist = cdist;
				furthestSpawner = s;
			}
		}
		return new Vector2((furthestSpawner.x+0.5f)*cellSize, (furthestSpawner.y+0.5f)*cellSize);
	}

	/// <summary>
	/// Collects spawners whose nearest rabbit is more than 6 away by GetDist, keeps those on the
	/// requested half (x equal to cellX / 2 passes both sides here), and picks one at random. If
	/// none qualify, it falls back to the farthest spawner on that side.
	/// </summary>
	public Vector2 GetRabbitSpawnPosition(Player.ScreenPosition scrpos) {

		float minDist = 6.0f;
		float divide = cellX/2.0f;
		List<Spawner> goodSpawners = new List<Spawner>();

		foreach(Spawner s in spawnerList) {
			float cdist = 1000000.0f;
			foreach (Rabbit r in rabbitList) {
				float t = GetDist(r, s);
				if (t < cdist) {
					cdist = t;
				}
			}
			if (cdist > minDist) {
				if (scrpos == Player.ScreenPosition.None) {
					goodSpawners.Add(s);
				} else if (scrpos == Player.ScreenPosition.Left) {
					if (s.x <= divide) {
						goodSpawners.Add(s);
					}
				} else if (scrpos == Player.ScreenPosition.Right) {
					if (s.x >= divide) {
						goodSpawners.Add(s);
					}
				}
			}
		}

		if (goodSpawners.Count == 0) {
			return GetFurthestRabbitSpawnPosition(scrpos);
		} else {
			Spawner s = goodSpawners[rng.Next(goodSpawners.Count)];
			return new Vector2((s.x+0.5f)*cellSize, (s.y+0.5f)*cellSize);
		}


	}

	/// <summary>
	/// Reuses the player's dead rabbit if there is one, otherwise instantiates a new rabbit under
	/// the player. The position is chosen before AddEntity, so the new rabbit is not yet in
	/// rabbitList while distances are measured.
	/// </summary>
	public void SpawnRabbit(Player p, bool respectScreenPos) {
		Rabbit rabbit;
		if (p.deadRabbit == null) {
			rabbit = (Rabbit)GameObject.Instantiate(p.rabbitPrefab, Vector3.zero, Quaternion.identity);
			rabbit.transform.parent = p.transform;
		} else {
			rabbit = p.deadRabbit;
		}
		
		Vector2 pos = Vector2.zero;
		if (respectScreenPos) {
			 pos = GetRabbitSpawnPosition(p.screenPosition);

		} else {
			pos = GetRabbitSpawnPosition(Player.ScreenPosition.None);
		}

		rabbit.Initalize(this, pos, p);
		p.rabbit = rabbit;
		AddEntity(rabbit);

		// Only a server in an online ActualGame sends the respawn position on.
		if (game is ActualGame && ((ActualGame)game).isServer && ((ActualGame)game).onlineGame) {
			Messenger.GetMessenger().SendRespawnRabbit(p, new Vector3(pos.x, pos.y, 0.0f));
		}
	}



	public bool IsSolid(Env e) {
		return (e == Env.Ground || e == Env.Ice);
	}


	/// <summary>
	/// Linear scan that matches either end of a teleport and returns the first hit, or null.
	/// </summary>
	public Teleport GetTeleport(int x, int y) {
		foreach(Teleport t in teleportList) {
			if ((t.x == x && t.y == y) || (t.u == x && t.v == y)) {

				return t;
			}
		}
		return null;
	}
	/// <summary>
	/// Built on the first call to GetJumpPad and never rebuilt, so pads added to jumpPadList after
	/// that call are missing from the grid.
	/// </summary>
	protected JumpPad[,] jumpPadGrid;
	public JumpPad GetJumpPad(int x, int y) {
		if (x<0 || y<0 || x>=cellX || y>=cellY) {
			return null;
		}

		if (jumpPadGrid == null) {
			jumpPadGrid = new JumpPad[cellX, cellY];
			foreach(JumpPad jumpPad in jumpPadList) {
				jumpPadGrid[jumpPad.x, jumpPad.y] = jumpPad;
			}
		}
		return jumpPadGrid[x,y];
	}

	/// <summary>
	/// Fast path: if the grid exists and the cell under (x, y) holds a pad, it returns that pad.
	/// Otherwise it scans every pad by squared distance to pad centres, returning null when there
	/// are none. Example: pads (3, 2) and (10, 2), query (5, 2.5): 2.25 against 30.25 picks the
	/// first.
	/// </summary>
	public JumpPad GetClosestJumpPad(float x, float y) {

		if (x >= 0 && y>= 0 && x<cellX && y<cellY && jumpPadGrid != null && jumpPadGrid[(int)x, (int)y] != null) {
			return jumpPadGrid[(int)x, (int)y];
		}


		JumpPad closest = null;
		float closestDistSqr = 0;
		foreach(JumpPad jumpPad in jumpPadList) {
			float distSqr = (jumpPad.x+0.5f-x)*(jumpPad.x+0.5f-x) + (jumpPad.y+0.5f-y)*(jumpPad.y+0.5f-y);

			if (closest == null || distSqr < closestDistSqr) {
				closest = jumpPad;
				closestDistSqr = distSqr;
			}
		}

		return closest;
	}

	/// <summary>
	/// Cells left, right or below the grid read as Ground, which acts as walls and floor. Cells
	/// above the top repeat the top row of that column: with cellY = 32, GetEnv(5, 40) returns
	/// world[5, 31].
	/// </summary>
	public Env GetEnv(int x, int y){
		if (x < 0 || x >= cellX) {
			return Env.Ground;
		} else if (y < 0) {
			return Env.Ground;
		} else if (y >= cellY) {
			return world[x, cellY-1];
		}
		return world[x,y];
	}
	/// <summary>
	/// Out-of-range or unchanged cells are ignored. In Blocks mode every block object is destroyed
	/// and rebuilt; in Beautiful mode the visuals are left as they are.
	/// </summary>
	public void SetEnv(int x, int y, Env env){

		if (x<0 || x>=cellX || y<0 || y>=cellY || world[x,y] == env) {
			return;
		}

		world[x,y] = env;

		if (apparence == Apparence.Blocks) {
			DestroyBrickWorld();
			SpawnBrickWorld();
		}
	}



	/// <summary>
	/// The floored box edges give four corner cells. For each corner it reads the terrain and the
	/// entity's collision vector and counts the solid ones.
	/// </summary>
	public void WorldCollision(CellEntity ent) {
		int envPosL = (int)Mathf.Floor(ent.posl);
		int envPosR = (int)Mathf.Floor(ent.posr);
		int envPosD = (int)Mathf.Floor(ent.posd);
		int envPosU = (int)Mathf.Floor(ent.posu);
		DrawCell(envPosL, envPosD, 0.0f, Color.green);
		DrawCell(envPosL, envPosU, 0.0f, Color.green);
		DrawCell(envPosR, envPosU, 0.0f, Color.green);
		DrawCell(envPosR, envPosD, 0.0f, Color.green);

		int count = 0;
		Env oldEnv = ent.env;
		// A copy of the speed from before any callback, so changes the callbacks make do not
		// affect the direction tests or OnGroundHit.
		Vector2 entSpeed = ent.speed;


		Env UL = GetEnv(envPosL, envPosU);
		Vector2 ULv = ent.WorldCollisionVector(envPosL, envPosU);
		if (IsSolid(UL)) {
			count++;
		}

		Env UR = GetEnv(envPosR, envPosU);
		Vector2 URv = ent.WorldCollisionVector(envPosR, envPosU);
		if (IsSolid(UR)) {
			count++;
		}

		Env DR = GetEnv(envPosR, envPosD);
		Vector2 DRv = ent.WorldCollisionVector(envPosR, envPosD);
		if (IsSolid(DR)) {
			count++;
		}
		Env DL = GetEnv(envPosL, envPosD);
		Vector2 DLv = ent.WorldCollisionVector(envPosL, envPosD);
		if (IsSolid(DL)) {
			count++;
		}


		// If any corner is water: when a top corner is air, the entity is treated as in air if
		// neither top corner is water and a bottom corner is Ground with DLv.y below 0.1.
		// Otherwise InWater gets DLv.y / (DLv.y - URv.y).
		if (UL == Env.Water || UR == Env.Water || DR == Env.Water || DL == Env.Water) {
			if (UR == Env.Air || UL == Env.Air) {
				if (UR != Env.Water && UL != Env.Water && (DL == Env.Ground || DR == Env.Ground) && DLv.y < 0.1f) {
					ent.InAir();
				} else {
					float downdist = -URv.y;
					float updist = DLv.y;
					ent.InWater(updist/(downdist+updist));
				}
			} else {
				// Neither top corner is air, so the entity is passed 1.0.
				ent.InWater(1.0f);
			}
		} else {
			ent.InAir();
		}
		

		// With two or more solid corners, a solid floor pair wins over a ceiling pair and the
		// right wall wins over the left, so one floor and one wall callback can both fire. Ice is
		// reported only when both bottom corners are Ice.
		if (count>=2) {
			if (IsSolid(DL) && IsSolid(DR)) {
				if (DL == Env.Ice && DR == Env.Ice) {
					ent.OnGroundCollision(DLv.y, Env.Ice);
				} else {
					ent.OnGroundCollision(DLv.y, Env.Ground);
				}
			} else if (IsSolid(UL) && IsSolid(UR)) {
				ent.OnCeilingCollision(ULv.y);
			}

			if (IsSolid(UR) && IsSolid(DR)) {
				ent.OnWallCollision(URv.x);
			} else if (IsSolid(UL) && IsSolid(DL)) {
				ent.OnWallCollision(ULv.x);
			}
		} else if (count == 1) {
			if (IsSolid(UL)) {
				if (Mathf.Abs(ULv.x) > Mathf.Abs(ULv.y)) {
					if (entSpeed.y >= 0) {
						ent.OnCeilingCollision (ULv.y);
					}
				} else {
					if (entSpeed.x <= 0) {
						ent.OnWallCollision(ULv.x);
					}
				}
			} else if (IsSolid(UR)) {
				if (Mathf.Abs(URv.x) > Mathf.Abs(URv.y)) {
					if (entSpeed.y >= 0) {
						ent.OnCeilingCollision(URv.y);
					}
				} else {
					if (entSpeed.x >= 0) {
						ent.OnWallCollision(URv.x);
					}
				}
			} else if (IsSolid(DR)) {
				if (Mathf.Abs(DRv.x) > Mathf.Abs(DRv.y)) {
					if (entSpeed.y <= 0) {
						ent.OnGroundCollision (DRv.y, DR);
					}
				} else {
					if (entSpeed.x >= 0) {
						ent.OnWallCollision(DRv.x);
					}
				}
			} else if (IsSolid(DL)) {
				if (Mathf.Abs(DLv.x) > Mathf.Abs(DLv.y)) {
					if (entSpeed.y <= 0) {
						ent.OnGroundCollision (DLv.y, DL);
					}
				} else {
					if (entSpeed.x <= 0) {
						ent.OnWallCollision(DLv.x);
					}
				}
			}
		}


		// Compares ent.env after the callbacks with the value read before them. Entering water
		// takes priority over landing, and leaving the ground fires only when the entity ends up
		// in air.
		if (oldEnv != ent.env) {
			if (ent.env == Env.Water) {
				ent.OnWaterHit();
			} else if (!IsSolid(oldEnv) && IsSolid (ent.env)) {
				ent.OnGroundHit(ent.env, entSpeed);
			} else if (IsSolid(oldEnv) && ent.env == Env.Air) {
				ent.OnGroundLeave(oldEnv);
			}
		}
	}

	/// <summary>
	/// Marker characters such as 'S' or digits fall through to Air, so spawners, pads and teleports
	/// sit in air cells.
	/// </summary>
	public static Env GetEnvFromChar(char c){
		switch (c){
			case '#':
				return Env.Ground;
			case ':':
				return Env.Water;
			case'*':
				return Env.Ice;
		}
		return Env.Air;
	}
	public static char GetCharFromEnv(Env e){
		switch (e) {
			case Env.Air:
				return ' ';
			case Env.Ground:
				return '#';
			case Env.Ice:
				return '*';
			case Env.Water:
				return ':';
		}
		return ' ';
	}
	
	/// <summary>
	/// Lines must all have the same length, which WorldFromFile checks. Row j reads line cellY - j
	/// - 1, so with 3 lines, j = 0 reads the last line. The lists are appended to and never
	/// cleared.
	/// </summary>
	private void WorldFromString(string[] strworld) {

		
		cellX = strworld[0].Length;
		cellY = strworld.Length;
		entgrid = new HashSet<CellEntity>[cellX, cellY];
		world = new Env[cellX, cellY];

		int carrotSpawnerIdCnt = 0;

		for (int i = 0; i < cellX; i++) {
			for (int j = 0; j < cellY; j++) {
				char cur = strworld[cellY-j-1][i];


				world[i,j] = GetEnvFromChar(cur);
				entgrid[i,j] = new HashSet<CellEntity>();

				// 'S' always adds a spawner. 's' adds one only outside CarrotHunt and 'c' only in
				// CarrotHunt, and both need an ActualGame.
				if (cur == 'S') {
					spawnerList.Add(new Spawner(i, j));
				} else if (cur == 's') {
					if (game is ActualGame && ((ActualGame)game).gameMode != ActualGame.GameMode.CarrotHunt) {
						spawnerList.Add(new Spawner(i, j));
					}
				} else if (cur =='c') {
					if (game is ActualGame && ((ActualGame)game).gameMode == ActualGame.GameMode.CarrotHunt) {
						spawnerList.Add(new Spawner(i, j));
					}

				} else if (cur == '_') {
					jumpPadList.Add(new JumpPad(i, j, 0));
				} else if (cur == '/') {
					jumpPadList.Add(new JumpPad(i, j, -1));
				} else if (cur == '\\') {
					jumpPadList.Add(new JumpPad(i, j, 1));
				} else if (cur == 'V') {
					// Ids follow scan order: x outer, then y from the bottom.
					carrotSpawnerList.Add(new CarrotSpawner(i, j, carrotSpawnerIdCnt++));
				} else if (cur >= '0' && cur <= '9') {
					// The id is the digit character's code, not its digit value; CellToChar casts
					// it back to the same character.
					AddTeleport(i, j, cur);
				}

			}
		}



		// Fallbacks keep both lists non-empty: a spawner at the grid centre and a carrot spawner
		// in the top-right cell.
		if (spawnerList.Count == 0) {
			Debug.LogError("ERROR: No rabbit spawner in level");
			spawnerList.Add(new Spawner(cellX/2, cellY/2));
		}

		if (carrotSpawnerList.Count == 0) {

			if (game is ActualGame) {
				Debug.LogError("ERROR: No carrot spawner in level");
			}
			carrotSpawnerList.Add(new CarrotSpawner(cellX-1, cellY-1, 0));
		}

	}

	/// <summary>
	/// Returns null outside the grid.
	/// </summary>
	private HashSet<CellEntity> GetEntities(int px, int py) {
		if (px<0 || py<0 || px>=cellX || py >= cellY)
			return null;
		return entgrid[px, py];	
	}

	/// <summary>
	/// Records the cell's set in touched so the next rebuild clears it.
	/// </summary>
	private void SetEntity(CellEntity e, int px, int py) {
		if (px<0 || py<0 || px>=cellX || py >= cellY)
			return;
		entgrid[px, py].Add(e);
		touched.Add(entgrid[px,py]);
	}


	/// <summary>
	/// Unions the 3x3 block of cells around the cell holding pos, so an entity listed in several
	/// cells appears once. The int casts truncate toward zero.
	/// </summary>
	public  HashSet<CellEntity> GetCloseEntities(Vector2 pos) {
		int cx = (int)pos.x;
		int cy = (int)pos.y;

		HashSet<CellEntity> result = new HashSet<CellEntity>();
		HashSet<CellEntity> e = null;

		e = GetEntities(cx, cy);
		if (e!= null && e.Count>0) {
			result.UnionWith(e);
		}
		e = GetEntities(cx-1, cy);
		if (e!= null && e.Count>0) {
			result.UnionWith(e);
		}
		e = GetEntities(cx-1, cy-1);
		if (e!= null && e.Count>0) {
			result.UnionWith(e);
		}
		e = GetEntities(cx, cy-1);
		if (e!= null && e.Count>0) {
			result.UnionWith(e);
		}
		e = GetEntities(cx+1, cy-1);
		if (e!= null && e.Count>0) {
			result.UnionWith(e);
		}
		e = GetEntities(cx+1, cy);
		if (e!= null && e.Count>0) {
			result.UnionWith(e);
		}
		e = GetEntities(cx+1, cy+1);
		if (e!= null && e.Count>0) {
			result.UnionWith(e);
		}
		e = GetEntities(cx, cy+1);
		if (e!= null && e.Count>0) {
			result.UnionWith(e);
		}
		e = GetEntities(cx-1, cy+1);
		if (e!= null && e.Count>0) {
			result.UnionWith(e);
		}
		return result;
	}

	/// <summary>
	/// Each colliding entity goes into its centre cell plus at most one horizontal and one vertical
	/// neighbour, never a diagonal one. Example: posx 4.8, posr 5.2, posy 2.5, posu 2.9 give cells
	/// (4, 2) and (5, 2).
	/// </summary>
	public void UpdateEntityGrid() {
		foreach(HashSet<CellEntity> l in touched) {
			l.Clear();
		}
		touched.Clear();

		foreach(CellEntity e in collidingEntityList) {
			int cx = (int)e.posx;
			int cy = (int)e.posy;

			SetEntity(e, cx, cy);
			if ((int)e.posr > cx) {
				SetEntity(e, cx+1, cy);
			} else if ((int)e.posl < cx) {
				SetEntity(e, cx-1, cy);
			}
			if ((int)e.posu > cy) {
				SetEntity(e, cx, cy+1);
			} else if ((int)e.posd < cy) {
				SetEntity(e, cx, cy-1);
			}
		}
	}

	/// <summary>
	/// Inverse of parsing for saving. Terrain wins over markers, and among air cells the first
	/// match is a spawner, then a jump pad, carrot spawner or teleport. Any spawner, including 's'
	/// and 'c', is written as 'S'.
	/// </summary>
	char CellToChar(int x, int y) {
		Env e = GetEnv(x,y);
		switch (e) {
			case Env.Ground:
				return GetCharFromEnv(Env.Ground);
			case Env.Ice:
				return GetCharFromEnv(Env.Ice);
			case Env.Water:
				return GetCharFromEnv(Env.Water);
			case Env.Air:
			foreach (Spawner spawner in spawnerList){
				if (spawner.x == x && spawner.y == y) {
					return 'S';
				}
			}
			foreach (JumpPad jumpPad in jumpPadList){
				if (jumpPad.x == x && jumpPad.y == y) {
					if (jumpPad.type == 0) {
						return '_';
					} else if(jumpPad.type == -1){
						return '/';
					} else if (jumpPad.type == 1) {
						return '\\';
					}
				}
			}
			foreach (CarrotSpawner carrotSpawner in carrotSpawnerList){
				if (carrotSpawner.x == x && carrotSpawner.y == y) {
					return 'V';
				}
			}
			foreach (Teleport teleport in teleportList){
				if ((teleport.x == x && teleport.y == y) || (teleport.u == x && teleport.v == y)) {
					return (char)(teleport.id);
				}
			}
			return ' ';
				
		}
		return ' ';
	}

	/// <summary>
	/// Writes the top row first, with '\n' between rows and none after the last, which matches what
	/// WorldFromString reads.
	/// </summary>
	public string WorldToString() {
		int i = 0;
		int j;
		string res = string.Empty;
		for(j=cellY-1; j>=0 ; j--){
			for(i = 0; i< cellX; i++){
				res += CellToChar(i, j);
			}
			if (j != 0) {
				res+='\n';
			}
		}
		return res;
	}
	/// <summary>
	/// Writes to savedlevel.txt in Application.dataPath, replacing any earlier file.
	/// </summary>
	public void WorldToFile() {
		string inputPath = Application.dataPath;
		string outputPath = inputPath + "/savedlevel.txt"; 

		StreamWriter sw = new StreamWriter(outputPath, false);
		sw.Write(WorldToString());
		sw.Close();

	}

	/// <summary>
	/// On every error path it logs and returns without building the world; a missing asset also
	/// calls Application.Quit. linecount starts at 1 for the messages.
	/// </summary>
	private void WorldFromFile(string path) {

		TextAsset asset = (TextAsset)Resources.Load(path, typeof(TextAsset));
		if (asset == null) {
			Debug.LogError("ERROR: could not load Level : " + path);
			Application.Quit();
			return;
		}
		string text = (asset.text).Normalize();
		// Rows end with \n, \r\n or \r; a trailing line end leaves no empty last line.
		string[] data = text.Split(new char[] {'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);

		if (data.Length == 0) {
			Debug.LogError("ERROR: Level:'" + path + "' is empty");
			return;
		}

		int linelen = data[0].Length;
		int linecount = 1;

		if (linelen == 0) {
			Debug.LogError("ERROR: Level:'" + path + "' line number:1 has length: 0");
			return;
		}

		foreach (string s in data) {
			if (s.Length != linelen) {
				Debug.LogError("ERROR Level:'" + path + "' line number:" + linecount + " has length:" + s.Length + " instead of:" + linelen + ". Line Text:'" + s + "'");
				return;
			}
			linecount++;
		}
		WorldFromString(data);
	}


	private void PrintWorld() {
	}

	/// <summary>
	/// Each object is placed at its cell centre: cell (3, 0) with cellSize 1 sits at (3.5, 0.5).
	/// Every teleport gets two objects, one at each end.
	/// </summary>
	public void SpawnBrickWorld() {
		int i = 0;
		int j =0;
		for (i=0; i<cellX; i++) {
			for (j=0; j<cellY; j++) {
				switch(world[i, j]) {
					case Env.Ground:
						blockList.Add((GameObject)GameObject.Instantiate(cellGroundPrefab, new Vector3(cellSize*0.5f + i*cellSize, cellSize*0.5f + j*(cellSize), 0.0f), Quaternion.identity));
						break;
					case Env.Ice:
						blockList.Add((GameObject)GameObject.Instantiate(cellIcePrefab, new Vector3(cellSize*0.5f + i*cellSize, cellSize*0.5f + j*(cellSize), 0.0f), Quaternion.identity));
						break;
					case Env.Water:
						blockList.Add((GameObject)GameObject.Instantiate(cellWaterPrefab, new Vector3(cellSize*0.5f + i*cellSize, cellSize*0.5f + j*(cellSize), 0.0f), Quaternion.identity));
						break;
				}
			}
		}
		foreach (Spawner spawner in spawnerList) {
			blockList.Add((GameObject)GameObject.Instantiate(spawnerPrefab, new Vector3(cellSize*0.5f + spawner.x*cellSize, cellSize*0.5f + spawner.y*(cellSize), 0.0f), Quaternion.identity));
		}
		foreach (JumpPad jumpPad in jumpPadList) {
			GameObject jumpPadPrefabCurrent = null;
			if (jumpPad.type == 0) {
				jumpPadPrefabCurrent = jumpPadPrefab;
			} else if (jumpPad.type > 0) {
				jumpPadPrefabCurrent = jumpPadRightPrefab;
			} else {
				jumpPadPrefabCurrent = jumpPadLeftPrefab;
			}

			blockList.Add((GameObject)GameObject.Instantiate(jumpPadPrefabCurrent, new Vector3(cellSize*0.5f + jumpPad.x*cellSize, cellSize*0.5f + jumpPad.y*(cellSize), 0.0f), Quaternion.identity));
		}

		foreach (Teleport teleport in teleportList) {
			blockList.Add((GameObject)GameObject.Instantiate(teleportPrefab, new Vector3(cellSize*0.5f + teleport.x*cellSize, cellSize*0.5f + teleport.y*(cellSize), 0.0f), Quaternion.identity));
			blockList.Add((GameObject)GameObject.Instantiate(teleportPrefab, new Vector3(cellSize*0.5f + teleport.u*cellSize, cellSize*0.5f + teleport.v*(cellSize), 0.0f), Quaternion.identity));
		}
		foreach (CarrotSpawner cS in carrotSpawnerList) {
			blockList.Add((GameObject)GameObject.Instantiate(carrotSpawnerPrefab, new Vector3(cellSize*0.5f + cS.x*cellSize, cellSize*0.5f + cS.y*(cellSize), 0.0f), Quaternion.identity));
		}
	}

	/// <summary>
	/// Unity's Destroy is deferred to the end of the frame; the list is replaced at once.
	/// </summary>
	public void DestroyBrickWorld() {
		foreach (GameObject b in blockList) {
			Destroy(b);
		}

		blockList = new List<GameObject>();
	}

	void DrawCell(int x, int y, float z, Color c) {
	}

	void DrawGrid() {
		int i = 0;
		int j =0;
		for (i=0; i<cellX; i++) {
			for (j=0; j<cellY; j++) {
				DrawCell(i, j, -0.05f, Color.black);
			}
		}
	}
	
	/// <summary>
	/// Beautiful mode without a prefab switches to Blocks, and the inner call stores Blocks as the
	/// apparence, which is why it returns early. The beautiful world is instantiated once and
	/// reused.
	/// </summary>
	public void LoadApparence(Apparence _apparence) {
		if (_apparence == Apparence.Beautiful) {
			DestroyBrickWorld();
			if (beautifulWorldPrefab) {
				if (!beautifulWorld) {
					beautifulWorld = (GameObject)GameObject.Instantiate(beautifulWorldPrefab, Vector3.zero, Quaternion.identity);
				}
			} else {
				LoadApparence(Apparence.Blocks);
				return;
			}
		} else {
			if (beautifulWorld) {
				Destroy(beautifulWorld);
			}
			DestroyBrickWorld();
			SpawnBrickWorld();
		}
		apparence = _apparence;
	}
	

	/// <summary>
	/// game must be set before CheckFields and parsing, which checks the game mode. The level must
	/// load before LoadApparence, because blocks read the world grid.
	/// </summary>
	public void Initialize(GameIF _game) {
		game = _game;
		CheckFields();
		WorldFromFile(levelPath);
		LoadApparence(apparence);
		if (game is ActualGame) {
			((ActualGame)game).playerCamera.camera.backgroundColor = cameraClearColor;
		}

	}
	void Awake() {
		name = "CellWorld";
	}

	public void Update () {

	}

	/// <summary>
	/// Runs after all Update calls, so next frame's GetCloseEntities sees this frame's final
	/// positions.
	/// </summary>
	public void LateUpdate() {
		UpdateEntityGrid();
	}

}
