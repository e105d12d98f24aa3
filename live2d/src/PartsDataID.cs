/*
 * Interns part IDs so that each distinct string maps to a single shared PartsDataID. The table is
 * separate from the ParamID one, so the same string gives different objects in the two classes.
 */
using System.Collections.Generic;

namespace live2d
{
	public class PartsDataID : ID
	{
		private static Dictionary<string, PartsDataID> idTable = new Dictionary<string, PartsDataID>();
		private static readonly object idLock = new object();

		private PartsDataID(string id)
		{
			this.id = id;
		}

		/// <summary>
		/// Returns the cached instance for a known string and otherwise creates and registers a new
		/// one, so repeated calls with the same string return the same object.
		/// </summary>
		public static PartsDataID getID(string tmp_idstr)
		{
			// When Live2D.lockIdTables is set, lookups are serialized through idLock. Otherwise the
			// shared table must only be used from a single thread.
			if (Live2D.lockIdTables)
			{
				return getIDAsync(tmp_idstr);
			}
			if (idTable.ContainsKey(tmp_idstr))
			{
				return idTable[tmp_idstr];
			}
			PartsDataID partsDataID = new PartsDataID(tmp_idstr);
			idTable.Add(tmp_idstr, partsDataID);
			return partsDataID;
		}

		/// <summary>
		/// Performs the lookup and the possible insert under idLock, releasing it on both return
		/// paths.
		/// </summary>
		public static PartsDataID getIDAsync(string tmp_idstr)
		{
			System.Threading.Monitor.Enter(idLock);
			if (idTable.ContainsKey(tmp_idstr))
			{
				PartsDataID found = idTable[tmp_idstr];
				System.Threading.Monitor.Exit(idLock);
				return found;
			}
			PartsDataID partsDataID = new PartsDataID(tmp_idstr);
			idTable.Add(tmp_idstr, partsDataID);
			System.Threading.Monitor.Exit(idLock);
			return partsDataID;
		}
	}
}
