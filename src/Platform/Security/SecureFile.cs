/*
 * Marks files as encoded by writing a four-byte signature in front of the output of
 * Encryption.Encode with the FileSystem key, and strips that signature again before
 * Encryption.Decode. IsEncrypted looks only at that prefix, so both directions are idempotent.
 * Encoding an already signed file, or decoding an unsigned one, leaves the file untouched and
 * returns false. Encryption.PersistDataPath is filled from Unity's persistent data path whenever
 * it is still empty before Encryption is called.
 */
using System;
using UnityEngine;
using System.IO;

namespace Platform.Security
{
	/// <summary>
	/// Handles encoding and decoding files that are stored as signed encrypted data.
	/// </summary>
	public class SecureFile
	{
		///////////////////////////////////////////////////////////////////////////////
		// Members
		///////////////////////////////////////////////////////////////////////////////

		private static byte[] ENCRYPT_SIG = new byte[]{ 0x45, 0x4E, 0x43, 0x59 }; //"ENCY"

		///////////////////////////////////////////////////////////////////////////////
		// Methods
		///////////////////////////////////////////////////////////////////////////////

		#region Operations

		/// <summary>
		/// Encodes a file, saving the signed encrypted data to the original file.
		/// </summary>
		/// <returns>true if the file was encoded; false if the file was already encoded before we got here.</returns>
		/// <param name="a_sPath">Full path of the file to be encoded.</param>
		public static bool Encode( string a_sPath )
		{
			// Set here as well as in UnitySecurity's static constructor, because that constructor
			// runs only once UnitySecurity is first accessed.
			if( string.IsNullOrEmpty(Encryption.PersistDataPath) )
			{
				Encryption.PersistDataPath = Application.persistentDataPath;
			}

			// The whole file is read into memory, and a missing file throws from File.ReadAllBytes
			// instead of returning false.
			byte[] readFile = File.ReadAllBytes(a_sPath);
			if( IsEncrypted(readFile) ) // make sure we aren't encoding twice
			{
				return false;
			}

			byte[] encoded_buffer = Encryption.Encode(readFile,Encryption.KeyType.FileSystem);
			// The file is laid out as the signature followed by the encoded data. For example, 100
			// encoded bytes give a 104-byte buffer that overwrites the original file.
			byte[] write_buffer = new byte[encoded_buffer.Length + ENCRYPT_SIG.Length];
			ENCRYPT_SIG.CopyTo( write_buffer, 0 ); /// prepend ENCRYPT_SIG
			encoded_buffer.CopyTo( write_buffer, ENCRYPT_SIG.Length ); /// append encoded data
			File.WriteAllBytes(a_sPath,write_buffer);

			return true;
		}

		/// <summary>
		/// Decodes a file. If it is already decoded, nothing happens.
		/// </summary>
		/// <param name="a_sPath">Full path of the file to be decoded.</param>
		public static bool Decode( string a_sPath )
		{
			byte[] readFile = File.ReadAllBytes(a_sPath);

			if( !IsEncrypted(readFile) ) // make sure we aren't decoding twice
			{
				return false;
			}

			// The byte overload checks the signature again, strips it and decrypts, and its result
			// replaces the file content.
			File.WriteAllBytes(a_sPath,Decode(readFile));
			return true;
		}

		/// <summary>
		/// Decodes a buffer. If it is already decoded, nothing happens.
		/// </summary>
		/// <returns>The decoded bytes.</returns>
		/// <param name="a_Data">The buffer to be decoded.</param>
		public static byte[] Decode( byte[] a_Data )
		{
			if( !IsEncrypted(a_Data) )
			{
				// Unsigned input comes back as the same array instance, not as a copy.
				return a_Data;
			}
			
			if( string.IsNullOrEmpty(Encryption.PersistDataPath) )
			{
				Encryption.PersistDataPath = Application.persistentDataPath;
			}

			// Strips the signature, so a 104-byte input gives a 100-byte buffer copied from offset
			// 4. IsEncrypted guarantees a length of at least 4, so the size is never negative.
			byte[] encodedBuffer = new byte[a_Data.Length - ENCRYPT_SIG.Length];
			Array.Copy(
				a_Data,ENCRYPT_SIG.Length,
				encodedBuffer,0,
				encodedBuffer.Length );

			byte[] decodedBuffer = Encryption.Decode( encodedBuffer, Encryption.KeyType.FileSystem );

			return decodedBuffer;
		}

		#endregion

		/// <summary>
		/// Determines whether the given bytes are encrypted.
		/// </summary>
		/// <returns><c>true</c> if this instance is encrypted the specified a_Data; otherwise, <c>false</c>.</returns>
		/// <param name="a_Data">The bytes to examine.</param>
		public static bool IsEncrypted( byte[] a_Data )
		{
			// Null or short input counts as not encrypted, so the loop never reads past the end. A
			// buffer holding only the four signature bytes counts as encrypted.
			if( a_Data == null || a_Data.Length < ENCRYPT_SIG.Length )
			{
				return false;
			}
			for( int i=0; i < ENCRYPT_SIG.Length; ++i )
			{
				if( a_Data[ i ] != ENCRYPT_SIG[ i ] )
				{
					return false;
				}
			}
			return true;
		}
	}

}
