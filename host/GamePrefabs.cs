// The game's prefabs (shared/game-map.md §2.6, §2.7): the players, the rabbit and its effects, the four season
// worlds with their cells, pads, teleports and carrot, and the inputs. Each is built once, kept out of the scene,
// and built again if it was destroyed.
using System;
using System.Collections.Generic;
using UnityEngine;

static class GamePrefabs
{
	/// <summary>
	/// Every prefab built here and in HudBuilder shares this one name-keyed table, so a key names a
	/// single object across the program. Fx("Cell_Ground") returns the same ground cell to all four
	/// worlds. Asking for a key with a type other than the one first stored fails at the cast in
	/// Cached.
	/// </summary>
	static readonly Dictionary<string, UnityEngine.Object> cache = new Dictionary<string, UnityEngine.Object>();

	/// <summary>The prefab of that name, built on first use (or after it was destroyed).</summary>
	public static T Cached<T>(string key, Func<T> build) where T : UnityEngine.Object
	{
		// The bare "o" uses UnityEngine.Object's truth test, which is false for a destroyed
		// object. A destroyed entry therefore falls through, is rebuilt and overwrites the stale
		// one. A live hit returns without calling build.
		if (cache.TryGetValue(key, out UnityEngine.Object o) && o) return (T)o;
		// The builder runs only on a miss. Builders may call Cached again for their own parts,
		// since those inner entries are stored before this outer one. What is kept and returned is
		// Make.Prefab's result, not the raw built object.
		T made = Make.Prefab(build());
		cache[key] = made;
		return made;
	}

	// ---- players and rabbit ----

	public static Player PlayerPrefab() { return Cached("Player", () => Make.Add<Player>("Player")); }

	/// <summary>Bots: Deathmatch and Survival cast this prefab to PlayerAI.</summary>
	public static Player PlayerAIPrefab() { return Cached<Player>("PlayerAI", () => Make.Add<PlayerAI>("PlayerAI")); }

	/// <summary>
	/// Unlike NewRabbit, this one is cached. It is the only rabbit marked colliding and solid;
	/// rabbits from NewRabbit keep their defaults.
	/// </summary>
	public static Rabbit RabbitPrefab()
	{
		return Cached("Rabbit", () =>
		{
			Rabbit r = NewRabbit();
			r.colliding = true;
			r.solid = true;
			return r;
		});
	}

