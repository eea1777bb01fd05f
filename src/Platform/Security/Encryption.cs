using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Platform.Security
{
	/// <summary>
	/// Encodes saved data with AES-256 (CBC, random IV) and an HMAC-SHA256 tag, so a wrong key or changed data
	/// decodes to null. Each key type makes its key from its own values: CID from the signed-in player's CID,
	/// FileSystem from the persistent data path, LOCKBOX from the device alone; none is a stored secret.
	/// </summary>
	public static class Encryption
	{
		public enum KeyType
		{
			CID,
			LOCKBOX,
			FileSystem,
		}

		public delegate void LogDelegate(string a_message);

		/// <summary>
		/// The folder save files live in (set by SecureFile / UnitySecurity from Application.persistentDataPath).
		/// </summary>
		public static string PersistDataPath;

		/// <summary>
		/// The player's CID, set once signed in; data encoded before that used an empty CID.
		/// </summary>
		public static string CID = string.Empty;

		public static LogDelegate Log;

		private const int IV_SIZE = 16;
		private const int TAG_SIZE = 32;

		private static byte[] MakeKey(KeyType a_keyType, string a_purpose)
		{
			string sMaterial;
			switch (a_keyType)
			{
				case KeyType.CID:			sMaterial = CID ?? string.Empty; break;
				case KeyType.FileSystem:	sMaterial = PersistDataPath ?? string.Empty; break;
				default:					sMaterial = Environment.MachineName; break;
			}
			using (SHA256 pHash = SHA256.Create())
			{
				return pHash.ComputeHash(Encoding.UTF8.GetBytes(a_purpose + "|" + a_keyType + "|" + sMaterial));
			}
		}

		public static byte[] Encode(byte[] a_data, KeyType a_keyType)
		{
			if (a_data == null) { return null; }
			using (Aes pAes = Aes.Create())
			{
				pAes.Key = MakeKey(a_keyType, "enc");
				pAes.GenerateIV();
				byte[] aCipher;
				using (ICryptoTransform pEncryptor = pAes.CreateEncryptor())
				{
					aCipher = pEncryptor.TransformFinalBlock(a_data, 0, a_data.Length);
				}
				byte[] aResult = new byte[IV_SIZE + aCipher.Length + TAG_SIZE];
				pAes.IV.CopyTo(aResult, 0);
				aCipher.CopyTo(aResult, IV_SIZE);
				using (HMACSHA256 pMac = new HMACSHA256(MakeKey(a_keyType, "mac")))
				{
					pMac.ComputeHash(aResult, 0, IV_SIZE + aCipher.Length).CopyTo(aResult, IV_SIZE + aCipher.Length);
				}
				return aResult;
			}
		}

		/// <summary>
		/// The data, or null when it was not encoded with this key type's key or was changed since.
		/// </summary>
		public static byte[] Decode(byte[] a_data, KeyType a_keyType)
		{
			if (a_data == null || a_data.Length < IV_SIZE + TAG_SIZE + 16) { return null; }
			int nCipher = a_data.Length - IV_SIZE - TAG_SIZE;
			using (HMACSHA256 pMac = new HMACSHA256(MakeKey(a_keyType, "mac")))
			{
				byte[] aTag = pMac.ComputeHash(a_data, 0, IV_SIZE + nCipher);
				byte[] aStored = new byte[TAG_SIZE];
				Array.Copy(a_data, IV_SIZE + nCipher, aStored, 0, TAG_SIZE);
				if (!CryptographicOperations.FixedTimeEquals(aTag, aStored))
				{
					if (Log != null) { Log("Encryption - data does not match key " + a_keyType); }
					return null;
				}
			}
			try
			{
				using (Aes pAes = Aes.Create())
				{
					pAes.Key = MakeKey(a_keyType, "enc");
					byte[] aIV = new byte[IV_SIZE];
					Array.Copy(a_data, aIV, IV_SIZE);
					pAes.IV = aIV;
					using (ICryptoTransform pDecryptor = pAes.CreateDecryptor())
					{
						return pDecryptor.TransformFinalBlock(a_data, IV_SIZE, nCipher);
					}
				}
			}
			catch (CryptographicException e)
			{
				if (Log != null) { Log("Encryption - " + e.Message); }
				return null;
			}
		}
	}
}
