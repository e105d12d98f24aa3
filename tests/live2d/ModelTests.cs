/*
 * Tests the model reader and renderer on streams from ModelWriter, mostly its Sample model. They
 * cover the parameter and deformer indices, rejection of unreadable streams, parameter clamping
 * and deformation through the rotation and warp deformers. They also check draw order, opacity and
 * batching by texture. Graphics.Drawn collects every draw call and is cleared before each draw
 * that is checked.
 */
using System;
using System.IO;
using System.Linq;
using live2d;
using UnityEngine;
using Xunit;

namespace Tests.Live2D
{
	public class ModelTests
	{
		static Live2DModelUnity Load() => Live2DModelUnity.loadModel(ModelWriter.Sample());

		[Fact]
		public void LoadModel_ReadsParametersPartsDeformersAndMeshes()
		{
			var model = Load();
			var ctx = model.getModelContext();
			// PARAM_ANGLE is the only parameter, at index 0, with the -30..30 range written by
			// Sample.
			Assert.Equal(0, ctx.getParamIndex(ParamID.getID("PARAM_ANGLE")));
			Assert.Equal(-30f, ctx.getParamMin(0));
			Assert.Equal(30f, ctx.getParamMax(0));
			// The rotation deformer is the warp's target, so it comes first.
			Assert.Equal(0, ctx.getBaseDataIndex(BaseDataID.getID("ROT")));
			Assert.Equal(1, ctx.getBaseDataIndex(BaseDataID.getID("WARP")));
			// Canvas width as written in the model header.
			Assert.Equal(400f, model.getCanvasWidth());
		}

		[Fact]
		public void UnknownClassNumber_IsReportedAndReadAsNull()
		{
			// A list whose first item has the unknown class number 99 and no fields, followed by a
			// string item.
			var w = new ModelWriter().List(x => x.Int(99), x => x.Int(BReader.KindString).Str("next"));
			var output = new StringWriter();
			var old = Console.Out;
			// Console output is captured to check the report and restored in finally even if an
			// assertion fails.
			Console.SetOut(output);
			try
			{
				var list = (System.Collections.Generic.List<object>)new BReader(w.ToArray()).readObject();
				Assert.Null(list[0]);
				Assert.Equal("next", list[1]);
			}
			finally { Console.SetOut(old); }
			Assert.Contains("not implemented classNo : 99", output.ToString());
		}

		[Fact]
		public void StreamWithoutMark_IsRefused()
		{
			// The stream starts with 1 instead of SerialObjectFactory.FormatHeaderId, so loadModel
			// returns null.
			Assert.Null(Live2DModelUnity.loadModel(new ModelWriter().Int(1).Int(8).ToArray()));
		}

		[Fact]
		public void SetParameterAndUpdate_DeformsDrawsInOrderAndFlagsOutside()
		{
			var model = Load();
			model.setTexture(0, new Texture2D());
			model.setTexture(1, new Texture2D());
			model.setParamFloat("PARAM_ANGLE", 30);
			Assert.Equal(30f, model.getParamFloat("PARAM_ANGLE"));
			// 50 is past the parameter's maximum and is held at 30.
			model.setParamFloat("PARAM_ANGLE", 50);
			Assert.Equal(30f, model.getParamFloat("PARAM_ANGLE"));
			Graphics.Drawn.Clear();
			model.update();
			model.draw();
			var ctx = model.getModelContext();
			// At 30 the mesh on the range -10..10 lies outside its keys and is not drawn: A and C
			// share one batch.
			Assert.Single(Graphics.Drawn);
			// MESH_A: the unit square on the warp's 20-unit grid, turned 90 degrees about (100, 100).
			var a = Graphics.Drawn[0].vertices;
			Assert.Equal(8, a.Length);
			// At 30 the rotation is 90 degrees: the warp maps unit point (0, 0) to (-10, -10), the
			// turn (x, y) to (-y, x) gives (10, -10), and adding the (100, 100) origin gives (110,
			// 90); point (1, 0) likewise gives (110, 110).
			Assert.Equal(new Vector3(110, 90, 0), a[0]);
			Assert.Equal(new Vector3(110, 110, 0), a[1]);

			model.setParamFloat("PARAM_ANGLE", 0);
			Graphics.Drawn.Clear();
			model.update();
			model.draw();
			// At 0, inside -10..10, MESH_B's keys apply again.
			Assert.False(ctx.getBaseContext(0).isOutsideParam());
			// Now MESH_B is drawn first (order 500 between 400 and 600), at opacity 0.75.
			Assert.Equal(2, Graphics.Drawn.Count);
			// Halfway between MESH_B's keys: vertex 2's x goes from 10 to 20, giving 15, and
			// opacity from 0.5 to 1, giving 0.75.
			Assert.Equal(15f, Graphics.Drawn[0].vertices[2].x, 3);
			Assert.Equal(0.75f, Graphics.Drawn[0].colors[0].a, 3);
			// MESH_A with no turn: (1, 0) becomes (10, -10), and adding 100 gives x 110.
			Assert.Equal(110f, Graphics.Drawn[1].vertices[1].x, 3);

			model.setPartsOpacity("PARTS_01", 0.5f);
			Graphics.Drawn.Clear();
			model.update();
			model.draw();
			// Part opacity 0.5 times MESH_B's 0.75.
			Assert.Equal(0.375f, Graphics.Drawn[0].colors[0].a, 3);
		}

