/*
 * Writes byte streams in the layout BReader reads. Ints are four bytes with the high byte first,
 * floats are stored as their bit pattern, and strings as a byte length followed by UTF-8. Typed
 * values start with a kind or class number. Each static factory returns an Action<ModelWriter>, so
 * nested objects are written in place as List calls them in order. Model adds the format header,
 * the parameters, the parts and the canvas size, and Sample builds the model most live2d tests
 * load.
 */
using System;
using System.Collections.Generic;
using live2d;

namespace Tests.Live2D
{
	/// <summary>Writes the model stream that BReader reads, for the tests' own small models.</summary>
	public class ModelWriter
	{
		readonly List<byte> bytes = new List<byte>();
		public byte[] ToArray() => bytes.ToArray();

		/// <summary>
		/// High byte first: 8 is written as 00 00 00 08.
		/// </summary>
		public ModelWriter Int(int v) { bytes.Add((byte)(v >> 24)); bytes.Add((byte)(v >> 16)); bytes.Add((byte)(v >> 8)); bytes.Add((byte)v); return this; }
		public ModelWriter Float(float v) => Int(BitConverter.SingleToInt32Bits(v));
		/// <summary>
		/// The length is the UTF-8 byte count, not the character count.
		/// </summary>
		public ModelWriter Str(string s) { var b = System.Text.Encoding.UTF8.GetBytes(s); Int(b.Length); bytes.AddRange(b); return this; }
		public ModelWriter Null() => Int(BReader.KindNull);
		public ModelWriter Id(int kind, string s) => Int(kind).Str(s);
		public ModelWriter ParamId(string s) => Id(BReader.KindParamID, s);
		/// <summary>
		/// A null id writes only the null kind; MESH_C uses this for its missing target.
		/// </summary>
		public ModelWriter BaseId(string s) => s == null ? Null() : Id(BReader.KindBaseDataID, s);
		/// <summary>
		/// Ints and Floats write a count and the values with no kind in front; IntArray and
		/// FloatArray add the kind.
		/// </summary>
		public ModelWriter Ints(params int[] v) { Int(v.Length); foreach (var x in v) Int(x); return this; }
		public ModelWriter Floats(params float[] v) { Int(v.Length); foreach (var x in v) Float(x); return this; }
		public ModelWriter IntArray(params int[] v) => Int(BReader.KindIntArray).Ints(v);
		public ModelWriter FloatArray(params float[] v) => Int(BReader.KindFloatArray).Floats(v);
		/// <summary>
		/// Writes the list kind and the item count, then lets each item write itself in order.
		/// </summary>
		public ModelWriter List(params Action<ModelWriter>[] items) { Int(BReader.KindList).Int(items.Length); foreach (var i in items) i(this); return this; }

