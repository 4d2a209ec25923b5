/*
 * Moves the main camera over a 2D cell world looking along +z, with distance along -z used as
 * zoom. In Overview mode it eases toward a position that fits the whole map plus borders. In
 * Players mode it fits a box around local players, limited to the map, and drives the camera there
 * with a per-axis speed model kept in currentSpeed. Update does nothing until Initialize has set
 * the game. Debug rectangles drawn along the way show each step's bounds.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameCameraScript : MonoBehaviour 
{
	public ActualGame game;
	/// <summary>
	/// Set only by Initialize; until then Update skips tracking.
	/// </summary>
	private bool initalized = false;
	public float trackSpeedH = 5.0f;
	public float trackSpeedV = 3.0f;
	public float trackSpeedDezoom = 3.0f;
	public float trackSpeedZoom = 0.35f;
	/// <summary>
	/// Limits on camera distance in Players mode: targets are never framed closer than minZ or
	/// farther than maxZ.
	/// </summary>
	public float minZ = 16.0f, maxZ = 50.0f;
	public enum TrackingMode
	{
		Players,
		Overview
	};

	/// <summary>
	/// Extra margin around the map in world units: the overview set frames the whole map, and the
	/// tracking set limits how far Players mode may show.
	/// </summary>
	public float mapBorderX_overview = 8.0f;
	public float mapBorderUp_overview = 3.0f, mapBorderDown_overview = 5.0f;
	public float mapBorderX_tracking = 8.0f;
	public float mapBorderUp_tracking = 3.0f, mapBorderDown_tracking = 5.0f;

	/// <summary>
	/// Margins around each player, multiplied by the current visible width or height in
	/// TrackPlayers; down is larger by default so more space shows below a player.
	/// </summary>
	public float rabbitBorderX = 2.0f,rabbitBorderUp = 3.0f,  rabbitBorderDown = 7.0f;

	public TrackingMode trackingMode = TrackingMode.Overview;
	/// <summary>
	/// Velocity carried from frame to frame by TrackPlayers; TrackOverview does not use it.
	/// </summary>
	private Vector3 currentSpeed = new Vector3(0,0,0);
	private float acceleration = 60.0f;
	private float maxSpeed = 60.0f;

	public void SetParameters(float trackSpeedH, float trackSpeedV, float trackSpeedDezoom, float trackSpeedZoom, 
	                          float minZ, float maxZ, float mapBorderX_o, float mapBorderUp_o, float mapBorderDown_o,
	                          float mapBorderX_t, float mapBorderUp_t, float mapBorderDown_t, float rabbitBorderX, 
	                          float rabbitBorderUp, float rabbitBorderDown)
	{
		this.trackSpeedH = trackSpeedH;
		this.trackSpeedV = trackSpeedV;
		this.trackSpeedDezoom = trackSpeedDezoom;
		this.trackSpeedZoom = trackSpeedZoom;
		this.minZ = minZ;
		this.maxZ = maxZ;
		
		this.mapBorderX_overview = mapBorderX_o;
		this.mapBorderUp_overview = mapBorderUp_o;
		this.mapBorderDown_overview = mapBorderDown_o;
		this.mapBorderX_tracking = mapBorderX_t;
		this.mapBorderUp_tracking = mapBorderUp_t;
		this.mapBorderDown_tracking = mapBorderDown_t;
		this.rabbitBorderX = rabbitBorderX;
		this.rabbitBorderUp = rabbitBorderUp;
		this.rabbitBorderDown = rabbitBorderDown;
	}
	
	public void CheckFields()
	{
		Dbg.NotNull(game,"CameraScript->game");
	}

	/// <summary>
	/// Looks the camera up by the object name "Main Camera" and returns null, after logging, if the
	/// object or its component is missing.
	/// </summary>
	public static GameCameraScript GetCamera()
	{
		GameObject cam = GameObject.Find ("Main Camera");
		Dbg.NotNull(cam,"GetCamera()-> could not find 'Main Camera'");
		if(cam)
		{
			GameCameraScript g = cam.GetComponent<GameCameraScript>();
			if(g)
				return g;
			else
				Debug.LogError("ERROR:GetCamera() the camera found has no CameraScript attached");
		}
		else
			Debug.LogError("ERROR:GetCamera() : could not find an object named 'Main Camera'");
		return null;
	}

	/// <summary>
	/// game must be set before SetCameraAtStartPosition, since the overview position reads
	/// game.world.
	/// </summary>
	public void Initialize(ActualGame _game)
	{
		initalized = true;
		game = _game;
		SetCameraAtStartPosition();
		SetTrackingModeOverview();
		CheckFields();
	}

	public float GetFOV()
	{
		return gameObject.camera.fov;
	}

	public void SetTrackingModeOverview()
	{
		trackingMode = TrackingMode.Overview;
	}

	public void SetTrackingModePlayers()
	{
		trackingMode = TrackingMode.Players;
	}

	/// <summary>
	/// Finds the distance at which both the map height and its width fit the view, and keeps the
	/// larger. Example: fov 60 gives tan 30° ≈ 0.577, so a 20-unit-tall area needs 10/0.577 ≈ 17.3
	/// units.
	/// </summary>
	private Vector3 GetOverviewPosition()
	{
		float l = -mapBorderX_overview;
		float r = (game.world.cellX)*game.world.cellSize+mapBorderX_overview;
		float d = -mapBorderDown_overview;
		float u = (game.world.cellY)*game.world.cellSize+mapBorderUp_overview;
		float tanFOV = Mathf.Tan(Mathf.Deg2Rad*gameObject.camera.fov*0.5f);
		float zmin1 = (u-d)*0.5f/(tanFOV);
		float ratio = ((float)Screen.width)/((float)Screen.height);
		// Horizontal fit divides by the aspect ratio as well, since the horizontal half-extent is
		// tan(fov/2)·distance·width/height.
		float zmin2 = (r-l)*0.5f/(tanFOV*ratio);

		return new Vector3((l+r)*0.5f,(d+u)*0.5f,-Mathf.Max (zmin1,zmin2));
	}
	
	private void SetCameraAtStartPosition()
	{
		transform.Translate(GetOverviewPosition()-transform.position);
	}

	private List<Player> GetLocalPlayers()
	{
		List<Player> lr = new List<Player>();
		foreach(Player p in game.playerList)
		{
			if(p.local && p.isInGame)
			{
				lr.Add (p);
			}
		}
		return lr;
	}

	/// <summary>
	/// Averages the positions, so the list must be non-empty, or the division is by zero.
	/// </summary>
	private Vector3 GetPlayerListCenter(List<Player> lr)
	{
		Vector3 center = Vector3.zero;
		foreach(Player p in lr)
		{
			center += new Vector3(p.GetPos().x,p.GetPos().y,0);
		}
		center /= (float)lr.Count;
		return center;
	}

	/// <summary>
	/// While paused the camera stays put; Players mode with no local in-game player falls back to
	/// the overview.
	/// </summary>
	private void Track()
	{
		if(game.isPaused())
			return;
		if(trackingMode == TrackingMode.Players)
		{
			List<Player> lr = GetLocalPlayers();
			if(lr.Count == 0)
				TrackOverview();
			else
				TrackPlayers(lr);
		}
		else
		{
			TrackOverview();
		}
	}

	/// <summary>
	/// Each frame covers a fraction of the remaining gap, e.g. trackSpeedH 5 at 0.02 s per frame
	/// moves 10% of the horizontal gap; a positive z gap uses the zoom speed, otherwise the dezoom
	/// speed.
	/// </summary>
	private void TrackOverview()
	{
		Vector3 destination = GetOverviewPosition();
		Vector3 currentDistance = (destination-transform.position);
		currentDistance.x*=trackSpeedH*Time.deltaTime;
		currentDistance.y*=trackSpeedV*Time.deltaTime;
		if(currentDistance.z>0)
			currentDistance.z*=trackSpeedZoom*Time.deltaTime;
		else
			currentDistance.z*=trackSpeedDezoom*Time.deltaTime;

		transform.Translate(currentDistance);
	}

	private void DrawRect(float blx, float bly, float trx, float trY, Color c)
	{
		Debug.DrawLine(new Vector3(blx,bly,0),new Vector3(trx,bly,0),c);
		Debug.DrawLine(new Vector3(trx,bly,0),new Vector3(trx,trY,0),c);
		Debug.DrawLine(new Vector3(trx,trY,0),new Vector3(blx,trY,0),c);
		Debug.DrawLine(new Vector3(blx,trY,0),new Vector3(blx,bly,0),c);
	}

	private float SquareDist(Vector2 pos, Vector3 minBound, Vector3 maxBound)
	{
		float dist = 0;
		float dist2 = 0;
		if(pos.x < minBound.x)
		{
			dist= minBound.x-pos.x;
		}
		else if(pos.x > maxBound.x)
		{
			dist2 = pos.x-maxBound.x;
		}

		if(pos.y < minBound.y)
		{
			dist2= minBound.y-pos.y;
		}
		else if(pos.y > maxBound.y)
		{
			dist2 = pos.y-maxBound.y;
		}
		return Mathf.Max(dist,dist2);
	}

	private static bool IsInBounds(Vector2 pos, float l, float r, float d, float u)
	{
		return pos.x >= l && pos.x <= r && pos.y >= d && pos.y <= u;
	}

	/// <summary>
	/// targets must not be empty, because index 0 seeds the bounds. The bounds loop then covers
	/// every target.
	/// </summary>
	private void TrackPlayers(List<Player> targets)
	{
		float ratio = ((float)Screen.width)/((float)Screen.height);
		float tanFOV_2 = Mathf.Tan(Mathf.Deg2Rad*gameObject.camera.fov*0.5f);
		float tanFOV = tanFOV_2*2;
		float tanFOV_w = tanFOV * ratio;
		// Visible height and width at the camera's current distance; tanFOV is twice the
		// half-angle tangent, so these are full extents.
		float h_current = tanFOV*-transform.position.z;
		float w_current = tanFOV_w*-transform.position.z;

		//target list calculate
		Vector2 minTarget = targets[0].GetPos();
		Vector2 maxTarget = targets[0].GetPos();
		foreach(Player p in targets)
		{
			if(!p.local)
				continue;
			Vector2 currentP = p.GetPos();
			if(maxTarget.y < currentP.y)
				maxTarget.y =currentP.y;
			if(minTarget.y > currentP.y)
				minTarget.y =currentP.y;
			if(maxTarget.x < currentP.x)
				maxTarget.x =currentP.x;
			if(minTarget.x > currentP.x)
				minTarget.x =currentP.x;
			DrawRect(currentP.x-rabbitBorderX*w_current,currentP.y-rabbitBorderDown*h_current,currentP.x+rabbitBorderX*w_current,currentP.y+rabbitBorderUp*h_current,Color.black);
		}
		DrawRect(minTarget.x,minTarget.y,maxTarget.x,maxTarget.y,Color.red);
		// Widens the player box by the rabbit margins, scaled by the current view size.
		minTarget.x-=rabbitBorderX*w_current;
		minTarget.y-=rabbitBorderDown*h_current;
		maxTarget.x+=rabbitBorderX*w_current;
		maxTarget.y+=rabbitBorderUp*h_current;
		DrawRect(minTarget.x,minTarget.y,maxTarget.x,maxTarget.y,Color.gray);
		
		//map calculate
		float mapLeft = -mapBorderX_tracking;
		float mapRight = (game.world.cellX)*game.world.cellSize+mapBorderX_tracking;
		float mapDown = -mapBorderDown_tracking;
		float mapUp = (game.world.cellY)*game.world.cellSize+mapBorderUp_tracking;
		DrawRect(mapLeft,mapDown,mapRight,mapUp,Color.gray);
		//limit rabbits with map
		minTarget.x=Mathf.Max(minTarget.x,mapLeft);
		minTarget.y=Mathf.Max(minTarget.y,mapDown);
		maxTarget.x=Mathf.Min(maxTarget.x,mapRight);
		maxTarget.y=Mathf.Min(maxTarget.y,mapUp);
		DrawRect(minTarget.x,minTarget.y,maxTarget.x,maxTarget.y,Color.blue);

		//calcul target
		Vector3 target = new Vector3((minTarget.x+maxTarget.x)*0.5f,(minTarget.y+maxTarget.y)*0.5f,0);
		float h0 = (maxTarget.y-minTarget.y)*0.5f/(tanFOV_2);
		float w0 = (maxTarget.x-minTarget.x)*0.5f/(tanFOV_2*ratio);
		float h1 = (mapUp-mapDown)*0.5f/(tanFOV_2);
		float w1 = (mapRight-mapLeft)*0.5f/(tanFOV_2*ratio);

		/*prevent target border black area*/
		float maxTargetZ = Mathf.Min (maxZ,Mathf.Min (w1,h1));
	    // Distance needed to fit the box, at least minZ; it is capped by maxZ and by the distance
	    // that fits the whole map, so the view never grows wider than the map area.
	    target.z = -Mathf.Min (maxTargetZ,Mathf.Max(minZ, Mathf.Max (w0,h0)));

		//prevent map border black area
		float h_next = tanFOV_2*-target.z;
		float w_next = h_next*ratio;
		// w_next is half the visible width; if the view would cross the right or left map edge,
		// the target shifts inward by the overshoot.
		if(target.x + w_next>mapRight)
		{
			target.x-=target.x+w_next-mapRight;
		}
		else if(target.x - w_next<mapLeft)
		{
			target.x+=mapLeft-(target.x - w_next);
		}
		DrawRect(target.x-w_next,target.y-h_next,target.x+w_next,target.y+h_next,Color.green);


		Vector3 current = transform.position;
		float current_l = current.z*tanFOV_w*0.5f + current.x;
		float current_r = -current.z*tanFOV_w*0.5f + current.x;
		float current_u = current.z*tanFOV_2*0.5f + current.y;
		float current_d = -current.z*tanFOV_2*0.5f + current.y;
		DrawRect(current_l,current_u,current_r,current_d,Color.magenta);

		bool inInXBound = current_l<minTarget.x && current_r>maxTarget.x;
		bool inInYBound = current_d<minTarget.y && current_u>maxTarget.y;
		
		float accX = acceleration * (inInXBound? 1:1);
		float accY = acceleration * (inInYBound? 1:1);

		// Gap from the camera to the target; each axis then picks one of four speed updates.
		// Mathf.Sign(0) returns 1, so from rest a negative gap counts as the wrong direction and
		// the first branch applies.
		Vector3 forceVector = target-transform.position;

		// Accelerates in proportion to the gap when moving the wrong way, or when the gap is
		// larger than half the current speed; the y axis uses 0.2 of the speed instead.
		if(Mathf.Sign(currentSpeed.x) != Mathf.Sign(forceVector.x) || Mathf.Abs(currentSpeed.x*0.5f)<Mathf.Abs(forceVector.x))
		{
			//if going the wrong way
			currentSpeed.x += forceVector.x*Time.deltaTime*accX;
		}
		else if(Mathf.Abs(forceVector.x - currentSpeed.x)<acceleration*Time.deltaTime)
		{
			//if not going toward the position but speed is low enough to stop in one frame
			currentSpeed.x = forceVector.x;
		}
		else if(Mathf.Abs(currentSpeed.x)*0.2f + acceleration*0.2f*0.2f >  Mathf.Abs(forceVector.x)
		        && Mathf.Abs(forceVector.x) > 5.0f)
		{
			//if we are getting closer of the target too fast, decrease speed
			float dist = currentSpeed.x*currentSpeed.x/4/forceVector.x;
			currentSpeed.x -= dist*Time.deltaTime;
		}
		else
			currentSpeed.x -= acceleration*Time.deltaTime*Mathf.Sign(forceVector.x);
		//same for Y
		if(Mathf.Sign(currentSpeed.y) != Mathf.Sign(forceVector.y) || Mathf.Abs(currentSpeed.y*0.2f)<Mathf.Abs(forceVector.y))
		{
			//if going the wrong way
			currentSpeed.y += forceVector.y*Time.deltaTime*accY;
		}
		else if(Mathf.Abs(forceVector.y - currentSpeed.y)<acceleration*Time.deltaTime)
		{
			//if not going toward the position but speed is low enough to stop in one frame
			currentSpeed.y = forceVector.y;
		}
		else if(Mathf.Abs(currentSpeed.y)*0.2f + acceleration*0.2f*0.2f >  Mathf.Abs(forceVector.y)
		        && Mathf.Abs(forceVector.y) > 5.0f)
		{
			//if we are getting closer of the target too fast, decrease speed
			float dist = currentSpeed.y*currentSpeed.y/4/forceVector.y;
			currentSpeed.y -= dist*Time.deltaTime;
		}
		else
			currentSpeed.y -= acceleration*Time.deltaTime*Mathf.Sign(forceVector.y);
		//same for Z
		if(Mathf.Sign(currentSpeed.z) != Mathf.Sign(forceVector.z) || Mathf.Abs(currentSpeed.z*0.5f)<Mathf.Abs(forceVector.z))
		{
			currentSpeed.z += forceVector.z*Time.deltaTime*acceleration;
		}
		else if(Mathf.Abs(forceVector.z - currentSpeed.z)<acceleration*Time.deltaTime)
		{
			//if not going toward the position but speed is low enough to stop in one frame
			currentSpeed.z = forceVector.z;
		}
		else
			currentSpeed.z -= acceleration*Time.deltaTime*Mathf.Sign(forceVector.z);

		//limit speed
		if(currentSpeed.x>maxSpeed)
			currentSpeed.x=maxSpeed;
		if(currentSpeed.x<-maxSpeed)
			currentSpeed.x=-maxSpeed;
		if(currentSpeed.y>maxSpeed)
			currentSpeed.y=maxSpeed;
		if(currentSpeed.y<-maxSpeed)
			currentSpeed.y=-maxSpeed;
		if(currentSpeed.z>maxSpeed)
			currentSpeed.z=maxSpeed;
		if(currentSpeed.z<-maxSpeed)
			currentSpeed.z=-maxSpeed;

		//prevent undershoot
		if(Mathf.Abs(currentSpeed.x*Time.deltaTime)>Mathf.Abs(forceVector.x))
			currentSpeed.x = forceVector.x/Time.deltaTime;
		if(Mathf.Abs(currentSpeed.y*Time.deltaTime)>Mathf.Abs(forceVector.y))
			currentSpeed.y = forceVector.y/Time.deltaTime;
		if(Mathf.Abs(currentSpeed.z*Time.deltaTime)>Mathf.Abs(forceVector.z))
			currentSpeed.z = forceVector.z/Time.deltaTime;
		
		
		// The undershoot caps above keep any step from passing the target: a 0.5 gap, speed 60 and
		// 0.02 s frame would step 1.2, so speed becomes 25 and the step lands exactly on 0.5.
		transform.Translate(currentSpeed*Time.deltaTime);

	}

	/// <summary>
	/// Runs only after Initialize, since tracking reads game.
	/// </summary>
	void Update () 
	{
		if(initalized)
			Track ();
	}
}
