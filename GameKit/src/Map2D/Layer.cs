/*
 * Turns one map layer's XML node into GameObjects. The constructor reads the layer name, its
 * optional layerName and tagName properties, a comma-separated list of tile ids and any object
 * nodes. Deploy then places either the tile grid or the objects under a parent. Each tile or
 * object uses the first tileset whose IsTileset accepts its id. For tiles, every row is scanned
 * and neighbouring collider tiles are merged into wide BoxCollider2D runs. Everything spawned
 * hangs under one layer object that is created on first need. Pool-flagged instances are recorded
 * per tile id so Clear can hand them back to ObjectPool under "tileMap_" keys before that object
 * is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace Map2D {
	/**
	 * レイヤー
	 */
	public class Layer {
		/** 横幅 */
		private int _layerWidth;
		/** 縦幅 */
		private int _layerHeight;
		/** タイルの横幅 */
		private int _tileWidth;
		/** タイルの縦幅 */
		private int _tileHeight;
		/** タイルID配列 */
		private int[] _tileIds;
		/** オブジェクト用XMLデータ */
		private XmlNodeList _objectData;
		/** 名前 */
		private string _name;

		/** レイヤー用のゲームオブジェクト */
		private GameObject layerObject;
		/** プール済みのゲームオブジェクト */
		private Dictionary<int, List<GameObject>> _poolObjects = new Dictionary<int, List<GameObject>> ();
		/** レイヤー名 */
		private string _layerName;
		/** タグ名 */
		private string _tagName;

		/**
		 * コンストラクタ
		 */
		public Layer (int layerWidth, int layerHeight, int tileWidth, int tileHeight, XmlNode nodeData) {
			this._layerWidth = layerWidth;
			this._layerHeight = layerHeight;
			this._tileWidth = tileWidth;
			this._tileHeight = tileHeight;
			
			// The layer node must have a name attribute; without it the lookup gives null and
			// InnerText throws.
			_name = nodeData.Attributes ["name"].InnerText;		//レイヤー名を代入

			//プロパティデータ
			XmlNode propertiesNode = nodeData.SelectSingleNode ("properties");
			// Properties are optional, and names other than layerName and tagName are ignored; a
			// repeated name keeps its last value.
			if (propertiesNode != null) {
				foreach (XmlNode node in propertiesNode.ChildNodes) {
					switch (node.Attributes ["name"].InnerText) {
					case "layerName":	//レイヤー名
						_layerName = node.Attributes ["value"].InnerText;
						break;
					case "tagName":		//タグ名
						_tagName = node.Attributes ["value"].InnerText;
						break;
					}
				}
			}

			//オブジェクトデータ
			_objectData = nodeData.SelectNodes ("object");

			//タイルデータ
			XmlNode dataNode = nodeData.SelectSingleNode ("data");
			if (dataNode != null) {
				string datas = dataNode.InnerText;
				// Every comma-separated piece must parse as an integer after trimming, so a
				// trailing comma or an empty item throws FormatException.
				string[] split = datas.Split (new char[]{ ',' });
				_tileIds = new int[split.Length];	//タイル用の配列を作成

				//タイルIDを取得
				for (int i = 0; i < split.Length; i++) {
					_tileIds [i] = int.Parse (split [i].ToString().Trim ());
				}
			}
		}

		/**
		 * レイヤーにあるタイルを配置する
		 */
		public void Deploy (GameObject parent, List<TileSet> tilesets, float units, string relativePath) {
			// A layer with a data node always deploys as tiles, and its object nodes are then not
			// placed.
			if (_tileIds != null) {
				_DeployTiles (parent, tilesets, units);
			} else if (_objectData != null) {
				_DeployObjects (parent, tilesets, units);
			}
		}

		/**
		 * クリア
		 */
		public void Clear () {
			// Without a layer object nothing was spawned or every tile lacked a prefab and
			// collider, so there is nothing to clear.
			if (layerObject != null) {
				//プール済みのゲームオブジェクトをプールに戻す
				if (ObjectPool.Instance != null) {
					foreach (KeyValuePair<int, List<GameObject>> item in _poolObjects) {
						foreach (GameObject obj in item.Value) {
							if (obj != null) {
								// Destroyed or inactive instances are skipped; only live, active
								// ones are pushed back.
								if (obj.activeInHierarchy) {
									// The key matches the one Pop uses in _CreateTileObject, so a
									// later deploy of the same tile id can reuse this instance.
									ObjectPool.Instance.Push (obj, "tileMap_" + item.Key);
								}
							}
						}
					}
				}

				//ゲームオブジェクトを削除してnullを入れる
				_poolObjects.Clear ();
				UnityEngine.GameObject.DestroyImmediate (layerObject);
				// Resetting to null lets the next deploy build a fresh layer object through
				// _CreateLayerObject.
				layerObject = null;
			}
		}

		/**
		 * タイルを配置
		 */
		private void _DeployTiles (GameObject parent, List<TileSet> tilesets, float units) {
			//colliderBatch用のバッファ
			Tile[,] bufferTiles = new Tile[_layerWidth, _layerHeight];

			//タイルを配置していく
			if (_tileIds != null) {
				//タイルの総数
				int maxTileCount = _layerWidth * _layerHeight;
				//タイルを配置していく
				for (int idIndex = 0; idIndex < maxTileCount; idIndex++) {
					//横位置を計算	
					int tileX = idIndex % _layerWidth;
					//縦位置を計算
					int tileZ = _layerHeight - Mathf.FloorToInt (idIndex / _layerWidth) - 1;
					//タイルのIDを計算	
					int tileId = _tileIds [idIndex];

					//タイルIDが0だったらnullが入っている場所なので何もしない
					if (tileId == 0) {
						// Id 0 marks an empty cell, so its buffer slot stays null and it gets
						// neither an object nor a collider.
						continue;
					}

					// Ids run row by row from the top, and _tileIds needs at least width*height
					// entries. With width 10 and height 5, index 23 gives tileX 3 and tileZ 5-2-1
					// = 2, so tileZ 0 is the bottom row.
					int tilesetCount = tilesets.Count;
					//タイルしたのゲームオブジェクトを作成
					for (int tilesetIndex = 0; tilesetIndex < tilesetCount; tilesetIndex++) {
						TileSet tileSet = tilesets [tilesetIndex];
						if (tileSet.IsTileset (tileId)) {
							//タイルを取得して座標を調整
							Tile tile = tileSet.GetTile (tileId);
							Vector2 pos = tile.Position;
							// Column plus the tile's position inside its cell plus the tileset
							// offset in tile units; with the default position 0.5 and no offset,
							// tileX 3 gives x 3.5, the cell centre.
							float x = tileX + pos.x + (tileSet.tileOffsetX / _tileWidth);
							// Position.y counts down from the cell top, so the default 0.5 gives
							// tileZ + 0.5, and a positive Y offset moves the tile down.
							float y = tileZ + 1 - pos.y - (tileSet.tileOffsetY / _tileHeight);

							//タイルを配置
							_CreateTileObject (parent, tileSet, tileId, x, y, units);
							// The buffer is filled even when the tile has no prefab, so
							// prefab-less tiles can still produce colliders.
							bufferTiles [tileX, tileZ] = tile;
							// Only the first matching tileset is used for an id.
							break;
						}
					}
				}
			}

			//縦列を横で走査してgColliderにセットしていく
			for (int tileZ = 0; tileZ < _layerHeight; tileZ++) {
				
				//colliderのバッチを数え上げて、複数あったら別のオブジェクトにしておく
				List<ColliderBatch> colliderBatchList = new List<ColliderBatch> ();
				// Runs are built left to right within one row; nothing merges across rows.
				ColliderBatch currentBatch = null;
				for (int tileX = 0; tileX < _layerWidth; tileX++) {
					//_bufferTileが存在してなかったら飛ばす
					if (bufferTiles [tileX, tileZ] == null || string.IsNullOrEmpty (bufferTiles [tileX, tileZ].ColliderLayerName)) {
						// Skipped cells do not close the current run themselves; a gap is caught
						// instead by the overlap test in batchable.
						continue;
					}

					//1タイル分のコライダー情報を計算
					var c = new ColliderBatch ();
					// The collider is centred in the cell with width ColliderScale.x: tileX 4 with
					// scale 0.5 gives Begin 4.25 and End 4.75, and scale 1 gives 4 to 5.
					c.Begin = tileX + (1f - bufferTiles [tileX, tileZ].ColliderScale.x) / 2f;
					c.End = tileX + (1f + bufferTiles [tileX, tileZ].ColliderScale.x) / 2f;
					c.Layer = bufferTiles [tileX, tileZ].ColliderLayerName;
					c.ScaleY = bufferTiles [tileX, tileZ].ColliderScale.y;
					c.Material = bufferTiles [tileX, tileZ].ColliderMaterial;
					c.IsTrigger = bufferTiles [tileX, tileZ].ColliderIsTrigger;

					//コライダーのバッチを作る
					if (currentBatch == null) {
						currentBatch = c;
					} else if (currentBatch.batchable (c)) {
						// Full-width neighbours touch (End 5 ≥ next Begin 5) and merge, while
						// half-width ones leave a gap (4.75 < 5.25) and stay separate.
						currentBatch.batch (c);
					} else {
						// A tile that differs in layer, height, material or trigger flag, or that
						// does not touch, closes the run and starts a new one.
						colliderBatchList.Add (currentBatch);
						currentBatch = c;
					}
				}

				// The last open run of the row is flushed here, since the loop only saves a run
				// when a new one replaces it.
				if (currentBatch != null) {
					colliderBatchList.Add (currentBatch);
					currentBatch = null;
				}

				//コライダーの個数分だけ別のオブジェクトを生成してコライダーをつけていく
				foreach (var batch in colliderBatchList) {
					
					//layerのオブジェクトを作成
					_CreateLayerObject (parent);

					// Each run gets its own child so it can carry its own Unity layer, which is
					// taken from the tile data rather than from the layer object.
					var colliderObject = new GameObject ("collider");
					colliderObject.transform.parent = layerObject.transform;
					{
						float x = (batch.Begin + batch.End) / 2f;
						float y = tileZ + 0.5f;
						// A run from Begin 2 to End 5 on row 1 is centred at (3.5, 1.5) tile
						// units, then scaled by units.
						colliderObject.transform.localPosition = new Vector2 (x * units, y * units);
						colliderObject.transform.localScale = Vector3.one;
						colliderObject.transform.localRotation = Quaternion.identity;
						colliderObject.layer = LayerMask.NameToLayer (batch.Layer);

					}

					var boxCollider = colliderObject.AddComponent<BoxCollider2D> ();
					{
						// The width spans the whole run and the height is ScaleY of a tile; both
						// are centred on the row's middle.
						boxCollider.size = new Vector2 (units * (batch.End - batch.Begin), units * batch.ScaleY);
						boxCollider.sharedMaterial = batch.Material;
						boxCollider.isTrigger = batch.IsTrigger;
					}
				}
				colliderBatchList.Clear ();
			}
		}

		/**
		 * タイルレイヤー用の空のゲームオブジェクトを生成する。
		 */
		private void _CreateLayerObject (GameObject parent) {
			//今まで生成していなかったらレイヤー用にゲームオブジェクトを生成しておく
			if (layerObject == null) {
				// Made once and reused by every tile, object and collider of this layer until
				// Clear.
				layerObject = new GameObject ();
				// The static flag is copied from the parent, so static-batched maps keep their
				// layers static.
				layerObject.isStatic = parent.isStatic;
				layerObject.name = _name;
				layerObject.transform.parent = parent.transform;
				//レイヤー名が指定されていたら新しくレイヤー割り当てる
				if (!string.IsNullOrEmpty (_layerName)) {
					layerObject.layer = LayerMask.NameToLayer (_layerName);
				}
				//タグ名が指定されていたら新しくタグ割り当てる
				if (!string.IsNullOrEmpty (_tagName)) {
					layerObject.tag = _tagName;
				}
				// Identity local transform keeps child positions in the parent's space, scaled
				// only by units.
				layerObject.transform.localPosition = Vector3.zero;
				layerObject.transform.localRotation = Quaternion.identity;
				layerObject.transform.localScale = Vector3.one;
			}
		}

		/**
		 * オブジェクトの配置
		 */
		private void _DeployObjects (GameObject parent, List<TileSet> tilesets, float units) {
			//TileMap
			TileMap tileMap = parent.GetComponent<TileMap> ();

			//タイルを配置していく
			foreach (XmlNode objectNode in _objectData) {
				// Object nodes without a gid are ignored.
				if (objectNode.Attributes ["gid"] != null) {
					//タイルIDを計算	
					int tileId = Int32.Parse (objectNode.Attributes ["gid"].InnerText);

					//座標を計算
					float x = Int32.Parse (objectNode.Attributes ["x"].InnerText);
					// The y value is flipped so it grows upward: tileHeight 32, layerHeight 10 and
					// y 64 give 352 - 64 = 288, which becomes 288/32 - 0.5 = 8.5 tile units; x 96
					// becomes 96/32 + 0.5 = 3.5. x and y must be integers or Int32.Parse throws.
					float y = _tileHeight * (_layerHeight + 1) - Int32.Parse (objectNode.Attributes ["y"].InnerText);

					//セットを探す
					int tilesetCount = tilesets.Count;
					for (int tilesetIndex = 0; tilesetIndex < tilesetCount; tilesetIndex++) {
						TileSet tileSet = tilesets [tilesetIndex];
						if (tileSet.IsTileset (tileId)) {

							GameObject spawnedObject = _CreateTileObject (parent, tileSet, tileId, x / _tileWidth + 0.5f, y / _tileHeight - 0.5f, units);
							// A tile without a prefab spawns nothing, so the object also gets no
							// name, properties or group entry.
							if (spawnedObject == null) {
								break;
							}

							if (objectNode.Attributes ["name"] != null) {
								spawnedObject.name = objectNode.Attributes ["name"].InnerText;
							}

							ObjectProperty op = spawnedObject.AddComponent<ObjectProperty> ();
							// tileMap is read from the parent, which must carry a TileMap when
							// objects have a type, because the grouping below goes through it.
							op.Parent = tileMap;

							if (objectNode.Attributes ["type"] != null) {
								string type = objectNode.Attributes ["type"].InnerText;
								op.type = type;

								// Objects are grouped by type on the shared TileMap, in spawn
								// order.
								if (!tileMap.GroupObjects.ContainsKey (type)) {
									tileMap.GroupObjects [type] = new List<GameObject> ();
								}
								tileMap.GroupObjects [type].Add (spawnedObject);
							}
							//プロパティデータ
							XmlNode propertiesNode = objectNode.SelectSingleNode ("properties");
							if (propertiesNode != null) {
								// The property list replaces the default empty dictionary; a
								// repeated property name makes Add throw.
								op.Dictionary = new Dictionary<string, string>();
								XmlNodeList nodes = propertiesNode.SelectNodes ("property");
								foreach (XmlNode node in nodes) {
									op.Dictionary.Add (node.Attributes ["name"].InnerText, node.Attributes ["value"].InnerText);
								}
							}
							break;
						}
					}
				}
			}
		}

		/**
		 * タイルセットデータから、タイルを配置していく
		 */
		private GameObject _CreateTileObject (GameObject parent, TileSet tileset, int tileId, float x, float y, float units) {
			//レイヤー用のゲームオブジェクトを生成しておく
			_CreateLayerObject (parent);

			Tile tile = tileset.GetTile (tileId);
			GameObject prefab = tile.Prefab;

			if (prefab != null) {
				//プールオブジェクトがなければインスタンス化
				GameObject spawnedObject = null;
				// A pooled instance is tried for every prefab tile whenever a pool exists,
				// whatever IsPoolObject says; a new copy is instantiated only if none comes back.
				if (ObjectPool.Instance != null)
					spawnedObject = ObjectPool.Instance.Pop ("tileMap_" + tileId);
				if (spawnedObject == null) {
					spawnedObject = UnityEngine.GameObject.Instantiate (prefab);
				}

				//プールオブジェクトに対応
				if (tile.IsPoolObject) {
					if (!_poolObjects.ContainsKey (tileId)) {
						_poolObjects.Add (tileId, new List<GameObject> ());
					}
					_poolObjects [tileId].Add (spawnedObject);
				}

				//オブジェクトの場所を配置する。Prefabの値とタイルの座標調整の分を追加で足す
				spawnedObject.transform.parent = layerObject.transform;
				// The prefab's own local offset is added on top of the tile position, and its
				// rotation and scale are reapplied, so a reused pooled object matches a fresh one.
				spawnedObject.transform.localPosition = new Vector3 (x * units, y * units, 0) + prefab.transform.localPosition;
				spawnedObject.transform.localRotation = prefab.transform.rotation;
				spawnedObject.transform.localScale = prefab.transform.localScale;

				return spawnedObject;
			}
			// No prefab means no object, though the layer object has already been created above.
			return null;
		}

		/**
		 * ColliderBatch
		 */
		private class ColliderBatch {
			/// <summary>
			/// Begin and End are x positions in tile units along one row.
			/// </summary>
			public float Begin;
			public float End;
			public string Layer;
			public float ScaleY;
			public PhysicsMaterial2D Material;
			public bool IsTrigger;

			/// <summary>
			/// Runs merge only when every collider setting matches and the new one starts at or
			/// before the current end.
			/// </summary>
			public bool batchable (ColliderBatch col) {
				return (Layer == col.Layer
				&& ScaleY == col.ScaleY
				&& Material == col.Material
				&& IsTrigger == col.IsTrigger
				&& End >= col.Begin);
			}

			public void batch (ColliderBatch col) {
				// Only End moves, since rows are scanned left to right and a later tile never
				// starts before Begin.
				End = col.End;
			}
		}
	}
}
