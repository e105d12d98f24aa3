using System.Collections.Generic;
using UnityEngine;

namespace Map2D {
	/**
	 * オブジェクトのプロパティ設定
	 */
	public class ObjectProperty : MonoBehaviour {
		/** 親 */
		public TileMap Parent;

		/** 識別用タイプ */
		public string type;

		/** プロパティ用の辞書 */
		public Dictionary<string, string> Dictionary = new Dictionary<string, string>();
	}
}