	/// <summary>A rabbit (the game's, and the menu's): its model, sounds, effects, guts, halos and decorations.</summary>
	public static Rabbit NewRabbit()
	{
		// NewRabbit itself builds a fresh rabbit on every call, with fresh sound children. Its
		// effects and guts go through Cached, so every rabbit shares the same effect prefabs.
		Rabbit r = Make.Add<Rabbit>("Rabbit");
		r.size = new Vector2(0.8f, 0.8f);
		// The hierarchy is Rabbit, then RabbitModel carrying the "run" Animation, then RabbitMesh
		// carrying the Renderer.
		r.animatedModel = Make.Obj("RabbitModel", r.transform);
		r.animatedModel.AddComponent<Animation>().clip = "run";
		r.displayModel = Make.Obj("RabbitMesh", r.animatedModel.transform);
		r.displayModel.AddComponent<Renderer>();
		Transform t = r.transform;
		r.audioGroundHit = Sound("Sound_GroundHit", t);
		r.audioJump = Sound("Sound_Jump", t);
		r.audioJump2 = Sound("Sound_Jump2", t);
		r.audioCarrotCapture = Sound("Sound_CarrotCapture", t);
		r.audioSwim = Sound("Sound_Swim", t);
		r.audioLeaveWater = Sound("Sound_LeaveWater", t);
		r.audioJumpPad = Sound("Sound_JumpPad", t);
		r.audioTeleport = Sound("Sound_Teleport", t);
		r.audioSplash = Sound("Sound_Splash", t);
		// Both marks use the Arrows builder but have their own keys, so they are two separate
		// prefabs with the same parts. The method group resolves to the Action<GameObject>
		// overload, not the input Arrows.
		r.localSpawnFXPrefab = Fx("LocalSpawnFX", Arrows);
		r.localTeleportFXPrefab = Fx("LocalTeleportFX", Arrows);
		r.goreSplashPrefab = Fx("GoreSplash", go => { go.AddComponent<ParticleEmitter>(); Make.Sprite(go, "Blood").playAnimOnStart = true; });
		r.nogoreSplashPrefab = Fx("NoGoreSplash", go =>
		{
			go.AddComponent<ParticleEmitter>();
			go.AddComponent<ParticleRenderer>();
			Make.Sprite(go, "Stars").playAnimOnStart = true;
		});
		// The three gut lists are kept index-aligned. Index 0 is Gut_Small (size 0.2) with 0.7 and
		// spread (3, 4). Index 1 is Gut_Big (size 0.35) with 0.3 and spread (2, 3). The two
		// probabilities add up to 1.
		r.gutPrefabList.Add(Gut("Gut_Small", 0.2f));
		r.gutPrefabList.Add(Gut("Gut_Big", 0.35f));
		r.gutProbaList.AddRange(new[] { 0.7f, 0.3f });
		r.gutSpreadList.AddRange(new[] { new Vector2(3f, 4f), new Vector2(2f, 3f) });
		// A null builder leaves these effects as a bare object with a Renderer.
		r.leaderHaloPrefab = Fx("LeaderHalo", null);
		r.ownerHaloPrefab = Fx("OwnerHalo", null);
		r.captureHaloPrefab = Fx("CaptureHalo", null);
		r.decorationHaloPrefab = Fx("DecorationHalo", null);
		r.decorationTrailPrefab = Fx("DecorationTrail", null);
		r.decorationStarsPrefab = Fx("DecorationStars", null);
		// Temp gives these effects a TempEntity with a duration of 1.
		r.waterSplashPrefab = Fx("WaterSplash", Temp);
		r.waterRipplePrefab = Fx("WaterRipple", null);
		r.iceHitPrefab = Fx("IceHit", Temp);
		r.groundLeavePrefab = Fx("GroundLeave", Temp);
		r.iceLeavePrefab = Fx("IceLeave", Temp);
		return r;
	}

	/// <summary>The local player's spawn and teleport marks: "Child", "Particles" and four arrows.</summary>
	static void Arrows(GameObject fx)
	{
		// The layout is fx/Child, fx/Particles and fx/rotateArrows/<side>/localTeleportArrow. The
		// four arrow objects share one name and differ only by their side parent.
		Make.Obj("Child", fx.transform).AddComponent<Renderer>();
		GameObject particles = Make.Obj("Particles", fx.transform);
		particles.AddComponent<ParticleEmitter>();
		particles.AddComponent<ParticleRenderer>();
		Transform rotate = Make.Obj("rotateArrows", fx.transform).transform;
		foreach (string side in new[] { "topArrow", "bottomArrow", "leftArrow", "rightArrow" })
			Make.Obj("localTeleportArrow", Make.Obj(side, rotate).transform).AddComponent<Renderer>();
	}

	static RabbitGuts Gut(string name, float size)
	{
		// The size is used only on the first build of a name. A later call with the same name and
		// another size gets the first gut unchanged.
		return Cached(name, () =>
		{
			RabbitGuts g = Make.Add<RabbitGuts>(name);
			g.size = new Vector2(size, size);
			g.bounce = true;
			g.gameObject.AddComponent<Renderer>();
			g.gameObject.AddComponent<Animation>();
			return g;
		});
	}

	/// <summary>An effect with a renderer; extra parts come from the builder.</summary>
	static GameObject Fx(string name, Action<GameObject> parts)
	{
		// The parts builder runs only when the name is missing, so the first caller's builder
		// decides what a shared effect contains.
		return Cached(name, () =>
		{
			GameObject go = Make.Obj(name);
			go.AddComponent<Renderer>();
			parts?.Invoke(go);
			return go;
		});
	}

	static void Temp(GameObject go) { go.AddComponent<TempEntity>().duration = 1f; }

	public static AudioSource Sound(string name, Transform parent)
	{
		// Sounds are never cached: each call adds a new AudioSource child under the given parent.
		// Its clip is a new AudioClip carrying the same name.
		AudioSource s = Make.Add<AudioSource>(name, parent);
		s.clip = new AudioClip { name = name };
		return s;
	}

	// ---- worlds ----

