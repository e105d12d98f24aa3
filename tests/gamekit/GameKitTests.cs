/*
 * Tests for GameKit's scene switching through LocateService, its service lookup cache, scenario
 * paging, task chain timing and a blinking label. Most tests call MainScene first. It resets the
 * engine, registers a builder for each test scene that counts its loads, and then loads "Main",
 * which makes the services object. Each test then moves time with Engine.Run or Engine.Step and
 * clicks buttons by name. It checks the result through GameObject.Find, Engine.Log and the loads
 * counts. The probe field is filled only when the "ProbeScene" builder runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameKit;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>A controller that records what LocateService and the base class call on it.</summary>
	public class ProbeController : Controller
	{
		/// <summary>
		/// Each hook appends its name, and OnLSWillResume also appends its parameter;
		/// RefusedWillResume compares this whole list in order.
		/// </summary>
		public List<string> Calls = new List<string>();
		/// <summary>
		/// Passed straight to the completion callback of OnLSWillResume; setting it false makes the
		/// next switch to this controller be refused.
		/// </summary>
		public bool Accept = true;
		/// <summary>
		/// The completion runs at once, inside the call, with the current Accept value.
		/// </summary>
		public override void OnLSWillResume(object parameterObject, Action<bool> completion) { Calls.Add("WillResume " + parameterObject); completion(Accept); }
		public override void OnLSResume() { Calls.Add("Resume"); }
		public override void OnLSStop() { Calls.Add("Stop"); }
		public override void OnLSDestroy() { Calls.Add("Destroy"); }
		public override void OnPushBack() { Calls.Add("PushBack"); }
	}

	public class GameKitTests
	{
		/// <summary>
		/// Both lists are in the same order: the controller at each index is the one built by the
		/// scene at the same index, and both go to LocateService as controllerNameList and
		/// sceneNameList.
		/// </summary>
		static readonly string[] Controllers = { "TestScene1Controller", "TestScene2Controller", "TestScene3Controller", "Probe" };
		static readonly string[] Scenes = { "TestScene1", "TestScene2", "TestScene3", "ProbeScene" };
		/// <summary>
		/// Counts how many times each registered scene builder has run, keyed by scene name.
		/// </summary>
		Dictionary<string, int> loads = new Dictionary<string, int>();

		/// <summary>
		/// Builds the object named "Services" with LocateService, TaskChainService, ScenarioService
		/// and GKUIPrefabService; LocateService gets its fields as name/value pairs, with "Main"
		/// matching the scene MainScene registers.
		/// </summary>
		static GameObject Services(string first) => World.Build("Services", null, go =>
		{
			World.Add<LocateService>(go, ("controllerNameList", Controllers.ToList()), ("sceneNameList", Scenes.ToList()),
				("firstController", first), ("mainScene", "Main"));
			go.AddComponent<TaskChainService>();
			go.AddComponent<ScenarioService>();
			// A single prefab named "Dialog", which the cache test looks up by that name.
			World.Add<GKUIPrefabService>(go, ("GKUIPrefabs", new List<GameObject> { Engine.Asset(() => new GameObject("Dialog")) }));
		});

		void Register(string scene, Func<GameObject> build)
		{
			// GetValueOrDefault gives 0 on a scene's first load, so the count becomes 1 before the
			// builder runs.
			Engine.RegisterScene(scene, () => { loads[scene] = loads.GetValueOrDefault(scene) + 1; build(); });
		}

		/// <summary>
		/// The root is named "TestScene{n}Controller" and has a UIRoot child holding a "Count"
		/// UILabel, which is the path Shown and the count assertion look for; the controller type
		/// is resolved by name from the GameKit assembly.
		/// </summary>
		GameObject TestScene(int n, GameObject servicesPrefab = null) => World.Build("TestScene" + n + "Controller", null, go =>
		{
			var ui = World.Obj("UIRoot", go);
			var label = World.Obj("Count", ui).AddComponent<UILabel>();
			Component c = go.AddComponent(Type.GetType("TestScene" + n + "Controller, GameKit"));
			Engine.Set(c, "uiRoot", ui.AddComponent<UIRoot>());
			Engine.Set(c, "servicesPrefab", servicesPrefab);
			// The third scene's controller gets no count label, unlike the other two.
			if (n != 3) Engine.Set(c, "countUpLable", label);
		});

		ProbeController probe;

		void MainScene(string first)
		{
			// Resets before anything is registered, so the engine, the service cache and the data
			// instance start empty in every test.
			Host.Reset();
			// Copies i into n so that each closure keeps its own number; capturing i would give
			// every builder the value 4, which i holds after the loop ends.
			for (int i = 1; i <= 3; i++) { int n = i; Register("TestScene" + n, () => TestScene(n)); }
			// Sets probe when the switch to "Probe" loads this scene, so probe is null until then.
			Register("ProbeScene", () => World.Build("Probe", null, go => probe = go.AddComponent<ProbeController>()));
			Engine.RegisterScene("Main", () => { Services(first); World.Build("TestLocateService", null, go => go.AddComponent<TestLocateService>()); });
			Engine.LoadLevel("Main");
		}

		/// <summary>
		/// Needs both the controller object and its UIRoot child to be found; Unity's
		/// GameObject.Find skips inactive objects.
		/// </summary>
		static bool Shown(string controller) => GameObject.Find(controller + "/UIRoot") != null;

		[Fact]
		public void TestScenes_SwitchAmongThreeScenesSharingOneParameter()
		{
			MainScene("TestScene1Controller");
			Engine.Run(0.2f);
			Assert.True(Shown("TestScene1Controller"));
			Assert.True(Engine.Click("TestScene1Controller", "onClickScene2"));
			Engine.Run(0.2f);
			Assert.True(Shown("TestScene2Controller"));
			// The scene that was left can no longer be found by name.
			Assert.Null(GameObject.Find("TestScene1Controller"));
			Assert.Contains("TestScene2Controller : switching success", Engine.Log);
			// Returns to a scene that was already loaded are given 0.1 s here, and first visits
			// 0.2 s.
			Engine.Click("TestScene2Controller", "onClickScene1");
			Engine.Run(0.1f);
			Engine.Click("TestScene1Controller", "onClickScene3");
			Engine.Run(0.2f);
			Engine.Click("TestScene3Controller", "onClickScene1");
			Engine.Run(0.1f);
			Assert.True(Shown("TestScene1Controller"));
			Assert.Null(GameObject.Find("TestScene3Controller"));
			// Two clicks on the first button counted up; each scene was loaded once.
			Assert.Equal("2", GameObject.Find("TestScene1Controller/UIRoot/Count").GetComponent<UILabel>().text);
			Assert.Equal(new[] { 1, 1, 1 }, new[] { loads["TestScene1"], loads["TestScene2"], loads["TestScene3"] });
		}

		[Fact]
		public void SwitchDuringASwitch_IsDropped()
		{
			MainScene("TestScene1Controller");
			Engine.Run(0.2f);
			Engine.Click("TestScene1Controller", "onClickScene2");
			// The second click comes before the first switch has finished, within the same frame.
			Engine.Click("TestScene1Controller", "onClickScene3");
			Engine.Step(0.03f);
			// One 0.03 s step is enough for the refusal to be logged.
			Assert.Contains("isSwitching", Engine.Log);
			Engine.Run(0.2f);
			Assert.True(Shown("TestScene2Controller"));
			// The dropped request never loaded its scene.
			Assert.False(loads.ContainsKey("TestScene3"));
			// Once a switch has ended, its completion may start the next one.
			var service = ServiceUtil.Service<LocateService>();
			// The switch to scene 3 starts only after the earlier switch has ended, and its
			// completion chains a switch back to scene 1; scene 3 is loaded once along the way.
			service.SwitchController("TestScene3Controller", null, r => service.SwitchController("TestScene1Controller", null, r2 => { }));
			Engine.Run(0.3f);
			Assert.True(Shown("TestScene1Controller"));
			Assert.Equal(1, loads["TestScene3"]);
		}

		[Fact]
		public void RefusedWillResume_RollsBack()
		{
			MainScene("TestScene1Controller");
			Engine.Run(0.2f);
			var service = ServiceUtil.Service<LocateService>();
			bool? result = null;
			// The parameter is null, so the probe records "WillResume " with a trailing space,
			// because concatenating null adds an empty string.
			service.SwitchController("Probe", null, r => result = r);
			Engine.Run(0.1f);
			// Loaded and accepted: the first controller stopped and was released.
			Assert.True(result);
			Assert.True(probe.gameObject.activeSelf);
			service.SwitchController("TestScene1Controller", null, r => { });
			Engine.Step(0.03f);
			Assert.True(Shown("TestScene1Controller"));
			// The next OnLSWillResume will complete with false.
			probe.Accept = false;
			service.SwitchController("Probe", "again", r => result = r);
			Engine.Step(0.03f);
			// Refused: nothing else stopped, the refusing controller hidden again.
			Assert.False(result);
			Assert.False(probe.gameObject.activeSelf);
			Assert.True(Shown("TestScene1Controller"));
			// The whole history is on one ProbeController: the accepted resume, Stop and Destroy
			// when scene 1 took over, and then the refused WillResume with no Resume after it.
			Assert.Equal(new[] { "WillResume ", "Resume", "Stop", "Destroy", "WillResume again" }, probe.Calls);
		}

		[Fact]
		public void ControllersOpenedAlone_MakeServicesOnceAndStartThemselves()
		{
			Host.Reset();
			World.Setup(Battle.Assets);
			Engine.LoadLevel("Battle");
			Engine.LoadLevel("Title");
			// The first made the services from its prefab; the second found them.
			Assert.Single(Engine.Live(), g => g.name == "Services");
			Engine.Run(0.2f);
			// Not the main scene: each started itself.
			Assert.Equal(BattleController.StateType.Play, BattleController.Instance.State);
			Assert.Equal("daytime", BattleController.Instance.Environment);
			Assert.True(Shown("TitleController"));
		}

		[Fact]
		public void Services_FoundAndCached_PrefabsAndScenario()
		{
			MainScene("TestScene1Controller");
			var locate = ServiceUtil.Service<LocateService>();
			// Found once, it is kept: an inactive object is not found again, the cache still has it.
			locate.gameObject.SetActive(false);
			Assert.Same(locate, ServiceUtil.Service<LocateService>());
			locate.gameObject.SetActive(true);
			Assert.Equal("Dialog", ServiceUtil.Service<GKUIPrefabService>().GKUIPrefab("Dialog").name);
			Assert.Null(ServiceUtil.Service<GKUIPrefabService>().GKUIPrefab("None"));

			var scenario = ServiceUtil.Service<ScenarioService>();
			// Three paragraphs, each a distinct instance.
			var paragraphs = new List<Paragraph> { new Line(), new Line(), new Line() };
			scenario.Initialize(paragraphs);
			Assert.False(scenario.HasPrevious());
			// Before any NextParagraph call there is nothing to go back to.
			Assert.Null(scenario.PreviousParagraph());
			var first = scenario.NextParagraph();
			Assert.True(first.IsFirst && !first.IsLast);
			scenario.NextParagraph();
			var last = scenario.NextParagraph();
			Assert.True(last.IsLast && !last.IsFirst);
			Assert.False(scenario.HasNext());
			// After indices 0, 1 and 2 have been returned, NextParagraph at the end gives null.
			// PreviousParagraph then gives index 1, the paragraph before the last one returned.
			Assert.Null(scenario.NextParagraph());
			Assert.Same(paragraphs[1], scenario.PreviousParagraph());
			Assert.True(scenario.HasPrevious());
			// A destroyed one is not: the next call finds the live one.
			UnityEngine.Object.DestroyImmediate(scenario.gameObject);
			var other = World.Build("Other", null, go => go.AddComponent<ScenarioService>());
			Assert.Same(other.GetComponent<ScenarioService>(), ServiceUtil.Service<ScenarioService>());
		}

		/// <summary>
		/// A bare paragraph type, used only for identity and for the IsFirst and IsLast flags.
		/// </summary>
		class Line : Paragraph { }

		[Fact]
		public void TaskChain_RunsActionsInOrderAtTheirWaits()
		{
			MainScene("TestScene1Controller");
			// Clicking OnClick on this component starts its task chain.
			var button = World.Build("Tasks", null, go => go.AddComponent<TestTaskChainService>());
			Engine.Click("Tasks", "OnClick");
			// Runs 10 s in 0.5 s steps, so every logged time is a multiple of 0.5.
			Engine.Run(10f, 0.5f);
			var tasks = Engine.Log.Where(l => l.StartsWith("this is task")).ToList();
			// Tasks 3 and 4 both run at time 5, in their listed order.
			Assert.Equal(new[] { "this is task1 / Time : 0", "this is task2 / Time : 3", "this is task3 / Time : 5", "this is task4 / Time : 5", "this is task5 / Time : 7.5" }, tasks);
		}

		[Fact]
		public void BlinkingLabel_BlinksAtItsIntervalAndStops()
		{
			Host.Reset();
			var go = World.Build("Label", null, g => { g.AddComponent<UILabel>().text = "TAP"; g.AddComponent<BlinkLabelFunction>(); });
			var label = go.GetComponent<UILabel>();
			// Interval 0.5 s, sampled every 0.25 s: the text is "TAP" at 0.25 s, empty at 0.5 and
			// 0.75 s, "TAP" again at 1.0 s, so it flips once every two samples.
			go.GetComponent<BlinkLabelFunction>().StartAnimating(0.5f);
			var seen = new List<string>();
			for (int i = 0; i < 8; i++) { Engine.Step(0.25f); seen.Add(label.text); }
			Assert.Equal(new[] { "TAP", "", "", "TAP", "TAP", "", "", "TAP" }, seen);
			// Stopped on an empty phase, it stays empty.
			Engine.Run(0.5f, 0.25f);
			Assert.Equal("", label.text);
			go.GetComponent<BlinkLabelFunction>().StopAnimating();
			Engine.Run(0.5f, 0.25f);
			Assert.Equal("", label.text);
		}
	}
}