		// The classes of SerialObjectFactory, each with its fields in stored order.
		public static Action<ModelWriter> Pivots(params (string param, float[] keys)[] entries) => w =>
		{
			// A class 66 object holding a list of class 67 entries, each with a parameter id, its
			// key count and a float array of the keys.
			w.Int(66).List(Array.ConvertAll(entries, e => (Action<ModelWriter>)(x => x.Int(67).ParamId(e.param).Int(e.keys.Length).FloatArray(e.keys))));
		};
		public static Action<ModelWriter> State(float ox, float oy, float sx, float sy, float rot) => w => w.Int(69).Float(ox).Float(oy).Float(sx).Float(sy).Float(rot);
		public static Action<ModelWriter> Rotation(string id, string target, Action<ModelWriter> pivots, params Action<ModelWriter>[] states) => w =>
		{
			// Rotation fields: its id, its target, the pivots, then one state for each key.
			w.Int(68).BaseId(id).BaseId(target); pivots(w); w.List(states);
		};
		public static Action<ModelWriter> Warp(string id, string target, int rows, int cols, Action<ModelWriter> pivots, params float[][] points) => w =>
		{
			// Warp fields: id, target, grid rows and columns, pivots, then one point array per
			// key.
			w.Int(65).BaseId(id).BaseId(target).Int(rows).Int(cols); pivots(w);
			w.List(Array.ConvertAll(points, p => (Action<ModelWriter>)(x => x.FloatArray(p))));
		};
		public static Action<ModelWriter> Mesh(string id, string target, int texture, Action<ModelWriter> pivots, int[] drawOrders, float[] opacities, float[] uvs, params float[][] points) => w =>
		{
			w.Int(70).Id(BReader.KindDrawDataID, id).BaseId(target); pivots(w);
			// The first draw order is written on its own, then the full list of orders and the
			// opacities.
			w.Int(drawOrders[0]).Ints(drawOrders).Floats(opacities);
			// Each key holds x, y pairs, so eight floats make four points.
			int pointCount = points[0].Length / 2;
			var tris = new List<int>();
			// A fan from point 0: four points give triangles (0, 1, 2) and (0, 2, 3).
			for (int i = 1; i + 1 < pointCount; i++) { tris.Add(0); tris.Add(i); tris.Add(i + 1); }
			w.Int(texture).Int(pointCount).Int(tris.Count / 3).IntArray(tris.ToArray());
			w.List(Array.ConvertAll(points, p => (Action<ModelWriter>)(x => x.FloatArray(p))));
			// The UVs follow the key points, and a final int 0 ends the mesh.
			w.FloatArray(uvs).Int(0);
		};
		public static Action<ModelWriter> Part(string id, bool visible, Action<ModelWriter>[] bases, Action<ModelWriter>[] meshes) => w =>
		{
			w.Int(133).Id(BReader.KindPartsDataID, id).Int(visible ? 1 : 0).List(bases).List(meshes);
		};
		public static Action<ModelWriter> Param(string id, float min, float max, float def) => w => w.Int(131).Float(min).Float(max).Float(def).ParamId(id);

		public static byte[] Model(Action<ModelWriter>[] parameters, params Action<ModelWriter>[] parts)
		{
			var w = new ModelWriter();
			// loadModel returns null for a stream that does not start with this header id.
			w.Int(SerialObjectFactory.FormatHeaderId).Int(8);
			// The parameter list and part list come after two fixed class numbers, and are
			// followed by 400 and 300, which the tests read back as a canvas width of 400.
			w.Int(136).Int(137).List(parameters).List(parts).Int(400).Int(300);
			return w.ToArray();
		}

		static readonly float[] Square = { 0, 0, 1, 0, 1, 1, 0, 1 };

		/// <summary>One parameter, a part, a rotation deformer, a warp deformer targeting it and
		/// three meshes: on the warp (texture 0), on the model (texture 1), on the model (texture 0).</summary>
		public static byte[] Sample()
		{
			// Rotation keys at -30, 0 and 30 of PARAM_ANGLE, matched to the -90, 0 and 90 degree
			// states below.
			var angle = Pivots(("PARAM_ANGLE", new float[] { -30, 0, 30 }));
			var fixedKey = Pivots();
			// MESH_B has keys only on -10..10, so at 30 it lies outside them and is not drawn.
			var ranged = Pivots(("PARAM_ANGLE", new float[] { -10, 10 }));
			// WARP is listed before ROT here, yet the loaded model gives ROT the first index.
			return Model(new[] { Param("PARAM_ANGLE", -30, 30, 0) },
				Part("PARTS_01", true,
					new[] {
						Warp("WARP", "ROT", 1, 1, fixedKey, new float[] { -10, -10, 10, -10, -10, 10, 10, 10 }),
						Rotation("ROT", "DST_BASE", angle, State(100, 100, 1, 1, -90), State(100, 100, 1, 1, 0), State(100, 100, 1, 1, 90)),
					},
					new[] {
						Mesh("MESH_A", "WARP", 0, fixedKey, new[] { 520 }, new[] { 1f }, Square, new float[] { 0, 0, 1, 0, 1, 1, 0, 1 }),
						Mesh("MESH_B", "DST_BASE", 1, ranged, new[] { 400, 600 }, new[] { 0.5f, 1f }, Square, new float[] { 0, 0, 10, 0, 10, 10, 0, 10 }, new float[] { 0, 0, 20, 0, 20, 20, 0, 20 }),
						Mesh("MESH_C", null, 0, fixedKey, new[] { 550 }, new[] { 1f }, Square, new float[] { 5, 5, 6, 5, 6, 6, 5, 6 }),
					}));
		}
	}
}