	public static CellWorld Spring() { return World("World_Spring", "Levels/spring", new Color(0.55f, 0.75f, 1f), "SoundLocator_water"); }
	/// <summary>
	/// The extra strings become the ambient sound children of the drawn world, one AudioSource per
	/// name.
	/// </summary>
	public static CellWorld Summer() { return World("World_Summer", "Levels/summer", new Color(0.4f, 0.7f, 1f), "SoundLocator_water_bottom", "SoundLocator_water_top", "SoundLocator_bugs"); }
	public static CellWorld Fall() { return World("World_Fall", "Levels/fall", new Color(0.8f, 0.6f, 0.4f), "SoundLocator_leaves", "SoundLocator_rocks"); }
	public static CellWorld Winter() { return World("World_Winter", "Levels/winter", new Color(0.85f, 0.9f, 1f), "SoundLocator_wind"); }

	/// <summary>A world (a season's, or the menu's) and the drawn world "&lt;name&gt;_Beautiful".</summary>
	public static CellWorld World(string name, string levelPath, Color sky, params string[] sounds)
	{
		// The world is cached by name, so levelPath, sky and sounds count only on the first call
		// for that name. Cells, pads, teleport, spawners, carrot and ground hit use fixed keys and
		// are shared by every world.
		return Cached(name, () =>
		{
			CellWorld w = Make.Add<CellWorld>(name);
			w.gameObject.AddComponent<MapParameters>();
			w.levelPath = levelPath;
			w.cameraClearColor = sky;
			w.cellGroundPrefab = Fx("Cell_Ground", null);
			w.cellWaterPrefab = Fx("Cell_Water", null);
			w.cellIcePrefab = Fx("Cell_Ice", null);
			w.jumpPadPrefab = Pad("JumpPad");
			w.jumpPadLeftPrefab = Pad("JumpPad_Left");
			w.jumpPadRightPrefab = Pad("JumpPad_Right");
			w.teleportPrefab = Teleport();
			w.spawnerPrefab = Fx("Spawner", null);
			w.carrotSpawnerPrefab = Fx("CarrotSpawner", null);
			w.carrotPrefab = CarrotPrefab();
			w.groundHitPrefab = Fx("GroundHit", Temp);
			// Beautiful is not cached itself, but it runs inside this builder. It is therefore
			// built once per world name.
			w.beautifulWorldPrefab = Beautiful(name + "_Beautiful", levelPath, sounds);
			return w;
		});
	}

	/// <summary>
	/// Here T is GameObject: the cache stores the pad's GameObject, not the JumpPadEntity
	/// component.
	/// </summary>
	static GameObject Pad(string name)
	{
		return Cached(name, () =>
		{
			JumpPadEntity pad = Make.Add<JumpPadEntity>(name);
			pad.gameObject.AddComponent<Animation>();
			pad.gameObject.AddComponent<Renderer>();
			return pad.gameObject;
		});
	}

	static GameObject Teleport()
	{
		return Cached("Teleport", () =>
		{
			TeleportEntity t = Make.Add<TeleportEntity>("Teleport");
			t.gameObject.AddComponent<Animation>();
			t.gameObject.AddComponent<Renderer>();
			return t.gameObject;
		});
	}

	public static Carrot CarrotPrefab()
	{
		return Cached("Carrot", () =>
		{
			// The carrot has the same 0.8 by 0.8 size as the rabbit and is colliding but not set
			// solid. CarrotModel starts on the "CARROT_SPAWN" clip.
			Carrot c = Make.Add<Carrot>("Carrot");
			c.size = new Vector2(0.8f, 0.8f);
			c.colliding = true;
			c.carrotModel = Make.Obj("CarrotModel", c.transform);
			c.carrotModel.AddComponent<Renderer>();
			c.carrotModel.AddComponent<Animation>().clip = "CARROT_SPAWN";
			c.carrotHalo = Make.Obj("CarrotHalo", c.transform);
			c.carrotHalo.AddComponent<Renderer>();
			c.audioCarrotSpawn = Sound("Sound_CarrotSpawn", c.transform);
			return c;
		});
	}

