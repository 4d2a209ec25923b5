/*
 * Two checks on shared code. First, JSON.parse must accept empty lists and objects, unquoted keys
 * and values, and Windows line endings with tabs. Second, the game camera, built on idle stage
 * objects, must frame the whole map after Initialize. While it tracks one local player near the
 * left edge, its view must stay inside the map's tracking border. The camera checks turn the
 * camera's distance from the z = 0 plane into visible half-sizes through the field of view.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class JsonSlipTests
{
	[Fact]
	public void EmptyListsAndObjectsAndWindowsLineEndingsParse()
	{
		Hashtable h = JSON.parse("{ list: [], empty: {}, n: 2 }");
		Assert.Empty(JSON.unpack_numlist(h, "list", null, true));
		Assert.Empty((Hashtable)h["empty"]);
		// Numbers come back boxed as float, so the expected value is 2f rather than 2.
		Assert.Equal(2f, h["n"]);

		h = JSON.parse("{\r\n\tname: Bob,\r\n\tready: true\r\n}");
		Assert.Equal("Bob", JSON.unpack_string(h, "name", "", true));
		Assert.True(JSON.unpack_bool(h, "ready", false, true));
	}
}

public class GameCameraSlipTests
{
	[Fact]
	public void OverviewShowsTheWholeMapAndTrackingStaysInsideIt()
	{
		Engine.Reset();
		Engine.Call(TestStage.Idle<Connection>("Connection"), "Awake"); // isPaused asks it
		ActualGame game = TestStage.Idle<ActualGame>("Game");
		game.world = TestStage.Idle<CellWorld>("World"); // 64 x 32 cells of 1
		GameCameraScript cam = TestStage.Idle<GameCameraScript>("Main Camera");
		cam.gameObject.AddComponent<Camera>().fov = 60f;
		// With a 60° vertical field of view, each unit of distance shows tan 30° ≈ 0.577 units
		// above and below the centre; the 800 by 480 screen widens that by 5/3 to about 0.962
		// sideways.
		float halfH = Mathf.Tan(30f * Mathf.Deg2Rad), halfW = halfH * 800f / 480f; // per unit of distance

		cam.Initialize(game);
		Vector3 p = cam.transform.position;
		Assert.True(-p.z * halfH >= 20f - 0.01f, "height " + p); // (5 + 32 + 3) / 2
		Assert.True(-p.z * halfW >= 40f - 0.01f, "width " + p); // (8 + 64 + 8) / 2

		Player me = TestStage.Idle<Player>("Me");
		me.local = true;
		me.deathPosition = new Vector2(2f, 16f);
		game.playerList.Add(me);
		cam.rabbitBorderX = cam.rabbitBorderUp = cam.rabbitBorderDown = 0.2f; // as MapParameters sets them
		cam.SetTrackingModePlayers();
		// Three hundred frames give the camera time to move toward the player and settle.
		for (int i = 0; i < 300; i++)
			Engine.Call(cam, "Update");
		p = cam.transform.position;
		// p.z is negative, so p.x + p.z * halfW is the x of the view's left edge on the map plane.
		Assert.True(p.x + p.z * halfW >= -8f - 0.01f, "left edge " + p); // the map's tracking border
	}
}
