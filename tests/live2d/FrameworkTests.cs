using System.Text;
using live2d;
using UnityEngine;
using Xunit;

namespace Tests.Live2D
{
	public class FrameworkTests
	{
		const string Setting = @"{
			""model"": ""m/model.moc"", ""textures"": [""m/t0.png"", ""m/t1.png""],
			""physics"": ""m/p.physics.json"", ""pose"": ""m/p.pose.json"",
			""expressions"": [{ ""name"": ""smile"", ""file"": ""m/smile.exp.json"" }],
			""layout"": { ""width"": 2.5 }, ""hit_areas"": [{ ""id"": ""D_HEAD"", ""name"": ""head"" }],
			""init_params"": [{ ""id"": ""PARAM_ANGLE"", ""value"": 10 }],
			""init_parts_visibles"": [{ ""id"": ""PARTS_01"", ""value"": 0 }],
			""sounds"": [{ ""name"": ""hello"", ""file"": ""m/hello"" }],
			""motion_files"": [{ ""name"": ""idle_0"", ""file"": ""m/idle.mtn"" }],
			""motions"": { ""idle"": [{ ""name"": ""idle_0"", ""sound"": ""hello"", ""fade_in"": 300, ""fade_out"": 400 }] },
			""scale"": 1.5, ""s_a_url"": ""file:///bundle"", ""s_textures"": [""t0""] }";

		[Fact]
		public void J6_ModelSettingFile_AnswersEveryGetter()
		{
			ModelSetting s = new ModelSettingJson(Setting);
			Assert.Equal("m/model.moc", s.getModelFile()["model"]);
			Assert.Null(s.getModelFile()["s_model"]);
			Assert.Equal(new[] { "m/t0.png", "m/t1.png" }, s.getTextureFiles()["textures"]);
			Assert.Equal(new[] { "t0" }, s.getTextureFiles()["s_textures"]);
			Assert.Equal("file:///bundle", s.getAssetBundleURL()["s_a_url"]);
			Assert.Equal("m/p.physics.json", s.getPhysicsFile()["physics"]);
			Assert.Equal("m/p.pose.json", s.getPoseFile()["pose"]);
			Assert.Equal(new[] { "smile" }, s.getExpressionNames());
			Assert.Equal(new[] { "m/smile.exp.json" }, s.getExpressionFiles());
			var layout = new System.Collections.Generic.Dictionary<string, float>();
			s.getLayout(layout);
			Assert.Equal(2.5f, layout["width"]);
			Assert.Equal(1, s.getHitAreasNum());
			Assert.Equal(("D_HEAD", "head"), (s.getHitAreaID(0), s.getHitAreaName(0)));
			Assert.Equal(("PARAM_ANGLE", 10f), (s.getInitParamID(0), s.getInitParamValue(0)));
			Assert.Equal(("PARTS_01", 0f), (s.getInitPartsVisibleID(0), s.getInitPartsVisibleValue(0)));
			Assert.Equal((1, 1), (s.getInitParamNum(), s.getInitPartsVisibleNum()));
			Assert.Equal(new[] { "hello" }, s.getSoundNames()["sounds"]);
			Assert.Equal(new[] { "m/hello" }, s.getSoundFiles()["sounds"]);
			Assert.Null(s.getSoundNames()["s_sounds"]);
			Assert.Equal(new[] { "idle_0" }, s.getMotionNames()["motionfiles"]);
			Assert.Equal(new[] { "m/idle.mtn" }, s.getMotionFiles()["motionfiles"]);
			Assert.Null(s.getMotionFiles()["s_motionfiles"]);
			Assert.Equal(new[] { "idle" }, s.getMotionGroupNames());
			Assert.Equal(new[] { "idle_0" }, s.getMotionFiles("idle"));
			Assert.Equal("hello", s.getMotionSound("idle", 0));
			Assert.Equal((300, 400), (s.getMotionFadeIn("idle", 0), s.getMotionFadeOut("idle", 0)));
			Assert.Equal(1.5f, s.getScale());
		}

