/*
 * Loads map data from an XML TextAsset through TileData and deploys it under this GameObject on
 * Start. Flags make Load and Deploy run once until cleared, and Deploy calls Load first.
 * ClearTiles removes the spawned objects but keeps the data so Deploy can run again, while Clear
 * also drops the data so the next Load rebuilds it. Size, properties and groups read through
 * _tileData and need Load first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Map2D {
	public class TileMap : MonoBehaviour {

		/** タイルが格納されたフォルダ名 */
		public string tileFolder;
		/** タイル情報のXMLアセット */
		public TextAsset tileXml;
		/** タイルデータ */
		private TileData _tileData;

		/** タイルの大きさの倍率 */
		public float tileSize = 20f;

		/** 読み込み済みかどうか */
		private bool _isLoaded;
		/** 配置済みかどうか */
		private bool _isDeployed;

		/**
		 * 開始
		 */
		public void Start () {
			Deploy ();
		}

		/**
		 * 読み込み
		 */
		public void Load () {
			if (!_isLoaded) {
				_isLoaded = true;
				// A TileData kept after ClearTiles is reused rather than rebuilt.
				if (_tileData == null) {
					_tileData = new TileData (this.tileXml, this.tileFolder);
				}
				_tileData.Load ();
			}
		}

		/**
		 * タイルの配置
		 */
		public void Deploy () {
			//既に配置済みだったら始めなかったことにする
			if (!_isDeployed) {
				//タイル情報を読み込んでなかったらするので実行しておく
				Load ();
				_isDeployed = true;
				// tileSize is passed as the units scale for every tile and collider position.
				_tileData.DeployMap (gameObject, tileFolder, tileSize);
			}
		}

		/**
		 * タイルのクリア
		 */
		public void ClearTiles () {
			_isDeployed = false;
			if (_tileData != null) {
				_tileData.Clear ();
			}
		}

		/**
		 * クリア
		 */
		public void Clear () {
			ClearTiles ();
			_tileData = null;
			_isLoaded = false;
			_isDeployed = false;
		}

		/**
		 * 横幅を取得する
		 */
		public float Width () {
			// 30 tiles at the default size 20 give 600 local units.
			return _tileData.HorizontalTileCount * tileSize;
		}

		/**
		 * 縦幅を取得
		 */
		public float Height () {
			return _tileData.VerticalTileCount * tileSize;
		}

		/**
		 * プロパティ一覧
		 */
		public Dictionary<string, string> Properties {
			get {
				return _tileData.Properties;
			}
		}

		public Dictionary<string, List<GameObject>> GroupObjects {
			get {
				return _tileData.GroupObjects;
			}
		}

		/**
		 * 読み込み済みかどうか
		 */
		public bool IsLoadeded {
			get {
				return _isLoaded;
			}
		}

		/**
		 * 配置済みかどうか
		 */
		public bool IsDeployed {
			get {
				return _isDeployed;
			}
		}

		/**
		 * マトリクスを計算
		 */
		public Matrix4x4 TileToWorldMatrix () {
			Matrix4x4 mtx = new Matrix4x4 ();
			// Tile coordinates are scaled by tileSize in x and y and then by this transform, so
			// tile (2,3) maps to local (40,60) at size 20.
			mtx.SetTRS (Vector3.zero, Quaternion.identity, new Vector3(tileSize, tileSize, 1.0f));

			return transform.localToWorldMatrix * mtx;
		}
	}
}
