using System;
using System.IO;
using GameKit;
using UnityEngine;

namespace Tests
{
	/// <summary>The game as the start builds it: the main scene, then a battle switched to.</summary>
	public static class Battle
	{
		public static string Assets => Path.Combine(AppContext.BaseDirectory, "assets");
		public static BattleController Game => BattleController.Instance;
		public static PlayerController Player => PlayerController.Instance;
		public static Transform UI => Game.uiRoot.transform;

		public static void MainScene()
		{
			Host.Reset();
			World.Setup(Assets);
			Engine.LoadLevel("Main");
			Engine.Run(0.3f);
		}

		/// <summary>Switches to the stage; covered, the screen is wiped when the switch begins.</summary>
		public static void Start(int stage = 1, bool covered = false)
		{
			MainScene();
			if (covered) Wipe.WipeIn(() => { });
			ServiceUtil.Service<LocateService>().SwitchController("BattleController", new Parameter(stage), r => { });
			Engine.Run(0.2f);
			// The stage's pieces start on the frame after the stage is shown.
			Engine.Step(1f / 30f);
		}

		public static GameObject Find(string name) => GameObject.Find(name);
		public static void Contact(string a, string b) => Program.Contact(Find(a), Find(b));
		public static void Contact(GameObject a, GameObject b) => Program.Contact(a, b);
		public static string Number(string path) => UI.Find(path).GetComponent<UISpriteNumber>().number.ToString();
		public static bool Shown(string view) => UI.Find("View/" + view).gameObject.activeSelf;

		public static void Tap()
		{
			Engine.SetTouch(true, 100, 100);
			Engine.Step(1f / 30f);
			Engine.SetTouch(false, 100, 100);
			Engine.Step(1f / 30f);
		}

		/// <summary>Puts the player down at rest on the ground, where the physics would.</summary>
		public static void Land()
		{
			Player.rigidbody2D.velocity = Vector2.zero;
			Player.transform.position = new Vector3(Player.transform.position.x, 2.5f, 0);
			Engine.Step(1f / 30f);
		}
	}
}
