/*
 * Builds the game world the console host runs against. Setup resets the engine, registers the
 * physics layers, points resources at the assets folder and gives each run a fresh persistent-data
 * folder. It then builds the prefabs and registers a builder for each scene by name. Scene
 * builders create their objects through Build, which keeps each object inactive while its
 * components and fields are set, so it wakes already configured. Prefabs runs before the services
 * asset is made, because the services object takes the UI prefab that Prefabs stores.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameKit;
using Map2D;
using UnityEngine;

/// <summary>
/// The engine's part of the game: the main scene, the scenes the code loads by name and the
/// prefabs it loads or is given, as placeholders with the components and children the code
/// finds (no art), and the assets folder as the resources.
/// </summary>
public static class World
{
	/// <summary>
	/// The two lists run in the same order, each controller next to the scene with the same stem.
	/// LocateService gets copies of both, and Print walks Controllers to report which ones are
	/// active.
	/// </summary>
	public static readonly string[] Controllers = { "SplashController", "TitleController", "BattleController", "TestScene1Controller", "TestScene2Controller", "TestScene3Controller" };
	public static readonly string[] Scenes = { "Splash", "Title", "Battle", "TestScene1", "TestScene2", "TestScene3" };
	/// <summary>
	/// Layer i is registered as 8 + i, so Player is 8 and Background is 15.
	/// </summary>
	static readonly string[] Layers = { "Player", "Enemy", "Ghost", "Item", "CarryObject", "BreakableBlock", "Ground", "Background" };
	static GameObject servicesPrefab, uiPrefab;

	/// <summary>Registers everything; the first controller is the one the main scene starts.</summary>
	public static void Setup(string assets, string firstController = "TitleController")
	{
		Engine.Reset();
		// Numbering from 8 leaves layers 0 to 7 to the engine's built-in layers.
		for (int i = 0; i < Layers.Length; i++) Engine.AddLayer(Layers[i], 8 + i);
		Engine.SetResourcesFolder(assets);
		// A new folder on every run means the gamedata.json that Data reads and writes never
		// carries over from an earlier run.
		Engine.SetPersistentDataPath(Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N")));
		Directory.CreateDirectory(Application.persistentDataPath);
		Prefabs(assets);
		// The services object is also kept as an asset, so every controller can be given it as its
		// servicesPrefab.
		servicesPrefab = Engine.Asset(() => Services(firstController));
		// The main scene holds the services with the chosen first controller, plus the two test
		// services.
		Engine.RegisterScene("Main", () =>
		{
			Services(firstController);
			Build("TestLocateService", null, go => go.AddComponent<TestLocateService>());
			Build("TestTaskChainService", null, go => go.AddComponent<TestTaskChainService>());
		});
		Engine.RegisterScene("Splash", () => Simple<SplashController>("SplashController"));
		Engine.RegisterScene("Title", () => Simple<TitleController>("TitleController", "TAP TO START"));
		Engine.RegisterScene("Battle", Battle);
		for (int n = 1; n <= 3; n++)
		{
			// The loop variable is copied so each lambda captures its own scene number instead of
			// the loop's final value.
			int scene = n;
			Engine.RegisterScene("TestScene" + n, () => TestScene(scene));
		}
	}

	// ---- helpers -----------------------------------------------------------------------------
	public static GameObject Obj(string name, GameObject parent = null, string layer = null, string tag = null)
	{
		var go = new GameObject(name);
		if (parent != null) go.transform.parent = parent.transform;
		if (layer != null) go.layer = LayerMask.NameToLayer(layer);
		if (tag != null) go.tag = tag;
		return go;
	}
	/// <summary>
	/// Each (field, value) pair is written by name through Engine.Set, so private serialized fields
	/// can be filled the way an inspector fills them.
	/// </summary>
	public static T Add<T>(GameObject go, params (string field, object value)[] fields) where T : Component
	{
		T c = go.AddComponent<T>();
		foreach (var (field, value) in fields) Engine.Set(c, field, value);
		return c;
	}
	/// <summary>An object of a scene, set up before it wakes, as a scene file makes it.</summary>
	public static GameObject Build(string name, GameObject parent, Action<GameObject> setup)
	{
		GameObject go = Obj(name, parent);
		// While the object is inactive, its components' Awake and OnEnable wait; they run when the
		// object is activated, after setup has filled their fields.
		go.SetActive(false);
		setup(go);
		go.SetActive(true);
		return go;
	}
	static GameObject Inactive(GameObject go) { go.SetActive(false); return go; }
	/// <summary>
	/// A box is a trigger unless trigger is false; solid things such as ground pieces pass false.
	/// </summary>
	static GameObject Box(GameObject go, bool trigger = true)
	{
		Add<BoxCollider2D>(go, ("isTrigger", trigger));
		return go;
	}
	static GameObject Body(GameObject go) { go.AddComponent<Rigidbody2D>(); return go; }
	static GameObject Prefab(string path, Func<GameObject> build) { return Engine.Prefab(path, build); }
	static GameObject Asset(Func<GameObject> build) { return Engine.Asset(build); }
	static GameObject Button(GameObject parent, string name) { GameObject b = Obj(name, parent); b.AddComponent<UIButtonAnimation>(); return b; }

	// ---- scenes ------------------------------------------------------------------------------
	static GameObject Services(string first)
	{
		return Build("Services", null, go =>
		{
			// LocateService gets fresh copies of both name lists, the chosen first controller and
			// the main scene's name.
			Add<LocateService>(go, ("controllerNameList", new List<string>(Controllers)), ("sceneNameList", new List<string>(Scenes)),
				("firstController", first), ("mainScene", "Main"));
			go.AddComponent<TaskChainService>();
			go.AddComponent<ScenarioService>();
			// The battle UI prefab is the only entry, so the prefab command can find only that
			// one.
			Add<GKUIPrefabService>(go, ("GKUIPrefabs", new List<GameObject> { uiPrefab }));
		});
	}

	/// <summary>A controller with a start button and, if given, a label that can blink.</summary>
	static GameObject Simple<T>(string name, string label = null) where T : Controller
	{
		return Build(name, null, go =>
		{
			GameObject ui = Obj("UIRoot", go);
			Button(ui, "Start");
			// The label is also built inactive first, so its BlinkLabelFunction wakes with the
			// text already set.
			if (label != null) Build("Label", ui, l => { l.AddComponent<UILabel>().text = label; l.AddComponent<BlinkLabelFunction>(); });
			// uiRoot and servicesPrefab are set inside the setup, before the controller wakes.
			Add<T>(go, ("uiRoot", ui.AddComponent<UIRoot>()), ("servicesPrefab", servicesPrefab));
		});
	}

	static void TestScene(int n)
	{
		Build("TestScene" + n + "Controller", null, go =>
		{
			GameObject ui = Obj("UIRoot", go);
			UILabel label = Obj("Count", ui).AddComponent<UILabel>();
			// The test controller type is found by its name in the GameKit assembly.
			Component c = go.AddComponent(Type.GetType("TestScene" + n + "Controller, GameKit"));
			Engine.Set(c, "uiRoot", ui.AddComponent<UIRoot>());
			Engine.Set(c, "servicesPrefab", servicesPrefab);
			// The Count label is wired as countUpLable only in test scenes 1 and 2.
			if (n != 3) Engine.Set(c, "countUpLable", label);
		});
	}

	static void Battle()
	{
		// The object pool is a separate scene object, built before the battle controller, so its
		// Instance is set before the battle wakes.
		Build("ObjectPool", null, go => go.AddComponent<ObjectPool>());
		Build("BattleController", null, go =>
		{
			GameObject root = Obj("Root", go);
			GameObject clouds = Obj("Clouds", root);
			GameObject background = Obj("Background", root);
			background.AddComponent<Camera>();
			// This one cloud asset is the only prefab the background camera is given.
			var cloud = Asset(() => { GameObject c = Obj("Cloud"); c.AddComponent<SpriteRenderer>(); return c; });
			var backgroundCamera = Add<BackgroundCameraController>(background, ("cloudPrefabs", new[] { cloud }));
			GameObject camera = Obj("MainCamera", root);
			camera.AddComponent<Camera>();
			// The main camera's BattleCamera gets an eyeTargetOffset of 4 and the background
			// camera's controller.
			Add<BattleCamera>(camera, ("eyeTargetOffset", 4f), ("backgroundCamera", backgroundCamera));
			// CameraLink is given the background camera to link to.
			Add<LinkCamera>(Obj("CameraLink", root), ("camera", background.GetComponent<Camera>()));
			GameObject sky = Obj("Sky", root);
			// The sky starts on the sprite named daytime; the evening and night sprites go to its
			// controller, and Print reports which one is shown.
			Obj("Sprite", sky).AddComponent<SpriteRenderer>().sprite = new Sprite { name = "daytime" };
			Add<EnvironmentSpriteController>(sky, ("eveningSprite", new Sprite { name = "evening" }), ("nightSprite", new Sprite { name = "night" }), ("isBackground", true));
			// The battle starts at stage 1, and Player() and Ghost() are called each time the
			// battle scene loads.
			Add<BattleController>(go, ("stageId", 1), ("playerPrefab", Player()), ("ghostPrefab", Ghost()), ("rootView", root), ("servicesPrefab", servicesPrefab));
		});
	}

	// ---- prefabs -----------------------------------------------------------------------------
	static GameObject effect;

	static void Prefabs(string assets)
	{
		effect = Asset(() => Obj("Effect"));
		// Stages 1 to 16 match Data's StageCount; stage 1000 is registered as well.
		for (int n = 1; n <= 16; n++) Stage(n, assets);
		Stage(1000, assets);
		// The UI prefab is kept so that Services can hand it to GKUIPrefabService.
		uiPrefab = Prefab("Battle/Prefabs/UIRoot", UI);
		Prefab("Battle/Stage/StaffrollCloud", () => Obj("StaffrollCloud"));
		Tiles();
	}

	/// <summary>Stage N plays map N if there is one, else one of the first two maps.</summary>
	static void Stage(int n, string assets)
	{
		string file = Path.Combine(assets, "Battle/Maps/Stage" + n + ".tmx");
		// A missing map falls back by alternating between the first two: stage 3 uses Stage1,
		// stage 4 uses Stage2, and stage 1000 uses Stage2, since 999 % 2 + 1 = 2.
		if (!File.Exists(file)) file = Path.Combine(assets, "Battle/Maps/Stage" + ((n - 1) % 2 + 1) + ".tmx");
		// The map file is read here, when the stage is registered, not when its prefab is built.
		var xml = new TextAsset(File.ReadAllText(file));
		Prefab("Battle/Prefabs/Stage" + n, () =>
		{
			GameObject stage = Obj("Stage" + n);
			// TileMap gets the map, the folder its tile prefabs load from and a tile size of 1.
			Add<TileMap>(stage, ("tileXml", xml), ("tileFolder", "Battle/Tiles/"), ("tileSize", 1f));
			return stage;
		});
	}

	static GameObject Player()
	{
		return Asset(() =>
		{
			// The player's box is solid rather than a trigger.
			GameObject p = Box(Body(Obj("Player", null, "Player")), false);
			// The ground sensor sits half a unit below the player's centre, with radius 0 and the
			// Ground and BreakableBlock layers as its targets.
			Add<GroundSensor>(Obj("GroundSensor", p), ("radius", 0f), ("TargetLayerNames", new[] { "Ground", "BreakableBlock" })).transform.localPosition = new Vector3(0, -0.5f, 0);
			GameObject sprite = Obj("Sprite", p);
			sprite.AddComponent<Animator>();
			// The DoubleJump mark starts hidden, and Print reports it only once it is shown.
			Inactive(Obj("DoubleJump", sprite));
			Add<BlockBreakerController>(p, ("isAvailable", false));
			Add<PlayerController>(p, ("growDurationTime", 5f), ("movingForce", 10f), ("maxVeocityX", 6f),
				("footParticlePrefab", effect), ("jumpEffectPrefab", effect), ("powerUpEffectPrefab", effect));
			return p;
		});
	}

	static GameObject Ghost()
	{
		return Asset(() =>
		{
			// The ghost has a rigid body and a trigger box, and DestroyAnimation lets it play its
			// way out.
			GameObject g = Box(Body(Obj("Ghost", null, "Ghost")));
			Obj("Sprite", g).AddComponent<Animator>();
			Add<GhostController>(g, ("force", 5f));
			g.AddComponent<DestroyAnimation>();
			return g;
		});
	}

	static GameObject UI()
	{
		GameObject ui = Obj("UIRoot");
		UIRoot root = ui.AddComponent<UIRoot>();
		GameObject dashboard = Obj("Dashboard", ui);
		Add<DashboardView>(dashboard, ("uiRoot", root));
		Obj("ScoreNumber", Obj("ScoreFrame", dashboard)).AddComponent<UISpriteNumber>();
		Obj("TimeNumber", Obj("TimeFrame", dashboard)).AddComponent<UISpriteNumber>();
		// The staff roll label starts hidden under the dashboard.
		Inactive(Obj("Staffroll", dashboard)).AddComponent<UILabel>().text = "staff";
		Button(dashboard, "PauseButton");
		Button(dashboard, "RecordButton").AddComponent<EveryplayRecordButton>();
		GameObject view = Obj("View", ui);

		GameObject clear = Inactive(Obj("Clear", view));
		GameObject stars = Obj("Stars", clear);
		for (int i = 0; i < 3; i++) Obj("Star" + i, stars);
		GameObject newIcon = Inactive(Obj("NewIcon", clear));
		newIcon.AddComponent<Animation>();
		// ClearView gets its three numbers, the star row and the hidden new-record icon; Print
		// reads the same children by path.
		Add<ClearView>(clear, ("highscoreNumber", Obj("HighscoreNumber", clear).AddComponent<UISpriteNumber>()),
			("scoreNumber", Obj("ScoreNumber", clear).AddComponent<UISpriteNumber>()),
			("timeNumber", Obj("TimeNumber", clear).AddComponent<UISpriteNumber>()),
			("starArray", stars.AddComponent<UISpriteArray>()), ("newIcon", newIcon));
		GameObject gameover = Inactive(Obj("Gameover", view));
		gameover.AddComponent<GameoverView>();
		// The clear and gameover views share one setup: a panel, an animator handed to BattleVIew,
		// centred-button control and four buttons.
		foreach (GameObject v in new[] { clear, gameover })
		{
			v.AddComponent<UIPanel>();
			Add<BattleVIew>(v, ("animator", v.AddComponent<Animator>()));
			v.AddComponent<MoveButtonsCenterController>();
			// Each button's x is its name's length, so Retry and Video sit at 5, and Home and Next
			// at 4.
			foreach (string b in new[] { "Retry", "Home", "Next", "Video" }) Button(v, b).transform.localPosition = new Vector3(b.Length, 0, 0);
		}
		// The gameover view hides its Next button.
		gameover.transform.Find("Next").gameObject.SetActive(false);
		GameObject pause = Inactive(Obj("Pause", view));
		pause.AddComponent<PauseView>();
		Button(pause, "Resume");
		return ui;
	}

	/// <summary>The pieces the maps place, under Battle/Tiles/.</summary>
	static void Tiles()
	{
		string t = "Battle/Tiles/";
		Prefab(t + "Block", () => Obj("Block"));
		// The breakable block is a solid box on its own layer, the layer the player's ground
		// sensor targets.
		Prefab(t + "BreakableBlock", () => { GameObject b = Box(Obj("BreakableBlock", null, "BreakableBlock"), false); b.AddComponent<DestroyAnimation>(); return b; });
		foreach (string item in new[] { "ScoreItem", "GrowItem", "DoubleJumpItem", "CreateGhostItem", "EnableGhostItem", "DisableGhostItem", "Goal" })
		{
			string name = item;
			// Each item is a trigger on the Item layer, tagged with its own name.
			Prefab(t + name, () => { GameObject i = Box(Obj(name, null, "Item", name)); i.AddComponent<DestroyAnimation>(); return i; });
		}
		Prefab(t + "AchievementItem", () =>
		{
			// The achievement item is tagged AchievementItem and carries a sprite named finished
			// for its controller.
			GameObject a = Box(Obj("AchievementItem", null, "Item", "AchievementItem"));
			a.AddComponent<SpriteRenderer>();
			Add<AchievementItemController>(a, ("finished", new Sprite { name = "finished" }));
			return a;
		});
		Prefab(t + "Enemy", () => { GameObject e = Box(Body(Obj("Enemy", null, "Enemy"))); e.AddComponent<DestroyAnimation>(); return e; });
		// The bullet is an Enemy-layer asset that can be reached only through the canon's shot
		// list.
		var bullet = Asset(() => { GameObject b = Box(Body(Obj("Bullet", null, "Enemy"))); b.AddComponent<BulletController>(); return b; });
		Prefab(t + "Canon", () =>
		{
			GameObject c = Obj("Canon");
			// The canon's shots leave from one unit to its left.
			Obj("ShotLaunchPosition", c).transform.localPosition = new Vector3(-1, 0, 0);
			Obj("Sprite", c).AddComponent<Animator>();
			Add<CanonController>(c, ("shotPrefabs", new[] { bullet }), ("shotEffectPrefab", effect));
			return c;
		});
		// The box is untagged and plain, while the balloon is tagged Balloon and its carried form
		// gets a BalloonController.
		Carry(t, "Box", "Untagged", false);
		Carry(t, "Balloon", "Balloon", true);
		Prefab(t + "Conveyer", () =>
		{
			GameObject c = Box(Obj("Conveyer", null, "Ground"), false);
			Obj("Arrow", c).AddComponent<Animator>();
			Add<ConveyerController>(c, ("velocityX", 2f));
			return c;
		});
		Prefab(t + "Ice", () => { GameObject i = Box(Obj("Ice", null, "Ground"), false); i.AddComponent<IceController>(); i.AddComponent<DestroyAnimation>(); return i; });
		Prefab(t + "Switch", () =>
		{
			GameObject s = Box(Obj("Switch"));
			s.AddComponent<SpriteRenderer>();
			Add<SwitchController>(s, ("onSprite", new Sprite { name = "on" }), ("effectPrefab", effect));
			return s;
		});
		// Only the child Sprite has the solid box and the Ground layer; the parent holds the
		// controller.
		Prefab(t + "MovableBlock", () => { GameObject m = Obj("MovableBlock"); Box(Obj("Sprite", m, "Ground"), false); m.AddComponent<MovableBlockController>(); return m; });
		Prefab(t + "RemovableBlock", () => { GameObject r = Box(Obj("RemovableBlock", null, "Ground"), false); r.AddComponent<RemovableBlockController>(); r.AddComponent<DestroyAnimation>(); return r; });
		Prefab(t + "Warp", () => { GameObject w = Box(Obj("Warp")); Add<WarpController>(w, ("effectPrefab", effect)); return w; });
		Prefab(t + "BoundBall", () => { GameObject b = Box(Obj("BoundBall")); b.AddComponent<Animator>(); b.AddComponent<BoundBallController>(); return b; });
		Prefab(t + "Balance", () => { GameObject b = Box(Obj("Balance", null, "Ground"), false); b.AddComponent<BalanceController>(); return b; });
		Prefab(t + "Weight", () =>
		{
			GameObject w = Box(Body(Obj("Weight", null, "Enemy")));
			// The weight starts with gravity scale 0.
			w.GetComponent<Rigidbody2D>().gravityScale = 0f;
			// The Basement child's solid box starts disabled.
			Box(Obj("Basement", w), false).GetComponent<BoxCollider2D>().enabled = false;
			w.AddComponent<GravityScaleController>();
			w.AddComponent<FellableEnemyController>();
			// The two drags are configured separately: different forces for positive and negative
			// velocity, and an x-only linear drag.
			Add<DoubleLinearDrag>(w, ("ForcePerPositiveVelocity", new Vector2(1, 1)), ("ForcePerNegativeVelocity", new Vector2(2, 2)));
			Add<LinearDrag>(w, ("ForcePerVelocity", new Vector2(0.5f, 0)));
			return w;
		});
	}

	/// <summary>A thing to carry, and the version of it the player holds up.</summary>
	static void Carry(string t, string name, string tag, bool balloon)
	{
		// carried is declared before the lying prefab is made.
		GameObject carried = null;
		GameObject lying = Prefab(t + name, () =>
		{
			GameObject c = Box(Body(Obj(name, null, "CarryObject", tag)), false);
			c.AddComponent<CarryObjectController>();
			c.AddComponent<FellableEnemyController>();
			return c;
		});
		carried = Asset(() =>
		{
			GameObject c = Obj(name + "Carried");
			Add<CarryingObjectController>(c, ("CarryObjectPrefab", lying));
			if (balloon) c.AddComponent<BalloonController>();
			return c;
		});
		// The carried asset is made from the lying prefab, and the lying prefab's controller is
		// then given the carried asset, so each version points to the other.
		lying.GetComponent<CarryObjectController>().CarrinyObjectPrefab = carried;
	}
}
