/*
 * Tests the live2d framework pieces that work without a model file. One test checks what an empty
 * model setting JSON reads as. The other runs an expression motion through a MotionQueueManager
 * under a user clock set by hand, and checks its set, add and mult modes during and after the
 * fade-in.
 */
using System.Text;
using live2d;
using UnityEngine;
using Xunit;

namespace Tests.Live2D
{
	public class FrameworkTests
	{
		[Fact]
		public void EmptySetting_ReadsAsNone()
		{
			// Missing keys read as null or empty, and the scale falls back to 1.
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
			// Three parameters, each in -100..100 with default 4.
			var model = Live2DModelUnity.loadModel(ModelWriter.Model(new[] {
				ModelWriter.Param("S", -100, 100, 4), ModelWriter.Param("A", -100, 100, 4), ModelWriter.Param("M", -100, 100, 4) }));
			// A 100 ms fade-in, with one parameter for each of the three calc modes.
			var exp = L2DExpressionMotion.loadJson(new TextAsset(@"{ ""fade_in"": 100, ""params"": [
				{ ""id"": ""S"", ""val"": 10, ""calc"": ""set"" }, { ""id"": ""A"", ""val"": 2, ""calc"": ""add"" }, { ""id"": ""M"", ""val"": 3, ""calc"": ""mult"" } ] }"));
			var queue = new MotionQueueManager();
			queue.startMotion(exp);
			// The queue's first update at time 0 starts the fade; at 50 ms it is halfway through.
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
				// If each update built on the previous frame's value, A would climb 6, 8, 10 and M
				// 12, 36, 108 over these frames.
				UtSystem.setUserTimeMSec(t);
				queue.updateParam(model);
			}
			Assert.Equal((10f, 6f, 12f), (model.getParamFloat("S"), model.getParamFloat("A"), model.getParamFloat("M")));
		}
	}
}
