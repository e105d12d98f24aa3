/*
 * Gathers drawn pieces into per-texture batches and draws them as combined meshes. setupDraw
 * starts a pass, and setCurrentDDID names the piece that the next drawTexture call belongs to.
 * drawTexture builds a cached mesh for that name the first time, later rewrites its positions and
 * colors, and appends it to the current batch. flush combines each batch and draws it with the
 * material given to SetMaterial for its texture, using the matrix from SetWorldMatrix.
 */
using UnityEngine;
using System.Collections.Generic;

namespace live2d{
	internal class DrawBatcher : DrawParam {
		
		
		private const float DepthStep = 0.01f;
		
		/// <summary>
		/// Meshes are cached by the string form of the draw data ID and kept across passes, so
		/// later draws only overwrite vertex positions and colors.
		/// </summary>
		private Dictionary<string,MeshCombineEntry> meshEntries;
		
		private List<CombinedMeshBuilder> builders;
		
		private int builderIndex = 0;
		
		internal List<Material> Materials;
		
		private Matrix4x4 worldMatrix;
		
		private DrawDataID currentDrawDataId;		
		private bool depthEnabled;
		
		private int depthMode;
		
		private int layer ;
		
		/// <summary>
		/// The z given to the next mesh when depthMode is 1. It starts at 0 each pass and grows by
		/// DepthStep per draw, so the third draw sits at 0.02.
		/// </summary>
		private float depthZ;
										
		
		public DrawBatcher()
		{
			meshEntries = new Dictionary<string,MeshCombineEntry>();
			
			builders = new List<CombinedMeshBuilder>();
			Materials = new List<Material>();
		}
		
		
		
		
		
		public void SetWorldMatrix(Matrix4x4 matrix)
		{
			worldMatrix = matrix;
		}
		
		
		override public void setupDraw()
		{
			builderIndex = 0;
			currentDrawDataId = null;
			depthZ = 0;
		}
		
		
		
		
		
		override public void  drawTexture( int textureNo, int vertexCount_, ushort[] indexArray, float[] vertexArray, float[] uvArray, float opacity, int colorType){
			if (opacity < 0.01)
			{
				return ;
			}
			if (Materials.Count <= textureNo)
			{
				return ;
			}
			var key = currentDrawDataId.toString();
			CombinedMeshBuilder builder;
			// Consecutive draws with the same texture share a batch. A texture change moves to the
			// next batch, adding one if needed, so textures 0, 0, 1, 0 land in three batches and
			// drawing order is kept.
			if (builders.Count <= builderIndex)
			{
				builders.Add(new CombinedMeshBuilder());
			}
			else
			{
				var currentTexture = builders[builderIndex].MeshIndex;
				if (textureNo != currentTexture)
				{
					builderIndex++;
					if (builders.Count <= builderIndex)
					{
						builders.Add(new CombinedMeshBuilder());
					}
				}
			}
			builder = builders[builderIndex];
			builder.MeshIndex = textureNo;
			if (!meshEntries.ContainsKey(key))
			{
				var newEntry = new MeshCombineEntry();
				meshEntries.Add(key, newEntry);
				createMesh(meshEntries[key], vertexArray, uvArray, indexArray, opacity);
			}
			else
			{
				var entry = meshEntries[key];
				if (meshEntries[key].Instance.mesh == null)
				{
					entry.Instance.mesh = new Mesh();
					createMesh(entry, vertexArray, uvArray, indexArray, opacity);
				}
				var mesh = entry.Instance.mesh;
				var color = entry.VertexColor;
				// The cached mesh keeps its vertex count, so vertexArray must hold at least two
				// floats per existing vertex. Only x and y are rewritten, plus z in depth mode 1.
				var vertices = mesh.vertices;
				int count = vertices.Length;
				if (depthMode == 1)
				{
					for (int i = 0; i < count; i++)
					{
						vertices[i].x = vertexArray[i * 2];
						vertices[i].y = vertexArray[i * 2 + 1];
						vertices[i].z = depthZ;
					}
					depthZ += DepthStep;
				}
				else
				{
					for (int i = 0; i < count; i++)
					{
						vertices[i].x = vertexArray[i * 2];
						vertices[i].y = vertexArray[i * 2 + 1];
					}
				}
				mesh.vertices = vertices;
				var colors = mesh.colors;
				count = colors.Length;
				// Colors are rebuilt only when the tint or the opacity-scaled alpha differs from
				// the entry's stored color.
				if (color.a != baseAlpha * opacity || color.r != baseRed || color.g != baseGreen || color.b != baseBlue)
				{
					color.a = baseAlpha * opacity;
					color.r = baseRed;
					color.g = baseGreen;
					color.b = baseBlue;
					for (int i = 0; i < count; i++)
					{
						colors[i] = color;
					}
					
					mesh.colors = colors;
				}				
			}
			builder.Entries.Add(meshEntries[key]);
		}
		
