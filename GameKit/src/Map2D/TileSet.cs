/*
 * Holds one TMX tileset as a table keyed by local tile id. A global tile id is looked up by
 * subtracting the set's first id, and entries can carry a prefab and a collider material loaded
 * from resources.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace Map2D {
	/**
	 * タイルセット
	 */
	public class TileSet {
		/** 最初のタイルID */
		public int firstId;
		/** タイルの描画オフセット(TMXのtileoffset) */
		public float tileOffsetX;
		public float tileOffsetY;
		/** タイル(タイルセット内のIDごと) */
		private Dictionary<int, Tile> _tiles = new Dictionary<int, Tile> ();

		/**
		 * コンストラクタ: every id of the set gets a tile; the ones with properties take them, with
		 * their prefab and collider material loaded from the folder.
		 */
		public TileSet (XmlNode node, string folder) {
			firstId = int.Parse (node.Attributes ["firstgid"].InnerText);
			XmlNode offset = node.SelectSingleNode ("tileoffset");
			if (offset != null) {
				tileOffsetX = float.Parse (offset.Attributes ["x"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
				tileOffsetY = float.Parse (offset.Attributes ["y"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
			}
			// With a tilecount, every local id from 0 to count-1 first gets a tile without
			// properties, so IsTileset is true even for ids that have no tile element. Tile
			// elements then replace those entries by their id.
			if (node.Attributes ["tilecount"] != null) {
				int count = int.Parse (node.Attributes ["tilecount"].InnerText);
				for (int i = 0; i < count; i++) {
					_tiles [i] = new Tile (null);
				}
			}
			foreach (XmlNode tileNode in node.SelectNodes ("tile")) {
				Tile tile = new Tile (tileNode.SelectSingleNode ("properties"));
				// The name is appended to the folder with no separator, as in "Battle/Tiles/" +
				// name.
				if (!string.IsNullOrEmpty (tile.PrefabName)) {
					tile.Prefab = Resources.Load<GameObject> (folder + tile.PrefabName);
				}
				if (!string.IsNullOrEmpty (tile.ColliderMaterialName)) {
					tile.ColliderMaterial = Resources.Load<PhysicsMaterial2D> (folder + tile.ColliderMaterialName);
				}
				_tiles [int.Parse (tileNode.Attributes ["id"].InnerText)] = tile;
			}
		}

		/// <summary>
		/// For example, with a firstgid of 17, global id 20 maps to local id 3, and global id 16
		/// maps to -1, which is never a key.
		/// </summary>
		public bool IsTileset (int id) {
			return _tiles.ContainsKey (id - firstId);
		}

		public Tile GetTile (int id) {
			return _tiles [id - firstId];
		}
	}
}
