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
	const float Frame = 1f / 30f;
	const string Help = "commands: wait SECONDS | tap | hold SECONDS | back | pause | click PATH METHOD | contact PATH PATH | move PATH X Y | character X Y [GROUP] | quit";

	public static int Main(string[] args)
	{
		string assets = Path.Combine(AppContext.BaseDirectory, "assets");
		string scene = Option(args, "--scene");
		World.Setup(assets, Option(args, "--first") ?? "TitleController");
		Engine.LoadLevel(scene ?? "Main");
		Engine.Step(Frame);
		Console.WriteLine(Help);
		Print();
		string line;
		while ((line = Console.ReadLine()) != null)
		{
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
		return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
	}

	static float Number(string word) { return float.Parse(word, System.Globalization.CultureInfo.InvariantCulture); }

	static GameObject Find(string path)
	{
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
				Engine.SetTouch(true, Screen.width / 2, Screen.height / 2);
				Engine.Step(Frame);
				Engine.SetTouch(false, Screen.width / 2, Screen.height / 2);
				Engine.Step(Frame);
				break;
			case "hold":
				Engine.SetTouch(true, Screen.width / 2, Screen.height / 2);
				Engine.Run(Number(w[1]), Frame);
				Engine.SetTouch(false, Screen.width / 2, Screen.height / 2);
				Engine.Step(Frame);
				break;
			case "back": Engine.PressKey(KeyCode.Escape); Engine.Step(Frame); break;
			case "pause": Engine.Broadcast("OnApplicationPause", true); Engine.Step(Frame); break;
			case "click":
				UIButtonAnimation button = Find(w[1]).GetComponent<UIButtonAnimation>();
				if (button != null && !button.isEnabled) throw new InvalidOperationException("button disabled");
				if (!Engine.Click(w[1], w[2])) throw new MissingMethodException(w[1], w[2]);
				Engine.Step(Frame);
				break;
			case "contact": Contact(Find(w[1]), Find(w[2])); Engine.Step(Frame); break;
			case "move":
				GameObject moved = Find(w[1]);
				moved.transform.position = new Vector3(Number(w[2]), Number(w[3]), 0);
				if (moved.rigidbody2D != null) moved.rigidbody2D.velocity = Vector2.zero;
				Engine.Step(Frame);
				break;
			case "character": Character(assets, new Vector2(Number(w[1]), Number(w[2])), w.Length > 3 ? w[3] : "idle"); Engine.Step(Frame); break;
			default: Console.WriteLine(Help); break;
		}
	}

	/// <summary>Both objects get the contact: a trigger's enter when either collider is a trigger, else a collision's.</summary>
	public static void Contact(GameObject a, GameObject b)
	{
		Collider2D ca = a.GetComponent<Collider2D>(), cb = b.GetComponent<Collider2D>();
		if (ca.isTrigger || cb.isTrigger)
		{
			a.SendMessage("OnTriggerEnter2D", cb);
			if (b) b.SendMessage("OnTriggerEnter2D", ca);
		}
		else
		{
			a.SendMessage("OnCollisionEnter2D", new Collision2D(cb));
			if (b) b.SendMessage("OnCollisionEnter2D", new Collision2D(ca));
		}
	}

	/// <summary>The placeholder character on a canvas, playing the first motion of the group.</summary>
	public static GameObject Character(string assets, Vector2 position, string group)
	{
		var setting = Live2DUtil.CreateModelSetting(new ModelSettingJson(File.ReadAllText(Path.Combine(assets, "character/character.model.json"))));
		GameObject canvas = Live2DUtil.CreateLive2DCanvas(position);
		LAppModel model = canvas.GetComponent<LAppModel>();
		model.SetModelSetting(setting);
		model.StartMotion(group, 0);
		return canvas;
	}

	static void Print()
	{
		var shown = new List<string>();
		foreach (string name in World.Controllers)
		{
			GameObject go = GameObject.Find(name);
			if (go == null) continue;
			Controller c = go.GetComponent<Controller>();
			Transform count = go.transform.Find("UIRoot/Count");
			shown.Add(name + (c.uiRoot != null && c.uiRoot.gameObject.activeInHierarchy ? " (UI shown)" : "")
				+ (count != null && count.GetComponent<UILabel>().text != "" ? " count " + count.GetComponent<UILabel>().text : ""));
		}
		Console.WriteLine(string.Format("[{0:F2}s] controllers: {1}", Time.time, shown.Count == 0 ? "none" : string.Join(", ", shown)));
		BattleController battle = BattleController.Instance;
		if (battle != null && battle.gameObject.activeInHierarchy && battle.uiRoot != null)
		{
			Transform ui = battle.uiRoot.transform;
			string number(string path) { Transform t = ui.Find(path); return t == null ? "-" : t.GetComponent<UISpriteNumber>().number.ToString(); }
			var views = ui.Find("View").Cast<Transform>().Where(v => v.gameObject.activeSelf).Select(v => v.name).ToList();
			PlayerController p = PlayerController.Instance;
			string player = p == null ? "none" : p.transform.position + " moving " + p.rigidbody2D.velocity;
			Console.WriteLine(string.Format("  battle: {0}  score {1}  time {2}  highscore {3}  player {4}  environment {5}",
				battle.State, number("Dashboard/ScoreFrame/ScoreNumber"), number("Dashboard/TimeFrame/TimeNumber"),
				battle.Score.GetHighscore(), player, battle.Environment));
			Console.WriteLine("  views: " + (views.Count == 0 ? "none" : string.Join(", ", views)) + (IMobileSdkAdsUnityPlugin.IMobile.IconsShown ? "  (ad icons shown)" : "") + (Wipe.IsCovered ? "  (wiped)" : ""));
			if (views.Contains("Clear"))
				Console.WriteLine(string.Format("  clear: score {0}  time {1}  highscore {2}  new record {3}", number("View/Clear/ScoreNumber"), number("View/Clear/TimeNumber"),
					number("View/Clear/HighscoreNumber"), ui.Find("View/Clear/NewIcon").gameObject.activeSelf));
		}
		if (Graphics.Drawn.Count > 0)
			Console.WriteLine(string.Format("  drawn: {0} batches, {1} vertices", Graphics.Drawn.Count, Graphics.Drawn.Sum(d => d.vertices.Length)));
		Graphics.Drawn.Clear();
		foreach (string log in Engine.Log) Console.WriteLine("  log: " + log);
		Engine.Log.Clear();
	}
}
