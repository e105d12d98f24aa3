// Stand-in for the Unity engine's meshes and drawing (UnityEngine): meshes keep their arrays,
// CombineMeshes concatenates them, and the draw calls are recorded instead of rendered.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Mesh : Object
	{
		Vector3[] vertexArray = new Vector3[0];
		Vector2[] uvArray = new Vector2[0];
		Color[] colorArray = new Color[0];
		int[] triangleArray = new int[0];

		// As in the engine, the getters hand out copies.
		public Vector3[] vertices { get { return (Vector3[])vertexArray.Clone(); } set { vertexArray = (Vector3[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])uvArray.Clone(); } set { uvArray = (Vector2[])value.Clone(); } }
		public Color[] colors { get { return (Color[])colorArray.Clone(); } set { colorArray = (Color[])value.Clone(); } }
		public int[] triangles { get { return (int[])triangleArray.Clone(); } set { triangleArray = (int[])value.Clone(); } }
		public int vertexCount { get { return vertexArray.Length; } }

		public void MarkDynamic() { }
		public void Optimize() { }
		public void RecalculateNormals() { }
		public void RecalculateBounds() { }

		/// <summary>Replaces this mesh with the given meshes one after another, each through its transform.</summary>
		public void CombineMeshes(CombineInstance[] combine)
		{
			var v = new List<Vector3>(); var uvs = new List<Vector2>(); var c = new List<Color>(); var t = new List<int>();
			foreach (CombineInstance ci in combine)
			{
				int offset = v.Count;
				v.AddRange(ci.mesh.vertexArray.Select(p => ci.transform.MultiplyPoint3x4(p)));
				uvs.AddRange(ci.mesh.uvArray);
				c.AddRange(ci.mesh.colorArray);
				t.AddRange(ci.mesh.triangleArray.Select(i => i + offset));
			}
			vertexArray = v.ToArray(); uvArray = uvs.ToArray(); colorArray = c.ToArray(); triangleArray = t.ToArray();
		}
	}

	public struct CombineInstance
	{
		public Mesh mesh;
		public Matrix4x4 transform;
	}

	public class Shader : Object
	{
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		public Texture2D mainTexture;
		public Material(Shader shader) { }
		public bool SetPass(int pass) { Graphics.activeMaterial = this; return true; }
	}

	/// <summary>One recorded draw: a copy of what was drawn, with what it was drawn with.</summary>
	public class DrawCall
	{
		public Vector3[] vertices;
		public Color[] colors;
		public int[] triangles;
		public Material material;
		public Matrix4x4 matrix;
	}

	public static class Graphics
	{
		internal static Material activeMaterial;
		public static readonly List<DrawCall> Drawn = new List<DrawCall>();
		public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { Record(mesh, matrix, activeMaterial, 0); }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { Record(mesh, matrix, material, layer); }
		static void Record(Mesh mesh, Matrix4x4 matrix, Material material, int layer)
		{
			Drawn.Add(new DrawCall { vertices = mesh.vertices, colors = mesh.colors, triangles = mesh.triangles, material = material, matrix = matrix });
		}
	}
}
