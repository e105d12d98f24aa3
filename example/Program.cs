/*
 * Drives the game from a console. Main sets up the world, loads the main scene (or the scene given
 * by --scene), steps one frame and then reads commands line by line. Run dispatches each command:
 * it feeds input, moves objects or calls into components, and usually steps one frame afterwards.
 * Print then reports the active controllers, the battle's state, the draw batches and the engine
 * log. Print clears the batches and the log every time, so each report covers only what happened
 * since the previous one. A failing command prints its error and the loop goes on; quit or the end
 * of input stops it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameKit;
using live2d;
using UnityEngine;

/// <summary>
/// The start: a console host that does the engine's part and no more. It opens the main scene
/// (or, with --scene NAME, one scene alone, as opening it in the editor does), runs frames and
/// reads commands from standard input, one a line; after each it prints what a screen would show
/// and what the code logged.
/// </summary>
public static class Program
{
	/// <summary>
	/// The time step for every frame the host advances, which is 30 frames per second.
	/// </summary>
	const float Frame = 1f / 30f;
	const string Help = "commands: wait SECONDS | tap | hold SECONDS | back | pause | click PATH METHOD | contact PATH PATH | move PATH X Y | character X Y [GROUP] | scenario N | prefab NAME | blink SECONDS|stop | quit";
	/// <summary>
	/// Holds the recording count Print has already reported, so a playback is announced only when
	/// Everyplay's count grows.
	/// </summary>
	static int videosPlayed;

	/// <summary>A paragraph of the scenario command: its number.</summary>
	class Page : Paragraph { public int Number; }

	public static int Main(string[] args)
	{
		string assets = Path.Combine(AppContext.BaseDirectory, "assets");
		string scene = Option(args, "--scene");
		// --first chooses the controller the main scene starts; without it the title comes first.
		World.Setup(assets, Option(args, "--first") ?? "TitleController");
		Engine.LoadLevel(scene ?? "Main");
		Engine.Step(Frame);
		Console.WriteLine(Help);
		Print();
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			// Empty entries are dropped, so runs of spaces don't create words and a blank line is
			// skipped.
			string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) continue;
			if (words[0] == "quit") break;
			Console.WriteLine("> " + line);
			try { Run(words, assets); }
			catch (Exception e) { Console.WriteLine("error: " + (e.InnerException ?? e).Message); }
			Print();
		}
		return 0;
	}

	static string Option(string[] args, string name)
	{
		int i = Array.IndexOf(args, name);
		// The option's value is the argument after it; an absent option, or one given last with no
		// value, yields null.
		return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
	}

	/// <summary>
	/// The invariant culture makes "0.5" parse the same way on any machine locale.
	/// </summary>
	static float Number(string word) { return float.Parse(word, System.Globalization.CultureInfo.InvariantCulture); }

	static GameObject Find(string path)
	{
		// GameObject.Find sees only active objects, so an inactive or missing target stops the
		// command here with a named error.
		GameObject go = GameObject.Find(path);
		if (go == null) throw new ArgumentException("no active object " + path);
		return go;
	}

	static void Run(string[] w, string assets)
	{
		switch (w[0])
		{
			case "wait": Engine.Run(Number(w[1]), Frame); break;
			case "tap":
				// A tap presses the screen centre for one frame and releases it on the next, so a
				// check for a press in the current frame sees it once.
				Engine.SetTouch(true, Screen.width / 2, Screen.height / 2);
				Engine.Step(Frame);
				Engine.SetTouch(false, Screen.width / 2, Screen.height / 2);
				Engine.Step(Frame);
				break;
			case "hold":
				// The touch stays down for every frame of the given seconds, then one frame with
				// it released follows.
				Engine.SetTouch(true, Screen.width / 2, Screen.height / 2);
				Engine.Run(Number(w[1]), Frame);
				Engine.SetTouch(false, Screen.width / 2, Screen.height / 2);
				Engine.Step(Frame);
				break;
			case "back": Engine.PressKey(KeyCode.Escape); Engine.Step(Frame); break;
			// Sends OnApplicationPause with true, as a platform does when the app goes to the
			// background.
			case "pause": Engine.Broadcast("OnApplicationPause", true); Engine.Step(Frame); break;
			case "click":
				UIButton button = Find(w[1]).GetComponent<UIButton>();
				// A disabled button refuses the click; an object without a UIButton is clicked
				// anyway.
				if (button != null && !button.isEnabled) throw new InvalidOperationException("button disabled");
				// When Engine.Click cannot find or call the method on the object, the command
				// fails as a missing method.
				if (!Engine.Click(w[1], w[2])) throw new MissingMethodException(w[1], w[2]);
				Engine.Step(Frame);
				break;
			case "contact": Contact(Find(w[1]), Find(w[2])); Engine.Step(Frame); break;
			case "move":
				GameObject moved = Find(w[1]);
				moved.transform.position = new Vector3(Number(w[2]), Number(w[3]), 0);
				// Clearing the velocity stops the body from carrying its old motion into the new
				// spot.
				if (moved.rigidbody2D != null) moved.rigidbody2D.velocity = Vector2.zero;
				Engine.Step(Frame);
				break;
			// Without a fourth word, the motion group is "idle".
			case "character": Character(assets, new Vector2(Number(w[1]), Number(w[2])), w.Length > 3 ? w[3] : "idle"); Engine.Step(Frame); break;
			// No frame is stepped, because the scenario service is called directly and prints its
			// own results.
			case "scenario": Scenario(int.Parse(w[1])); break;
			case "prefab":
				GameObject prefab = ServiceUtil.Service<GKUIPrefabService>().GKUIPrefab(w[1]);
				Console.WriteLine(prefab == null ? "  no prefab named " + w[1] : "  prefab " + prefab.name);
				break;
			case "blink":
				BlinkLabelFunction blink = UnityEngine.Object.FindObjectOfType<BlinkLabelFunction>();
				if (blink == null) throw new InvalidOperationException("no label to blink");
				// Any word other than "stop" is parsed as the number passed to StartAnimating.
				if (w[1] == "stop") blink.StopAnimating(); else blink.StartAnimating(Number(w[1]));
				Engine.Step(Frame);
				break;
			default: Console.WriteLine(Help); break;
		}
	}

	/// <summary>Both objects get the contact: a trigger's enter when either collider is a trigger, else a collision's.
	/// A disabled collider or an inactive object makes no contact.</summary>
	public static void Contact(GameObject a, GameObject b)
	{
		Collider2D ca = a.GetComponent<Collider2D>(), cb = b.GetComponent<Collider2D>();
		// If either side is off, neither object receives the contact.
		if (!ca.enabled || !cb.enabled || !a.activeInHierarchy || !b.activeInHierarchy)
		{
			Console.WriteLine("  no contact: a collider is off");
			return;
		}
		if (ca.isTrigger || cb.isTrigger)
		{
			a.SendMessage("OnTriggerEnter2D", cb);
			// b is tested again because a's handler may have destroyed it, and UnityEngine.Object
			// turns false once its object is destroyed.
			if (b) b.SendMessage("OnTriggerEnter2D", ca);
		}
		else
		{
			// Each side receives a Collision2D that names the other side's collider.
			a.SendMessage("OnCollisionEnter2D", new Collision2D(cb));
			if (b) b.SendMessage("OnCollisionEnter2D", new Collision2D(ca));
		}
	}

	/// <summary>The placeholder character on a canvas, playing the first motion of the group.</summary>
	public static GameObject Character(string assets, Vector2 position, string group)
	{
		// The model setting is read from character/character.model.json under the assets folder; a
		// new canvas at the given position gets it, and its LAppModel starts motion 0 of the
		// group.
		var setting = Live2DUtil.CreateModelSetting(new ModelSettingJson(File.ReadAllText(Path.Combine(assets, "character/character.model.json"))));
		GameObject canvas = Live2DUtil.CreateLive2DCanvas(position);
		LAppModel model = canvas.GetComponent<LAppModel>();
		model.SetModelSetting(setting);
		model.StartMotion(group, 0);
		return canvas;
	}

	/// <summary>The scenario service with N paragraphs, stepped to the end and past it, then back and past the start.</summary>
	static void Scenario(int count)
	{
		ScenarioService scenario = ServiceUtil.Service<ScenarioService>();
		// Paragraphs are numbered from 1 to count, so each printed line shows which one came back.
		scenario.Initialize(Enumerable.Range(1, count).Select(n => (Paragraph)new Page { Number = n }).ToList());
		// There is one more step forward than there are paragraphs, so the last step goes past the
		// end; with 3 paragraphs, Next is called four times and Previous three times.
		for (int i = 0; i <= count; i++) Console.WriteLine("  next: " + Show(scenario.NextParagraph()));
		for (int i = 0; i < count; i++) Console.WriteLine("  previous: " + Show(scenario.PreviousParagraph()));
	}
	static string Show(Paragraph p)
	{
		return p == null ? "none" : string.Format("paragraph {0}  first {1}  last {2}", ((Page)p).Number, p.IsFirst, p.IsLast);
	}

	static void Print()
	{
		var shown = new List<string>();
		// A controller whose object is inactive or absent is left out, since GameObject.Find skips
		// it.
		foreach (string name in World.Controllers)
		{
			GameObject go = GameObject.Find(name);
			if (go == null) continue;
			Controller c = go.GetComponent<Controller>();
			// The Count text is shown whenever it is non-empty, even with the UI hidden, while the
			// Label text is shown only while the UI is visible.
			Transform count = go.transform.Find("UIRoot/Count"), label = go.transform.Find("UIRoot/Label");
			bool ui = c.uiRoot != null && c.uiRoot.gameObject.activeInHierarchy;
			shown.Add(name + (ui ? " (UI shown)" : "")
				+ (count != null && count.GetComponent<UILabel>().text != "" ? " count " + count.GetComponent<UILabel>().text : "")
				+ (ui && label != null ? " label \"" + label.GetComponent<UILabel>().text + "\"" : ""));
		}
		// Time is printed to two decimals, and "(wiped)" is added while Wipe reports the screen
		// covered.
		Console.WriteLine(string.Format("[{0:F2}s] controllers: {1}{2}", Time.time, shown.Count == 0 ? "none" : string.Join(", ", shown), Wipe.IsCovered ? "  (wiped)" : ""));
		BattleController battle = BattleController.Instance;
		// The battle details need the battle controller's object to be active and its UI root to
		// be set.
		if (battle != null && battle.gameObject.activeInHierarchy && battle.uiRoot != null)
		{
			Transform ui = battle.uiRoot.transform;
			// A number object that is absent prints as a dash.
			string number(string path) { Transform t = ui.Find(path); return t == null ? "-" : t.GetComponent<UISpriteNumber>().number.ToString(); }
			// Views are listed by their own active flag, regardless of their parents.
			var views = ui.Find("View").Cast<Transform>().Where(v => v.gameObject.activeSelf).Select(v => v.name).ToList();
			PlayerController p = PlayerController.Instance;
			// Describes the player by position, velocity, grown state, the double-jump mark when
			// it is visible and each carried object's name.
			string player = p == null ? "none" : p.transform.position + " moving " + p.rigidbody2D.velocity + (p.isGrowing() ? " grown" : "")
				+ (p.transform.Find("Sprite/DoubleJump").gameObject.activeSelf ? " double-jump mark" : "")
				+ string.Concat(p.GetComponentsInChildren<CarryingObjectController>().Select(o => " carrying " + o.name));
			Console.WriteLine(string.Format("  battle: {0}  score {1}  time {2}  highscore {3}  player {4}  environment {5}",
				battle.State, number("Dashboard/ScoreFrame/ScoreNumber"), number("Dashboard/TimeFrame/TimeNumber"),
				battle.Score.GetHighscore(), player, battle.Environment));
			Console.WriteLine("  views: " + (views.Count == 0 ? "none" : string.Join(", ", views)) + (IMobileSdkAdsUnityPlugin.IMobile.IconsShown ? "  (ad icons shown)" : ""));
			GhostController ghost = UnityEngine.Object.FindObjectOfType<GhostController>();
			if (ghost != null) Console.WriteLine("  ghost at " + (Vector2)ghost.transform.position);
			// Reports the camera x positions, the cloud count and the sky's sprite and tint.
			Transform root = battle.transform.Find("Root"), background = root.Find("Background");
			SpriteRenderer sky = root.Find("Sky/Sprite").GetComponent<SpriteRenderer>();
			Console.WriteLine(string.Format("  cameras: main x {0:F2}  background x {1:F2}, {2} clouds  sky {3} {4}", root.Find("MainCamera").position.x,
				background.position.x, root.Find("Clouds").childCount, sky.sprite == null ? "none" : sky.sprite.name, sky.color));
			// The clear view's numbers and new-record icon are printed only while that view is
			// active.
			if (views.Contains("Clear"))
				Console.WriteLine(string.Format("  clear: score {0}  time {1}  highscore {2}  new record {3}", number("View/Clear/ScoreNumber"), number("View/Clear/TimeNumber"),
					number("View/Clear/HighscoreNumber"), ui.Find("View/Clear/NewIcon").gameObject.activeSelf));
		}
		// A playback is announced once per increase in the count, and the new count is then
		// remembered.
		if (Everyplay.PlayedRecordings > videosPlayed) Console.WriteLine("  video: the last recording plays");
		videosPlayed = Everyplay.PlayedRecordings;
		if (Graphics.Drawn.Count > 0)
			Console.WriteLine(string.Format("  drawn: {0} batches, {1} vertices", Graphics.Drawn.Count, Graphics.Drawn.Sum(d => d.vertices.Length)));
		// Draw batches and log lines are cleared after printing, so each command reports only its
		// own.
		Graphics.Drawn.Clear();
		foreach (string log in Engine.Log) Console.WriteLine("  log: " + log);
		Engine.Log.Clear();
	}
}
