/*
 * In-game cell painter for the world grid. Ctrl plus editKey toggles editing, keys 1 to 4 pick the
 * environment to paint, and each frame the mouse is mapped onto the z = 0 plane to find a cell.
 * Holding the left button paints that cell, Space paints below local players' rabbits, and Ctrl+S
 * calls WorldToFile. Otherwise a preview object of the chosen environment is placed on the cell.
 */
using UnityEngine;

public class CellWorldEditor : MonoBehaviour
{
	private class IntPair
	{
		public int x, y;

		public IntPair(int _x, int _y)
		{
			x = _x;
			y = _y;
		}
	}

	public bool editModeOn = false;
	public KeyCode editKey = KeyCode.E;
	/// <summary>
	/// Preview object owned by this component; it is destroyed and recreated on each idle frame,
	/// and destroyed when painting or leaving edit mode.
	/// </summary>
	public GameObject cursor;
	public CellWorld.Env paintEnv = CellWorld.Env.Air;

	private IntPair GetPointedCellPosition(Transform cam)
	{
		if (!cam)
		{
			return new IntPair(0, 0);
		}
		var fov = Mathf.Deg2Rad * cam.GetComponent<Camera>().fov;
		// Half the visible height on the z = 0 plane for a camera at negative z, from the vertical
		// field of view; fov 60 at z = -10 gives tan(30°)·10 ≈ 5.77.
		var height = Mathf.Tan(fov / 2) * -cam.position.z;
		// Half width follows from the aspect ratio, so the view spans 2·width around the camera x.
		var width = height * cam.GetComponent<Camera>().aspect;

		var left = cam.position.x - width;
		var right = cam.position.x + width;
		float xRatio = Input.mousePosition.x / Screen.width;
		// Linear interpolation across the view by the mouse's screen fraction; a mouse at the
		// screen centre gives xRatio 0.5 and posX equal to the camera x.
		float posX = right * xRatio + (1f - xRatio) * left;

		var top = cam.position.y + height;
		var bottom = cam.position.y - height;
		float yRatio = Input.mousePosition.y / Screen.height;
		float posY = top * yRatio + (1f - yRatio) * bottom;

		// Rounded down, so -0.5 lands in cell -1 and 0.5 in cell 0.
		return new IntPair((int)Mathf.Floor(posX), (int)Mathf.Floor(posY));
	}

	void Update()
	{
		if (!editModeOn)
		{
			if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(editKey))
				editModeOn = true;
			return;
		}

		// The toggle returns on the frame it fires, and GetKeyDown is true for only one frame, so
		// one press cannot both enable and disable editing.
		if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(editKey))
		{
			editModeOn = false;
			if (cursor)
				Destroy(cursor);
			return;
		}

		GameCameraScript cam = GameCameraScript.GetCamera();
		CellWorld world = CellWorld.GetWorld();
		if (cam == null || world == null)
		{
			return;
		}

		if (Input.GetKeyDown(KeyCode.Alpha1))
			paintEnv = CellWorld.Env.Air;
		else if (Input.GetKeyDown(KeyCode.Alpha2))
			paintEnv = CellWorld.Env.Ground;
		else if (Input.GetKeyDown(KeyCode.Alpha3))
			paintEnv = CellWorld.Env.Water;
		else if (Input.GetKeyDown(KeyCode.Alpha4))
			paintEnv = CellWorld.Env.Ice;

		IntPair pos = GetPointedCellPosition(cam.gameObject.transform);

		if (Input.GetMouseButton(0))
		{
			if (cursor)
				Destroy(cursor);
			// Writes only when the env differs, so holding the button over an already painted cell
			// makes no repeated SetEnv calls.
			if (world.GetEnv(pos.x, pos.y) != paintEnv)
				world.SetEnv(pos.x, pos.y, paintEnv);
		}
		else if (Input.GetKey(KeyCode.Space))
		{
			foreach (Player player in world.game.playerList)
			{
				if (player.local)
				{
					Rabbit rabbit = player.rabbit;
					if (rabbit)
					{
						// Paints the cell one unit below the rabbit's position; the int casts
						// truncate toward zero.
						world.SetEnv((int)rabbit.posx, (int)(rabbit.posy - 1.0f), paintEnv);
					}
				}
			}
		}

		else if (Input.GetKeyDown(KeyCode.P))
		{
		}
		else if (Input.GetKeyDown(KeyCode.S) && Input.GetKey(KeyCode.LeftControl))
		{
			world.WorldToFile();
		}
		else
		{
			if (cursor)
				Destroy(cursor);
			// Air has no prefab, so with Air selected the cursor is removed and nothing is shown.
			GameObject prefab = null;
			if (paintEnv == CellWorld.Env.Ground)
				prefab = world.cellGroundPrefab;
			if (paintEnv == CellWorld.Env.Ice)
				prefab = world.cellIcePrefab;
			if (paintEnv == CellWorld.Env.Water)
				prefab = world.cellWaterPrefab;
			if (prefab)
			{
				// The +0.5 offsets centre the preview in the floored cell.
				cursor = (GameObject)Instantiate(prefab, new Vector3(pos.x + 0.5f, pos.y + 0.5f, 0.0f), Quaternion.identity);
			}
		}
	}
}
