using UnityEngine;
using System.Collections.Generic;

/**
 * @brief Simple 2D game entity with world bounds detection
 * 
 * Entities must be added to a CellWorld instance to function.
 * 
 **/


public class CellEntity : MonoBehaviour {
	public bool initialized = false;
	public bool checkingCollisions = true;
	
	public CellWorld world; // Containing cell world
	
	public Vector2 pos = new Vector2();	// Entity Center coordinates
	public Vector2 speed = new Vector2(); // Speed in units/second
	
	public Vector2 size = new Vector2();	// size (in units) of the entity. (0, 0) is center
	
	public bool solid;		// Can it be collided against ?
	
	public bool inWater = false;
	public bool inAir = false;
	public bool colliding = false;
	
	public float waterDepth = 0;

	public Vector2 hsize { get {
		return size * 0.5f;
		}
	}
	
	public float posx { get { return pos.x; } set { pos.x = value; } }
	public float posy { get { return pos.y; } set { pos.y = value; } }
	/// <summary>
	/// With pos (2, 3) and size (4, 2): posr 4, posl 0, posu 4, posd 2.
	/// </summary>
	public float posr { get { return pos.x + size.x * 0.5f; }} 	// Return the right bound of the entity
	public float posl { get { return pos.x - size.x * 0.5f; }} 	// Return the left bound of the entity
	public float posu { get { return pos.y + size.y * 0.5f; }} 	// Return the upper bound of the entity
	public float posd { get { return pos.y - size.y * 0.5f; }} 	// Return the lower bound of the entity
	
	public CellWorld.Env env;
	
	public void CheckFields()
	{
		Dbg.NotNull(world, "CellEntity->world");
	}
	
	public void SetEnv(CellWorld.Env _env)
	{
		env = _env;
	}
	
	public void UpdatePos()
	{
		transform.position = new Vector3(pos.x, pos.y, 0);
	}
	
	public virtual void Initalize (CellWorld _world, Vector2 _pos)
	{
		pos = _pos;
		world = _world;
		UpdatePos();
		initialized = true;
		CheckFields();
	}
	
	// Find parent world and add self to the world
	public virtual bool AutoInitialize()
	{
		if(initialized) return true;
		world = CellWorld.GetWorld();
		if(world)
		{
			world.AddEntity(this);
			pos.x = transform.position.x;
			pos.y = transform.position.y;
			UpdatePos();
			initialized = true;
			CheckFields();
			return true;
		}
		return false;
	}
	
	public virtual void RemoveFromScene()
	{
		// Unregister from the world first so no later collision pass sees an entity whose object
		// is being destroyed.
		world.RemoveEntity(this);
		GameObject.Destroy(gameObject);
	}
	
	static public void DrawBox(Vector2 pos, Vector2 size, Color c)
	{
	}

	// PROJECTED COLLISION CHECK
	public virtual bool Collides(CellEntity b)
	{
		
		// Check collisions on x axis
		bool collidesX = posr >= b.posl && posl <= b.posr;
		
		// Check collisions on y axis
		bool collidesY = posu >= b.posd && posd <= b.posu;
		
		// In order to collide, this entity must collide on both axis
		return collidesX && collidesY;
	}
	
	public static bool BoxCollidesBox(Vector2 apos, Vector2 asize, Vector2 bpos, Vector2 bsize)
	{
		// Parameters are copies, so halving them here leaves the caller's vectors untouched.
		asize *= 0.5f;
		bsize *= 0.5f;
		
		bool collidesX = apos.x + asize.x >= bpos.x - bsize.x && apos.x - asize.x <= bpos.x + bsize.x;
		bool collidesY = apos.y + asize.y >= bpos.y - bsize.y && apos.y - asize.y <= bpos.y + bsize.y;
		
		return collidesX && collidesY;
	}
	
	// COLLIDES WITH GROUND
	public virtual bool WorldCollides(int cx, int cy)
	{
		// the cell world is inverted vertically, since 
		// cells get positive x from left to right (like unity)
		// but positive y from top to bottom
		
		float csize = world.cellSize;
		// With cellSize 2, cell (3, 1) spans x 6..8 and y 2..4.
		float cposl = cx * csize;
		float cposr = cx*csize + csize;
		
		// Cell y grows downward, so the larger value is the "down" edge; the check still reads as
		// a plain interval overlap on y.
		float cposd = cy*csize + csize;
		float cposu = cy * csize;
		
		// Check collisions on x axis
		bool collidesX = posr >= cposl && posl <= cposr;     
		
		// Check collisions on y axis
		bool collidesY = posu >= cposu && posd <= cposd;	
	
		// In order to collide, this entity must collide on both axis
		return collidesX && collidesY;
	}
	
