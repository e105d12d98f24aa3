using System.IO;
using System.Linq;
using GameKit;
using live2d;
using Tests.Live2D;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class Live2DUtilTests
	{
		/// <summary>
		/// File paths sit under "m/". The sound "m/hello" has no extension, and the file on disk is
		/// written as m/hello.wav.
		/// </summary>
		const string Setting = @"{ ""model"": ""m/model.moc"", ""textures"": [""m/t0.png"", ""m/t1.png""],
			""physics"": ""m/p.physics.json"", ""pose"": ""m/p.pose.json"",
			""expressions"": [{ ""name"": ""smile"", ""file"": ""m/smile.exp.json"" }],
			""layout"": { ""width"": 2 }, ""hit_areas"": [{ ""id"": ""D_HEAD"", ""name"": ""head"" }],
			""init_params"": [{ ""id"": ""PARAM_ANGLE"", ""value"": -30 }], ""init_parts_visibles"": [{ ""id"": ""PARTS_01"", ""value"": 0.5 }],
			""sounds"": [{ ""name"": ""hello"", ""file"": ""m/hello"" }],
			""motion_files"": [{ ""name"": ""idle_0"", ""file"": ""m/idle.mtn"" }],
			""motions"": { ""idle"": [{ ""name"": ""idle_0"", ""sound"": ""hello"", ""fade_in"": 100, ""fade_out"": 200 }] }, ""scale"": 1.5 }";

		/// <summary>
		/// Keys with the "s_" prefix name files inside the bundle without extensions; BUNDLE is
		/// replaced by the real folder path before parsing.
		/// </summary>
		const string BundleSetting = @"{ ""s_a_url"": ""file://BUNDLE"", ""s_model"": ""model"", ""s_textures"": [""t0""],
			""s_physics"": ""physics"", ""s_pose"": ""pose"", ""expressions"": [],
			""s_sounds"": [{ ""name"": ""hi"", ""file"": ""hi"" }], ""s_motion_files"": [{ ""name"": ""wave"", ""file"": ""wave"" }],
			""motions"": { ""wave"": [{ ""name"": ""wave"", ""sound"": ""hi"" }] } }";

		/// <summary>
		/// Creates each file's subfolder before writing and returns the root folder; empty byte
		/// arrays stand for the textures and sounds.
		/// </summary>
		static string Folder(params (string name, byte[] data)[] files)
		{
			var folder = Path.Combine(Path.GetTempPath(), "l2d-" + System.Guid.NewGuid().ToString("N"));
			foreach (var (name, data) in files)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, name)));
				File.WriteAllBytes(Path.Combine(folder, name), data);
			}
			return folder;
		}
		static byte[] Text(string s) => System.Text.Encoding.UTF8.GetBytes(s);
		/// <summary>
		/// Physics has one hair group with one source and two targets, Pose one group of two parts,
		/// and Motion ten frames at 10 fps, so it lasts 1 s and reaches 30 from its second frame.
		/// </summary>
		static readonly byte[] Physics = Text(@"{ ""physics_hair"": [{ ""src"": [{ ""id"": ""PARAM_ANGLE_X"" }], ""targets"": [{ ""id"": ""PARAM_HAIR"" }, { ""id"": ""PARAM_HAIR_2"" }] }] }"),
			Pose = Text(@"{ ""parts_visible"": [{ ""group"": [{ ""id"": ""ARM_A"" }, { ""id"": ""ARM_B"", ""link"": [] }] }] }"),
			Motion = Text("$fps=10\r\nPARAM_ANGLE=0,30,30,30,30,30,30,30,30,30\r\n");

		static LAppModelSetting FromFiles()
		{
			Host.Reset();
			Engine.SetResourcesFolder(Folder(("m/model.moc", ModelWriter.Sample()), ("m/t0.png", new byte[0]), ("m/t1.png", new byte[0]),
				("m/p.physics.json", Physics), ("m/p.pose.json", Pose), ("m/hello.wav", new byte[0]), ("m/idle.mtn", Motion),
				("m/smile.exp.json", Text(@"{ ""params"": [{ ""id"": ""PARAM_ANGLE"", ""val"": 1 }] }"))));
			return Live2DUtil.CreateModelSetting(new ModelSettingJson(Setting));
		}

		[Fact]
		public void CreateModelSetting_FromFiles()
		{
			var s = FromFiles();
			// The 400 comes from the canvas size that ModelWriter.Model writes.
			Assert.Equal(400f, s.Model.getCanvasWidth());
			// Texture names drop both the folder and the extension: "m/t0.png" becomes "t0".
			Assert.Equal(new[] { "t0", "t1" }, s.Textures.Select(t => t.name));
			Assert.IsType<L2DExpressionMotion>(s.Expressions["smile"]);
			Assert.Equal(2f, s.Layout["width"]);
			Assert.Equal("head", s.HitArea["D_HEAD"]);
			Assert.Equal(-30f, s.InitParams["PARAM_ANGLE"]);
			Assert.Equal(0.5f, s.InitPartsVisibles["PARTS_01"]);
			var idle = s.Motions["idle"].Single();
			// The fade_out of 200 from the motions entry is kept on the loaded motion.
			Assert.Equal(200, idle.Motion.getFadeOut());
			Assert.Equal("hello", idle.Voice.name);
			Assert.Contains("motionname : idle / soundpath : hello", Engine.Log);
		}

		[Fact]
		public void ModelSettingFile_ScalePhysicsAndPose()
		{
			var s = FromFiles();
			Assert.Equal(1.5f, s.Scale);
			// Sources and Targets hold one list per physics group, in file order.
			Assert.Equal(new[] { "PARAM_ANGLE_X" }, s.Physics.Sources[0]);
			Assert.Equal(new[] { "PARAM_HAIR", "PARAM_HAIR_2" }, s.Physics.Targets[0]);
			Assert.Equal(new[] { "ARM_A", "ARM_B" }, s.Pose.Groups[0]);
		}

		[Fact]
		public void CreateModelSetting_FromABundle()
		{
			Host.Reset();
			var bundle = Folder(("model.moc", ModelWriter.Sample()), ("t0.png", new byte[0]), ("physics.json", Physics), ("pose.json", Pose),
				("hi.wav", new byte[0]), ("wave.mtn", Motion));
			var setting = new ModelSettingJson(BundleSetting.Replace("BUNDLE", bundle));
			// The URL is s_a_url as written, with only the placeholder replaced.
			Assert.Equal("file://" + bundle, Live2DUtil.AssetBundleURL(setting));
			var s = Live2DUtil.CreateModelSetting(setting, new WWW(Live2DUtil.AssetBundleURL(setting)));
			Assert.NotNull(s.Model);
			Assert.Single(s.Textures);
			Assert.Equal("hi", s.Motions["wave"].Single().Voice.name);
		}

		[Fact]
		public void Canvas_PlaysTheStartedMotionAndDrawsTheModel()
		{
			var s = FromFiles();
			// The canvas is placed at (1, 2) and carries a four-vertex quad mesh with a collider.
			var canvas = Live2DUtil.CreateLive2DCanvas(new Vector2(1, 2));
			Assert.NotNull(canvas.GetComponent<MeshCollider>());
			Assert.Equal(4, canvas.GetComponent<MeshFilter>().sharedMesh.vertexCount);
			var model = canvas.GetComponent<LAppModel>();
			model.SetModelSetting(s);
			// SetModelSetting applies init_params at once: -30 for PARAM_ANGLE.
			Assert.Equal(-30f, s.Model.getParamFloat("PARAM_ANGLE"));
			model.StartMotion("idle", 0);
			// Starting the "idle" motion also plays its "hello" voice.
			Assert.True(canvas.GetComponent<AudioSource>().isPlaying);
			Graphics.Drawn.Clear();
			// 0.5 s in 0.05 s steps passes both the 100 ms fade-in and the motion's first frame at
			// 0.1 s.
			Engine.Run(0.5f, 0.05f);
			// Faded in and past its first frame, the motion holds the angle at 30.
			Assert.Equal(30f, s.Model.getParamFloat("PARAM_ANGLE"), 3);
			// The part is half visible, as the setting starts it.
			Assert.Equal(0.5f, Graphics.Drawn.Last().colors[0].a, 3);
			// The model's canvas (400 x 300) is laid on the 1.6-unit quad at (1, 2): its centre
			// lands on the canvas's place.
			var m = Graphics.Drawn.Last().matrix;
			var centre = m.MultiplyPoint3x4(new Vector3(200, 150, 0));
			Assert.Equal(1f, centre.x, 3);
			Assert.Equal(2f, centre.y, 3);
		}
	}
}
