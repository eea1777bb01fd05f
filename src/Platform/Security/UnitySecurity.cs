/*
 * The static constructor points Encryption at Unity's persistent data path and at Debug.Log, and
 * it runs only on first access to UnitySecurity.
 */
using UnityEngine;

namespace Platform.Security
{
	/// <summary>
	/// Sets up the encryption system for Unity.
	/// </summary>
	public class UnitySecurity
	{
		/// <summary>
		/// Sets PersistDataPath and logging function for this system.
		/// </summary>
		static UnitySecurity()
		{
			Encryption.PersistDataPath = Application.persistentDataPath;
			Encryption.Log = Debug.Log;
		}	
	}
}
