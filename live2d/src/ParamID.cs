/*
 * Interns parameter IDs so that each distinct string maps to a single shared ParamID. Because the
 * constructor is private, instances can be created only through getID or getIDAsync.
 */
using System.Collections.Generic;

namespace live2d
{
	public class ParamID : ID
	{
		private static Dictionary<string, ParamID> idTable = new Dictionary<string, ParamID>();
		private static readonly object idLock = new object();

		private ParamID(string id)
		{
			this.id = id;
		}

		/// <summary>
		/// Returns the cached instance for a known string and otherwise creates and registers a new
		/// one.
		/// </summary>
		public static ParamID getID(string tmp_idstr)
		{
			// When Live2D.lockIdTables is set, lookups take the lock. Otherwise the table is
			// accessed unsynchronized and must stay on one thread.
			if (Live2D.lockIdTables)
			{
				return getIDAsync(tmp_idstr);
			}
			if (idTable.ContainsKey(tmp_idstr))
			{
				return idTable[tmp_idstr];
			}
			ParamID paramID = new ParamID(tmp_idstr);
			idTable.Add(tmp_idstr, paramID);
			return paramID;
		}

		/// <summary>
		/// Performs the lookup and the possible insert under idLock, releasing it on both return
		/// paths.
		/// </summary>
		public static ParamID getIDAsync(string tmp_idstr)
		{
			System.Threading.Monitor.Enter(idLock);
			if (idTable.ContainsKey(tmp_idstr))
			{
				ParamID found = idTable[tmp_idstr];
				System.Threading.Monitor.Exit(idLock);
				return found;
			}
			ParamID paramID = new ParamID(tmp_idstr);
			idTable.Add(tmp_idstr, paramID);
			System.Threading.Monitor.Exit(idLock);
			return paramID;
		}
	}
}
