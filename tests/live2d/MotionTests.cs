using System.Text;
using live2d;
using Xunit;

namespace Tests.Live2D
{
	public class MotionTests
	{
		// Motion files end their lines with CR LF.
		static Live2DMotion Motion(string text) => Live2DMotion.loadMotion(Encoding.UTF8.GetBytes(text));
		static Live2DModelUnity Model() => Live2DModelUnity.loadModel(ModelWriter.Sample());

		static void Play(MotionQueueManager queue, Live2DModelUnity model, long time)
		{
			UtSystem.setUserTimeMSec(time);
			queue.updateParam(model);
		}

		[Fact]
		public void LoadMotion_ReadsTracksCommentsFpsAndPrefixes()
		{
			var motion = Motion("# a comment = 1,2\r\n$fps=10\r\n$other=99\r\nPARAM_ANGLE=0,10,20,30\r\nVISIBLE:PARTS_01=1,0\r\nLAYOUT:X=5,5\r\nLAYOUT:FOO=7\r\n9bad=1\r\nEMPTY=\r\n");
			// Four frames at 10 fps.
			Assert.Equal(400, motion.getDurationMSec());
			var model = Model();
			var queue = new MotionQueueManager();
			UtSystem.setUserTimeMSec(0);
			queue.startMotion(motion);
			Play(queue, model, 0);
			Play(queue, model, 150);
			Assert.Equal(15f, model.getParamFloat("PARAM_ANGLE"), 3);
			// A VISIBLE: track steps with no blending; an unknown LAYOUT: suffix plays as a parameter
			// named by it; LAYOUT:X is not a parameter. A track without values plays nothing.
			Assert.Equal(0f, model.getParamFloat("VISIBLE:PARTS_01"));
			Assert.Equal(7f, model.getParamFloat("FOO"));
			Assert.Equal(0f, model.getParamFloat("X"));
		}

		[Theory]
		[InlineData("$fps=120\r\nA=1,2,3,4,5,6\r\n", 50)]
		[InlineData("$fps=121\r\nA=1,2,3,4,5,6\r\n", 200)]
		[InlineData("$fps=5\r\nA=1,2,3,4,5,6\r\n", 200)]
		[InlineData("$fpx=60\r\nA=1,2,3,4,5,6\r\n", 200)]
		[InlineData("A=1,2\r\nB=1,2,3,4,5,6\r\n", 200)]
		[InlineData("# B=1,2,3,4,5,6\r\n", 0)]
		public void LoadMotion_FpsBoundsAndLongestTrack(string text, int duration)
		{
			Assert.Equal(duration, Motion(text).getDurationMSec());
		}

		[Fact]
		public void PlayMotion_FadesInFollowsFramesAndFinishes()
		{
			var model = Model();
			var motion = Motion("$fps=10\r\nPARAM_ANGLE=0,10,20,30\r\nSHORT=4\r\n");
			motion.setFadeIn(100);
			var queue = new MotionQueueManager();
			queue.startMotion(motion);
			Play(queue, model, 1000);
			Assert.Equal(0f, model.getParamFloat("PARAM_ANGLE"));
			Play(queue, model, 1050);
			// Frame 0.5 gives 5, at half weight from 0: 2.5.
			Assert.Equal(2.5f, model.getParamFloat("PARAM_ANGLE"), 3);
			Play(queue, model, 1200);
			Assert.Equal(20f, model.getParamFloat("PARAM_ANGLE"), 3);
			// A short track holds its last value.
			Assert.Equal(4f, model.getParamFloat("SHORT"));
			Play(queue, model, 1400);
			Assert.Equal(30f, model.getParamFloat("PARAM_ANGLE"), 3);
			Assert.False(queue.updateParam(model));
		}

		[Fact]
		public void StartingAnotherMotion_FadesOutTheRunningOne()
		{
			var model = Model();
			var first = Motion("$fps=10\r\nPARAM_ANGLE=20,20,20,20,20,20,20,20,20,20\r\n");
			first.setFadeOut(200);
			var second = Motion("OTHER=1\r\n");
			var queue = new MotionQueueManager();
			UtSystem.setUserTimeMSec(0);
			queue.startMotion(first);
			Play(queue, model, 0);
			model.setParamFloat("PARAM_ANGLE", 0);
			UtSystem.setUserTimeMSec(100);
			queue.startMotion(second);
			// The fade-out ends at 300: at 200 the first motion weighs one half.
			Play(queue, model, 200);
			Assert.Equal(10f, model.getParamFloat("PARAM_ANGLE"), 3);
			Play(queue, model, 300);
			Play(queue, model, 400);
			Assert.False(queue.updateParam(model));
		}

		[Fact]
		public void KeyframesFarApart_JumpInsteadOfSliding()
		{
			var model = Model();
			// Range -30..30: steps over 24 jump. 0 -> 30 holds 0; 0 -> 20 slides.
			var queue = new MotionQueueManager();
			queue.startMotion(Motion("$fps=10\r\nPARAM_ANGLE=0,30\r\nSLIDE=0,20\r\n"));
			Play(queue, model, 0);
			Play(queue, model, 50);
			Assert.Equal(0f, model.getParamFloat("PARAM_ANGLE"));
			Assert.Equal(10f, model.getParamFloat("SLIDE"), 3);
		}
	}
}