		[Fact]
		public void MeshOnADeformerOutsideItsKeys_IsNotDrawn()
		{
			float[] square = { 0, 0, 1, 0, 1, 1, 0, 1 };
			// A single mesh on a rotation deformer that has keys only at -10 and 10, so it is
			// drawn at 0 and not at 30.
			var model = Live2DModelUnity.loadModel(ModelWriter.Model(new[] { ModelWriter.Param("PARAM_ANGLE", -30, 30, 0) },
				ModelWriter.Part("P", true,
					new[] { ModelWriter.Rotation("ROT", "DST_BASE", ModelWriter.Pivots(("PARAM_ANGLE", new float[] { -10, 10 })), ModelWriter.State(0, 0, 1, 1, 0), ModelWriter.State(0, 0, 1, 1, 0)) },
					new[] { ModelWriter.Mesh("M", "ROT", 0, ModelWriter.Pivots(), new[] { 500 }, new[] { 1f }, square, square) })));
			model.setTexture(0, new Texture2D());
			foreach (var (angle, batches) in new[] { (0f, 1), (30f, 0) })
			{
				model.setParamFloat("PARAM_ANGLE", angle);
				model.update();
				Graphics.Drawn.Clear();
				model.draw();
				Assert.Equal(batches, Graphics.Drawn.Count);
			}
		}

		[Fact]
		public void Draw_BatchesConsecutiveMeshesOfOneTexture()
		{
			var model = Load();
			var t0 = new Texture2D();
			var t1 = new Texture2D();
			model.setTexture(0, t0);
			model.setTexture(1, t1);
			// At -10 MESH_B's draw order is its first key, 400, so it comes before A (520) and C
			// (550).
			model.setParamFloat("PARAM_ANGLE", -10);
			model.update();
			Graphics.Drawn.Clear();
			model.draw();
			// Order 400 (B, texture 1), then A and C (texture 0) in one batch.
			Assert.Equal(2, Graphics.Drawn.Count);
			Assert.Same(t1, Graphics.Drawn[0].material.mainTexture);
			Assert.Same(t0, Graphics.Drawn[1].material.mainTexture);
			Assert.Equal(8, Graphics.Drawn[1].vertices.Length);
			// A and C are four-point fans of two triangles each: 8 vertices and 12 indices.
			Assert.Equal(12, Graphics.Drawn[1].triangles.Length);
			// C's first index is offset by A's four vertices, so it is 4.
			Assert.Equal(4, Graphics.Drawn[1].triangles[6]);

			model.setParamFloat("PARAM_ANGLE", 10);
			model.update();
			Graphics.Drawn.Clear();
			model.draw();
			// Order A (520), C (550), B (600): textures 0, 0, 1.
			Assert.Equal(new[] { t0, t1 }, Graphics.Drawn.Select(d => d.material.mainTexture));
		}

		[Fact]
		public void DrawBatcher_SplitsOnEveryTextureChange()
		{
			// Materials exist only for textures 0 and 1, which is why item "e" on texture 5 is
			// dropped.
			var batcher = new DrawBatcher();
			batcher.SetMaterial(0, new Material(null));
			batcher.SetMaterial(1, new Material(null));
			float[] v = { 0, 0, 1, 0, 1, 1 };
			ushort[] idx = { 0, 1, 2 };
			Graphics.Drawn.Clear();
			batcher.setupDraw();
			foreach (var (id, tex, opacity) in new[] { ("a", 0, 1f), ("b", 1, 1f), ("c", 0, 1f), ("d", 0, 0.001f), ("e", 5, 1f) })
			{
				batcher.setCurrentDDID(DrawDataID.getID(id));
				batcher.drawTexture(tex, 3, idx, v, v, opacity, 0);
			}
			batcher.flush();
			// A, B, A: three batches; a near-transparent mesh and a texture without material are skipped.
			Assert.Equal(3, Graphics.Drawn.Count);
			Assert.All(Graphics.Drawn, d => Assert.Equal(3, d.vertices.Length));
		}
	}
}