	public virtual bool WorldCollidesWidth(int cx, int cy, float width)
	{
		// the cell world is inverted vertically, since 
		// cells get positive x from left to right (like unity)
		// but positive y from top to bottom
		
		float csize = world.cellSize;
		// Same as WorldCollides, but the cell is narrowed on x to the given width around its
		// center; with cellSize 2, cx 3 and width 1, x spans 6.5..7.5.
		float cxcenter = cx*csize + 0.5f*csize;
		float cposl = cxcenter - width * 0.5f;
		float cposr = cxcenter + width * 0.5f;
		
		float cposd = cy*csize + csize;
		float cposu = cy * csize;
		
		// Check collisions on x axis
		bool collidesX = posr >= cposl && posl <= cposr;     
		
		// Check collisions on y axis
		bool collidesY = posu >= cposu && posd <= cposd;	
	
		// In order to collide, this entity must collide on both axis
		return collidesX && collidesY;
	}
	
	public virtual bool WorldCollidesCenter(int cx, int cy)
	{
		// the cell world is inverted vertically, since 
		// cells get positive x from left to right (like unity)
		// but positive y from top to bottom
		
		float csize = world.cellSize;
		float cposl = cx * csize;
		float cposr = cx*csize + csize;
		
		float cposd = cy*csize + csize;
		float cposu = cy * csize;
		
		// Check collisions on x axis
		bool collidesX = posx >= cposl && posx <= cposr;     
		
		// Check collisions on y axis
		bool collidesY = posy >= cposu && posy <= cposd;	
	
		// In order to collide, this entity must collide on both axis
		return collidesX && collidesY;
	}
	
	// BOX COLLISION VECTOR
	private Vector2 BoxCollisionVector(Vector2 bpos, Vector2 bsize) {
		return BoxCollisionVectorBox(pos, size, bpos, bsize);
	}
	
	// Returns the collision vector of two entities/boxes
	public static Vector2 BoxCollisionVectorBox(Vector2 apos, Vector2 asize, Vector2 bpos, Vector2 bsize) {
		asize *= 0.5f;
		bsize *= 0.5f;
		
		Vector2 ret = new Vector2(0,0);
	
		// Equal centers fall to the else branch, so an exact overlap is reported as a negative
		// push.
		if(apos.x > bpos.x) {
			// B Is on the left of A, so move left
			float dist = (bpos.x + bsize.x) - (apos.x - asize.x);
			if(dist > 0) ret.x = dist;

		}
		else {
			// A Is on the left of B, so move right
			float dist = (bpos.x - bsize.x) - (apos.x + asize.x);
			if(dist < 0) ret.x = dist;
		}
	
		if(apos.y > bpos.y) {
			// apos under BPos
			float dist = (bpos.y + bsize.y) - (apos.y - asize.y);
			if(dist > 0) ret.y = dist;
	
		} else {
			// A under B
			float dist = (bpos.y - bsize.y) - (apos.y + asize.y);
			if(dist < 0) ret.y = dist;
		}
	
		return ret;
	}
	
	// COLLISION FOR ENTITIES
	public virtual Vector2 CollisionVector(CellEntity b) {
		return BoxCollisionVector(b.pos, b.size);
	}
	
	// COLLISION FOR CELLS
	public virtual Vector2 WorldCollisionVector(int cx, int cy) {
		float csize = world.cellSize;
		// The cell is treated as a box centered at its middle; with cellSize 2, cell (3, 1) is
		// centered at (7, 3) with size (2, 2).
		return BoxCollisionVector(new Vector2(cx*csize + csize * 0.5f, cy*csize + csize*0.5f), new Vector2(csize, csize));
	}
	
	public virtual void DoCollisions()
	{
		if(!checkingCollisions) return;
		
		HashSet<CellEntity> entities = world.GetCloseEntities(pos);
		foreach(CellEntity b in entities) {
			// An entity is never tested against itself, even though it appears in the world's
			// close-entity set.
			if(b != this && Collides(b)) {
				OnCollision(b);
			}
		} 
	}
	
	public virtual void OnCollision(CellEntity collider) { }
	public virtual void OnWallCollision(float xdist) { }
	public virtual void OnGroundCollision(float ydist, CellWorld.Env env) { }
	public virtual void OnCeilingCollision(float ydist) { }
	public virtual void OnGroundHit(CellWorld.Env env, Vector2 speed)
	{
		
	}
	public virtual void OnGroundLeave(CellWorld.Env env) {}
	
	public virtual void OnWaterHit()
	{
		
	}
	
	public virtual void InWater(float depth)
	{
		inWater = true;
		inAir = false;
		env = CellWorld.Env.Water;
		waterDepth = depth;
	}
	
	public virtual void InAir()
	{
		inWater = false;
		inAir = true;
		env = CellWorld.Env.Air;	
		waterDepth = 0;
	}
	private void DrawBounds()
	{
	}
	
	public void Update () {
		// Entities do nothing until Initalize or AutoInitialize has set the world, so world is
		// never used while unset.
		if(!initialized) return; // Not yet our turn
		
		DoCollisions();		
		UpdatePos();
	}
}
