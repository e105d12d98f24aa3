using System;
using System.Collections.Generic;
using live2d;
using UnityEngine;
using Xunit;

namespace Tests.Live2D
{
	/// <summary>The rules the model's update rests on: keys, corners, blending and the deformers.</summary>
	public class RuleTests
	{
		static Live2DModelUnity Params(params string[] names) =>
			Live2DModelUnity.loadModel(ModelWriter.Model(Array.ConvertAll(names, n => ModelWriter.Param(n, -100, 100, 0))));

		static PivotManager Pivots(params (string, float[])[] entries)
		{
			var w = new ModelWriter();
			ModelWriter.Pivots(entries)(w);
			return (PivotManager)new BReader(w.ToArray()).readObject();
		}

		[Theory]
		[InlineData(5f, 1, 0.5f, false, 1)]
		[InlineData(0.00005f, 1, 0f, false, 0)]
		[InlineData(-10f, 0, 0f, false, 0)]
		[InlineData(-20f, 0, 0f, true, 0)]
		[InlineData(20f, 2, 0f, true, 0)]
		public void PivotManager_FindsKeyBelowAndClampsOutside(float value, int index, float rate, bool outside, int interp)
		{
			var model = Params("A");
			model.setParamFloat("A", value);
			var pm = Pivots(("A", new float[] { -10, 0, 10 }));
			var flag = new bool[1];
			Assert.Equal(interp, pm.CalcPivotValues(model.getModelContext(), flag));
			var entry = ((List<PivotEntry>)typeof(PivotManager).GetField("pivots", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(pm))[0];
			Assert.Equal(index, entry.GetPivotIndex());
			Assert.Equal(rate, entry.GetInterpWeight(), 4);
			Assert.Equal(outside, flag[0]);
		}

		[Fact]
		public void PivotManager_SingleKeyAndMissingParameter()
		{
			var model = Params("A");
			model.setParamFloat("A", 3);
			var flag = new bool[1];
			Assert.Equal(0, Pivots(("A", new float[] { 0 })).CalcPivotValues(model.getModelContext(), flag));
			Assert.True(flag[0]);
			Assert.Throws<Exception>(() => Pivots(("NONE", new float[] { 0 })).CalcPivotValues(model.getModelContext(), flag));
		}

		[Fact]
		public void CornerTable_FirstPivotVariesFastest()
		{
			var model = Params("A", "B", "C");
			model.setParamFloat("A", 5);   // between keys 1 and 2 of three
			model.setParamFloat("B", 10);  // on key 1 of two: a fixed offset of 3
			model.setParamFloat("C", -5);  // between keys 0 and 1 of two: stride 6
			var pm = Pivots(("A", new float[] { -10, 0, 10 }), ("B", new float[] { 0, 10 }), ("C", new float[] { -10, 0 }));
			var ctx = model.getModelContext();
			int n = pm.CalcPivotValues(ctx, new bool[1]);
			pm.BuildPivotTable(ctx.getPivotTable(), ctx.getPivotWeights(), n);
			Assert.Equal(2, n);
			Assert.Equal(new short[] { 4, 5, 10, 11, 0x7fff }, ctx.getPivotTable()[..5]);
			Assert.Equal(new[] { 0.5f, 0.5f, -1f }, ctx.getPivotWeights()[..3]);
		}

		[Fact]
		public void Interpolation_BlendsCornersPerStage()
		{
			var model = Params("A", "B");
			model.setParamFloat("A", 2.5f);
			model.setParamFloat("B", 5f);
			var pm = Pivots(("A", new float[] { 0, 10 }), ("B", new float[] { 0, 10 }));
			var ctx = model.getModelContext();
			var flag = new bool[1];
			// Corners 0, 10, 20, 30 with t0 = 0.25, t1 = 0.5: 2.5 and 22.5, then 12.5.
			Assert.Equal(12.5f, PivotInterpolator.InterpolateFloat(ctx, pm, flag, new float[] { 0, 10, 20, 30 }), 4);
			// The int stages truncate: 2 and 22, then 12.
			Assert.Equal(12, PivotInterpolator.InterpolateInt(ctx, pm, flag, new[] { 0, 10, 20, 30 }));
			var dest = new float[4];
			PivotInterpolator.InterpolateVertices(ctx, pm, flag, 1, new List<float[]> { new float[] { 0, 0 }, new float[] { 4, 0 }, new float[] { 0, 8 }, new float[] { 4, 8 } }, dest, 1, 3);
			Assert.Equal(1f, dest[1], 4);
			Assert.Equal(4f, dest[2], 4);
		}

		[Theory]
		[InlineData(3, 4.25f)]
		[InlineData(4, 5.05f)]
		public void Interpolation_ThreeAndFourAxes_BlendEveryCorner(int axes, float expected)
		{
			// Corner i has value i: the blend is t0 + 2 t1 + 4 t2 + 8 t3.
			var names = new[] { "A", "B", "C", "D" }[..axes];
			var model = Params(names);
			float[] at = { 2.5f, 5f, 7.5f, 1f };
			for (int i = 0; i < axes; i++) model.setParamFloat(names[i], at[i]);
			var pm = Pivots(Array.ConvertAll(names, n => (n, new float[] { 0, 10 })));
			var values = new float[1 << axes];
			for (int i = 0; i < values.Length; i++) values[i] = i;
			Assert.Equal(expected, PivotInterpolator.InterpolateFloat(model.getModelContext(), pm, new bool[1], values), 3);
		}

		[Fact]
		public void Interpolation_MoreThanFourAxes_UsesCornerProducts()
		{
			var names = new[] { "A", "B", "C", "D", "E" };
			var model = Params(names);
			foreach (var n in names) model.setParamFloat(n, 5);
			var pm = Pivots(Array.ConvertAll(names, n => (n, new float[] { 0, 10 })));
			var values = new float[32];
			for (int i = 0; i < 32; i++) values[i] = i;
			Assert.Equal(15.5f, PivotInterpolator.InterpolateFloat(model.getModelContext(), pm, new bool[1], values), 3);
			Assert.Equal(16, PivotInterpolator.InterpolateInt(model.getModelContext(), pm, new bool[1], Array.ConvertAll(values, v => (int)v)));
		}

		static Live2DModelUnity Deformers(params Action<ModelWriter>[] bases) =>
			Live2DModelUnity.loadModel(ModelWriter.Model(new[] { ModelWriter.Param("A", -100, 100, 0) },
				ModelWriter.Part("P", true, bases, new Action<ModelWriter>[0])));

		static float[] Map(Live2DModelUnity model, string id, params float[] pts)
		{
			var ctx = model.getModelContext();
			int i = ctx.getBaseDataIndex(BaseDataID.getID(id));
			var dst = new float[pts.Length];
			ctx.getBaseData(i).transformPoints(ctx, ctx.getBaseContext(i), pts, dst, pts.Length / 2, 0, 2);
			return dst;
		}

		[Fact]
		public void Warp_MapsThroughTwoTrianglesAndClampsAtTheEdge()
		{
			// A 1x1 grid whose far corner is pulled out to (20, 20).
			var model = Deformers(ModelWriter.Warp("W", null, 1, 1, ModelWriter.Pivots(), new float[] { 0, 0, 10, 0, 0, 10, 20, 20 }));
			model.update();
			var p = Map(model, "W", 0.25f, 0.5f, 0.75f, 0.75f, 2f, -1f);
			// Lower triangle: weights 0.25, 0.25, 0.5 of corners 0, 1 and 2.
			Assert.Equal(new[] { 2.5f, 5f }, p[..2]);
			// Upper triangle: 0.5 of the far corner, 0.25 each of the others.
			Assert.Equal(new[] { 12.5f, 12.5f }, p[2..4]);
			// Outside the grid the point clamps to its edge: (1, 0).
			Assert.Equal(new[] { 10f, 0f }, p[4..6]);
		}

		[Fact]
		public void Rotation_ScalesRotatesOffsetsAndFollowsItsTarget()
		{
			var model = Deformers(
				ModelWriter.Rotation("CHILD", "PARENT", ModelWriter.Pivots(), ModelWriter.State(10, 0, 2, 1, 0)),
				ModelWriter.Rotation("PARENT", "DST_BASE", ModelWriter.Pivots(), ModelWriter.State(100, 50, 1, 1, 90)));
			model.update();
			// Parent alone: (1, 0) scaled, turned 90 degrees, offset: (100, 51).
			var parent = Map(model, "PARENT", 1, 0);
			Assert.Equal(100f, parent[0], 3);
			Assert.Equal(51f, parent[1], 3);
			// Child at (10, 0) in the parent: at (100, 60) in the model, turned with the parent,
			// so its (1, 0) scaled by 2 lands at (100, 62).
			var child = Map(model, "CHILD", 1, 0);
			Assert.Equal(100f, child[0], 3);
			Assert.Equal(62f, child[1], 3);

			// On a warp, whose grid runs 0..1, the angle is taken over a short step: at (0.25, 0.9),
			// in the upper triangle of a grid pulled out to (20, 20), local -y runs along (-1, -2).
			var onWarp = Deformers(
				ModelWriter.Rotation("R", "W", ModelWriter.Pivots(), ModelWriter.State(0.25f, 0.9f, 1, 1, 0)),
				ModelWriter.Warp("W", null, 1, 1, ModelWriter.Pivots(), new float[] { 0, 0, 10, 0, 0, 10, 20, 20 }));
			onWarp.update();
			var down = Map(onWarp, "R", 0, -1);
			Assert.Equal(4f - 1 / MathF.Sqrt(5), down[0], 3);
			Assert.Equal(10.5f - 2 / MathF.Sqrt(5), down[1], 3);
		}

		[Fact]
		public void Deformer_WithMissingTarget_IsUnavailable()
		{
			var model = Deformers(ModelWriter.Rotation("R", "NOWHERE", ModelWriter.Pivots(), ModelWriter.State(0, 0, 1, 1, 0)));
			model.update();
			Assert.False(model.getModelContext().getBaseContext(0).isAvailable());
		}
	}
}
