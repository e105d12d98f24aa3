namespace GameKit
{
	using UnityEngine;
	using System.Collections.Generic;
	
	public static class ServiceUtil
	{
		/// <summary>
		/// Holds the first instance found for each type. A failed lookup is not stored, and a
		/// destroyed instance is replaced, so the next call searches again.
		/// </summary>
		private static Dictionary<System.Type, Service> cache = new Dictionary<System.Type, Service>();
		
		public static T Service<T> () where T : Service{
			var type = typeof(T);
			
			Service service = null;
			if (cache.TryGetValue(type, out service) && service != null) {
				return (T)service;
			}
			var scriptableService = GameObject.FindObjectOfType<T>();
			if (scriptableService != null) {
				cache[type] = scriptableService;
			}
			
			return scriptableService;
		}
	}
}
