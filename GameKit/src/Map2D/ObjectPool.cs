using System.Collections.Generic;
using UnityEngine;

namespace Map2D {
	/**
	 * オブジェクトプール: objects kept inactive under the pool, by key, for reuse.
	 */
	public class ObjectPool : MonoBehaviour {
		public static ObjectPool Instance { get; private set; }

		private Dictionary<string, Stack<GameObject>> _objects = new Dictionary<string, Stack<GameObject>> ();

		void Awake () {
			Instance = this;
		}

		void OnDestroy () {
			if (Instance == this) {
				Instance = null;
			}
		}

		public void Push (GameObject obj, string key) {
			obj.SetActive (false);
			obj.transform.parent = transform;
			if (!_objects.ContainsKey (key)) {
				_objects [key] = new Stack<GameObject> ();
			}
			_objects [key].Push (obj);
		}

		/**
		 * A kept object, active again and out of the pool, or null.
		 */
		public GameObject Pop (string key) {
			Stack<GameObject> stack;
			if (_objects.TryGetValue (key, out stack)) {
				while (stack.Count > 0) {
					GameObject obj = stack.Pop ();
					if (obj != null) {
						obj.transform.parent = null;
						obj.SetActive (true);
						return obj;
					}
				}
			}
			return null;
		}
	}
}
