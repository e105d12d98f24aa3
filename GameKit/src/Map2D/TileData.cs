/*
 * Parses a TMX map held in a text asset. Load reads the map's size in tiles, the tile size, the
 * map properties, the tilesets and the tile and object layers. DeployMap then has each layer place
 * its content under a parent, using the parsed tilesets. Load must run before DeployMap, because
 * both lists start empty. Clear empties each layer and the group table but keeps the parsed lists,
 * so the map can be deployed again without reloading.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace Map2D {
	/**
	 * TMX(XML)のマップデータ
	 */
	public class TileData {
		/** マップのXML */
		private TextAsset _xml;
		/** タイルが格納されたフォルダ名 */
		private string _folder;
		/** タイルセット */
		private List<TileSet> _tilesets = new List<TileSet> ();
		/** レイヤー(タイルレイヤーとオブジェクトレイヤー) */
		private List<Layer> _layers = new List<Layer> ();

		public int HorizontalTileCount { get; private set; }
		public int VerticalTileCount { get; private set; }
		public Dictionary<string, string> Properties { get; private set; }
		public Dictionary<string, List<GameObject>> GroupObjects { get; private set; }

		public TileData (TextAsset xml, string folder) {
			_xml = xml;
			_folder = folder;
			Properties = new Dictionary<string, string> ();
			GroupObjects = new Dictionary<string, List<GameObject>> ();
		}

		/**
		 * 読み込み: map size and tile size, map properties, tilesets and layers in document order.
		 */
		public void Load () {
			XmlDocument document = new XmlDocument ();
			document.LoadXml (_xml.text);
			XmlNode map = document.SelectSingleNode ("map");
			HorizontalTileCount = int.Parse (map.Attributes ["width"].InnerText);
			VerticalTileCount = int.Parse (map.Attributes ["height"].InnerText);
			int tileWidth = int.Parse (map.Attributes ["tilewidth"].InnerText);
			int tileHeight = int.Parse (map.Attributes ["tileheight"].InnerText);

			// If a property name appears twice, its later value overwrites the earlier one.
			foreach (XmlNode node in map.SelectNodes ("properties/property")) {
				Properties [node.Attributes ["name"].InnerText] = node.Attributes ["value"].InnerText;
			}
			foreach (XmlNode node in map.SelectNodes ("tileset")) {
				_tilesets.Add (new TileSet (node, _folder));
			}
			// The union path keeps tile layers and object groups in file order, so DeployMap
			// places them in that same order.
			foreach (XmlNode node in map.SelectNodes ("layer|objectgroup")) {
				_layers.Add (new Layer (HorizontalTileCount, VerticalTileCount, tileWidth, tileHeight, node));
			}
		}

		/**
		 * 全レイヤーの配置
		 */
		public void DeployMap (GameObject parent, string folder, float size) {
			foreach (Layer layer in _layers) {
				layer.Deploy (parent, _tilesets, size, folder);
			}
		}

		/**
		 * クリア
		 */
		public void Clear () {
			foreach (Layer layer in _layers) {
				layer.Clear ();
			}
			GroupObjects.Clear ();
		}
	}
}