		[Fact]
		public void EmptySetting_ReadsAsNone()
		{
			ModelSetting s = new ModelSettingJson("{}");
			Assert.Null(s.getModelFile()["model"]);
			Assert.Null(s.getTextureFiles()["textures"]);
			Assert.Empty(s.getExpressionNames());
			Assert.Empty(s.getMotionGroupNames());
			Assert.Equal(0, s.getHitAreasNum());
			Assert.Equal(1f, s.getScale());
		}

		[Fact]
		public void Expression_SetsAddsAndMultipliesThroughTheQueue()
		{
			var model = Live2DModelUnity.loadModel(ModelWriter.Model(new[] {
				ModelWriter.Param("S", -100, 100, 4), ModelWriter.Param("A", -100, 100, 4), ModelWriter.Param("M", -100, 100, 4) }));
			var exp = L2DExpressionMotion.loadJson(new TextAsset(@"{ ""fade_in"": 100, ""params"": [
				{ ""id"": ""S"", ""val"": 10, ""calc"": ""set"" }, { ""id"": ""A"", ""val"": 2, ""calc"": ""add"" }, { ""id"": ""M"", ""val"": 3, ""calc"": ""mult"" } ] }"));
			var queue = new MotionQueueManager();
			queue.startMotion(exp);
			UtSystem.setUserTimeMSec(0);
			queue.updateParam(model);
			UtSystem.setUserTimeMSec(50);
			queue.updateParam(model);
			// Half weight, from 4 toward 10, 4 + 2 and 4 * 3.
			Assert.Equal(7f, model.getParamFloat("S"), 3);
			Assert.Equal(5f, model.getParamFloat("A"), 3);
			Assert.Equal(8f, model.getParamFloat("M"), 3);
			// At full weight, frame after frame, each holds its target: nothing compounds.
			for (int t = 100; t <= 300; t += 100)
			{
				UtSystem.setUserTimeMSec(t);
				queue.updateParam(model);
			}
			Assert.Equal((10f, 6f, 12f), (model.getParamFloat("S"), model.getParamFloat("A"), model.getParamFloat("M")));
		}

		[Fact]
		public void L2DMotion_SetsItsFades()
		{
			var model = Live2DModelUnity.loadModel(ModelWriter.Sample());
			var voice = new AudioClip();
			var motion = new L2DMotion("idle", Live2DMotion.loadMotion(Encoding.UTF8.GetBytes("$fps=10\r\nPARAM_ANGLE=20,20,20,20\r\n")), 200, 100, voice);
			Assert.Same(voice, motion.Voice);
			var queue = new MotionQueueManager();
			queue.startMotion(motion.Motion);
			UtSystem.setUserTimeMSec(0);
			queue.updateParam(model);
			UtSystem.setUserTimeMSec(100);
			queue.updateParam(model);
			Assert.Equal(10f, model.getParamFloat("PARAM_ANGLE"), 3);
			// The fade-out ends with the motion at 400: at 350, half of what the fade-in gave.
			UtSystem.setUserTimeMSec(350);
			queue.updateParam(model);
			Assert.Equal(15f, model.getParamFloat("PARAM_ANGLE"), 3);
		}

		[Fact]
		public void PhysicsAndPoseFiles_AreRead()
		{
			var physics = L2DPhysics.load(@"{ ""physics_hair"": [{ ""src"": [{ ""id"": ""PARAM_ANGLE_X"" }], ""targets"": [{ ""id"": ""PARAM_HAIR"" }, { ""id"": ""PARAM_HAIR_2"" }] }] }".ToCharArray());
			Assert.Equal(new[] { "PARAM_ANGLE_X" }, physics.Sources[0]);
			Assert.Equal(new[] { "PARAM_HAIR", "PARAM_HAIR_2" }, physics.Targets[0]);
			var pose = L2DPose.load(@"{ ""parts_visible"": [{ ""group"": [{ ""id"": ""ARM_A"" }, { ""id"": ""ARM_B"", ""link"": [] }] }] }".ToCharArray());
			Assert.Equal(new[] { "ARM_A", "ARM_B" }, pose.Groups[0]);
		}
	}
}