		/// <summary>
		/// vertexArray and uvArray hold x, y pairs, so length 8 yields 4 vertices. Indices are
		/// widened from ushort to int. Every vertex gets the base tint with alpha scaled by
		/// opacity, so base alpha 1 and opacity 0.5 give 0.5.
		/// </summary>
		private void createMesh(MeshCombineEntry entry, float[] vertexArray, float[] uvArray, ushort[] indexArray, float opacity)
		{
			Mesh mesh = entry.Instance.mesh;
			mesh.MarkDynamic();
			mesh.Optimize();
			Vector3[] vtx = new Vector3[vertexArray.Length / 2];
			if (depthMode == 1)
			{
				for (int i = 0; i < vtx.Length; i++)
				{
					vtx[i].x = vertexArray[i * 2];
					vtx[i].y = vertexArray[i * 2 + 1];
					vtx[i].z = depthZ;
				}
				depthZ += DepthStep;
			}
			else
			{
				for (int i = 0; i < vtx.Length; i++)
				{
					vtx[i].x = vertexArray[i * 2];
					vtx[i].y = vertexArray[i * 2 + 1];
					vtx[i].z = 0;
				}
			}
			Vector2[] uv = new Vector2[vertexArray.Length / 2];
            for (int i = 0; i < uv.Length; i++)
            {
                //UVはそのままだとテクスチャを逆転して表示してしまうのでYを反転して直す
                uv[i].x = uvArray[i * 2 + 0];
                uv[i].y = 1f- uvArray[i * 2 + 1];
            }
            int[] tri = new int[indexArray.Length];
            for (int i = 0; i < indexArray.Length; i++)
            {
                tri[i] = indexArray[i];
            }
            Color color = new Color(baseRed, baseGreen, baseBlue, baseAlpha * opacity);
			Color[] colors = new Color[vertexArray.Length / 2];
			for (int i = 0; i < colors.Length; i++)
			{
				colors[i] = color;
			}
			mesh.vertices = vtx;
			mesh.triangles = tri;
			mesh.uv = uv;
			mesh.colors = colors;
		}
		
		/// <summary>
		/// Combines each non-empty batch whose texture has a material slot, sets that material's
		/// first pass, and draws at once with the world matrix. Batches without a slot keep their
		/// entries.
		/// </summary>
		internal void flush()
		{
			for (int count = builders.Count, i = 0; i < count; i++)
			{
				var builder = builders[i];
				if (builder.Entries.Count != 0)
				{
					var textureNo = builder.MeshIndex;
					if (Materials.Count > textureNo)
					{
						var mesh = builder.CombinedMesh;
						mesh.CombineMeshes(builder.GetCombineInstances());
						Materials[textureNo].SetPass(0);
						Graphics.DrawMeshNow(mesh, worldMatrix);
						builder.Entries.Clear();
					}
				}
			}
		}
		
		private void flushMeshMask()
		{
			for (int count = builders.Count, i = 0; i < count; i++)
			{
				var builder = builders[i];
				if (builder.Entries.Count != 0)
				{
					var textureNo = builder.MeshIndex;
					if (Materials.Count > textureNo)
					{
						var mesh = builder.CombinedMesh;
						mesh.CombineMeshes(builder.GetCombineInstances());
						Materials[textureNo].SetPass(0);
						// Unlike flush, this queues the combined mesh with its material on layer
						// instead of drawing immediately.
						Graphics.DrawMesh(mesh, worldMatrix, Materials[textureNo], layer);
                        builder.Entries.Clear();
					}
				}
			}
		}
		
		public void SetMaterial(int index, Material material)
		{
			// Pads the list with null up to index. With one material and index 3, three nulls are
			// added before slot 3 is set.
			if (Materials.Count < index + 1)
			{
				for (int i = Materials.Count; i < index + 1; i++)
				{
					Materials.Add(null);
				}
			}
			Materials[index] = material;
		}
		
		
		override public void  setCurrentDDID( DrawDataID id){
			currentDrawDataId = id;
		}

		public bool IsDepthEnabled()
		{
			return depthEnabled;
		}
		
		public int GetDepthMode()
		{
			return depthMode;
		}
	}
}
