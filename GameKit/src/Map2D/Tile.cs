/*
 * Holds one tile's settings read from property nodes that each have a name and a value attribute.
 * Unknown names are ignored, and a repeated name overwrites the earlier value. The constructor
 * only records the prefab and material names; Prefab and ColliderMaterial start null and are
 * assigned from outside.
 */
using System;
using System.Globalization;
using System.Xml;
using UnityEngine;

namespace Map2D
{
	/**
	 * 各タイル用
	 */
	public class Tile
	{
		/** タイル用のプレハブ */
		public GameObject Prefab;

		/**
		 * コンストラクタ
		 * プロパティ
		 */
		public Tile(XmlNode properties)
		{
			// The defaults give a collider filling the whole cell, a position at the cell centre
			// and a solid collider.
			ColliderScale = Vector2.one;
			Position = new Vector2(0.5f, 0.5f);
			ColliderIsTrigger = false;

			//プロパティデータ
			if (properties != null)
			{
				// Every child node must carry a name attribute, or the lookup gives null and
				// throws.
				foreach (XmlNode node in properties)
				{
					switch (node.Attributes["name"].InnerText)
					{
						case "prefab":	//プレハブ
							PrefabName = node.Attributes["value"].InnerText;
							break;
						case "x":		//タイル内での横位置
							// InvariantCulture makes "0.25" parse the same on every system locale;
							// the values are fractions of a cell.
							Position = new Vector2(float.Parse(node.Attributes["value"].InnerText, CultureInfo.InvariantCulture), Position.y);
							break;
						case "y":		//タイル内での縦位置
							Position = new Vector2(Position.x, float.Parse(node.Attributes["value"].InnerText, CultureInfo.InvariantCulture));
							break;
						case "colliderLayerName":	//レイヤー名
							ColliderLayerName = node.Attributes["value"].InnerText;
							break;
						case "colliderScaleX":	//横幅
							ColliderScale = new Vector2(float.Parse(node.Attributes["value"].InnerText, CultureInfo.InvariantCulture), ColliderScale.y);
							break;
						case "colliderScaleY":	//縦幅
							ColliderScale = new Vector2(ColliderScale.x, float.Parse(node.Attributes["value"].InnerText, CultureInfo.InvariantCulture));
							break;
						case "colliderMaterial":
							ColliderMaterialName = node.Attributes["value"].InnerText;
							break;
						case "colliderIsTrigger":
							// Boolean.Parse accepts "true" or "false" in any letter case and
							// throws on anything else.
							ColliderIsTrigger = Boolean.Parse(node.Attributes["value"].InnerText);
							break;
						case "pool":
							IsPoolObject = Boolean.Parse(node.Attributes["value"].InnerText);
							break;
					}
				}
			}
		}

		/** Prefabの名前 */
		public string PrefabName { get; private set; }
		/** タイル内での座標 */
		public Vector2 Position { get; private set; }
		/** コライダーのレイヤー名 */
		public string ColliderLayerName{ get; private set; }
		/** コライダーの大きさ */
		public Vector2 ColliderScale{ get; private set; }
		/** コライダーのマテリアル */
		public PhysicsMaterial2D ColliderMaterial{ get; set; }
		/** マテリアル名 */
		public string ColliderMaterialName{ get; private set; }
		/** コライダーがトリガーかどうか */
		public bool ColliderIsTrigger{ get; private set; }
		/** オブジェクトプールを利用するかどうか */
		public bool IsPoolObject{ get; private set; }
	}
}