	/// <summary>The drawn world: its ambient sound places, and the teleports and jump pads where the level has them
	/// (the scripts find these by their entities to play their animations).</summary>
	static GameObject Beautiful(string name, string levelPath, string[] sounds)
	{
		GameObject go = Make.Obj(name);
		// Each sound name becomes an AudioSource child, added before the level is read, so it
		// exists even without a level.
		foreach (string s in sounds) Sound(s, go.transform);
		TextAsset level = (TextAsset)Resources.Load(levelPath, typeof(TextAsset));
		// Without a level asset the drawn world keeps only its sound children.
		if (level == null) return go;
		// Row 0 of the text is the top of the map.
		string[] rows = level.text.Split('\n');
		for (int r = 0; r < rows.Length; r++)
			for (int x = 0; x < rows[r].Length; x++)
			{
				char c = rows[r][x];
				// Any digit maps to a teleport, '_' to a jump pad, '/' to a left pad and '\\' to a
				// right pad. Every other character, including '\r', is skipped.
				string part = c >= '0' && c <= '9' ? "Teleport" : c == '_' ? "JumpPad" : c == '/' ? "JumpPad_Left" : c == '\\' ? "JumpPad_Right" : null;
				if (part == null) continue;
				// Pieces sit at cell centres with y flipped. For 10 rows, the character at row 0,
				// column 3 lands at (3.5, 9.5) and row 9 lands at y 0.5.
				GameObject piece = Make.Obj(part, go.transform, x + 0.5f, rows.Length - 1 - r + 0.5f);
				// These are plain new objects given entity components, not instances of the cached
				// Pad or Teleport prefabs.
				if (part == "Teleport") piece.AddComponent<TeleportEntity>();
				else piece.AddComponent<JumpPadEntity>();
				piece.AddComponent<Animation>();
				piece.AddComponent<Renderer>();
			}
		return go;
	}

	// ---- inputs ----

	public static InputAbstraction None() { return Cached("Input_None", () => Make.Add<InputAbstraction>("Input_None")); }

	public static InputAbstraction Keyboard(string name, KeyCode left, KeyCode right, KeyCode jump)
	{
		// Cached by name, so the keys given on the first call for a name stay for good.
		return Cached<InputAbstraction>(name, () =>
		{
			InputKeyboard k = Make.Add<InputKeyboard>(name);
			k.keyLeft = left;
			k.keyRight = right;
			k.keyJump = jump;
			return k;
		});
	}

	/// <summary>On-screen arrows: a move band and a jump area along the bottom of the screen (x and widths are
	/// screen fractions), plus keys.</summary>
	public static InputAbstraction Arrows(string name, float moveX, float moveWidth, float jumpX, float jumpWidth, KeyCode left, KeyCode right, KeyCode jump)
	{
		return Cached<InputAbstraction>(name, () =>
		{
			InputTouch3Buttons i = Make.Add<InputTouch3Buttons>(name);
			// Each region is a new child of the input and is not cached. For example, moveX 0 with
			// moveWidth 0.5 covers the left half of the screen.
			i.leftRightRegion = Region("MoveRegion", i.transform, moveX, moveWidth);
			i.jumpRegion = Region("JumpRegion", i.transform, jumpX, jumpWidth);
			i.keyLeft = left;
			i.keyRight = right;
			i.keyJump = jump;
			return i;
		});
	}

	/// <summary>A joystick anywhere in one area and a jump area beside it.</summary>
	public static InputAbstraction Joystick(string name, float moveX, float moveWidth, float jumpX, float jumpWidth)
	{
		return Cached<InputAbstraction>(name, () =>
		{
			// Unlike Arrows, this input takes no keys. Its move area is stored as validRegion.
			InputJoystickJump i = Make.Add<InputJoystickJump>(name);
			i.validRegion = Region("MoveRegion", i.transform, moveX, moveWidth);
			i.jumpRegion = Region("JumpRegion", i.transform, jumpX, jumpWidth);
			return i;
		});
	}

	public static InputAbstraction Network() { return Cached<InputAbstraction>("Input_Network", () => Make.Add<InputNetwork>("Input_Network")); }

	static InputRegion Region(string name, Transform parent, float x, float width)
	{
		InputRegion r = Make.Add<InputRegion>(name, parent);
		r.posx = x;
		// Every region starts at the screen bottom (posy 0) and is 0.45 high, whatever the input.
		r.posy = 0f;
		r.sizex = width;
		r.sizey = 0.45f;
		return r;
	}
}
