/*
 * Keeps the client-only messages for one cid in memory and persists them through JsonCache as a
 * list of JSON strings, keyed by the "MailboxCache_" prefix plus the cid. GetEntries loads the
 * list lazily and returns the live list, which the other methods change before calling
 * SaveCurrentList. Every change is saved at once, so switching to another cid can drop the
 * in-memory list without losing data.
 */
using System.Collections.Generic;

using Platform;
using Platform.Logging;
using Platform.Utility;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Platform.Mailbox
{
	/// <summary>
	/// Caches client only messages to avoid constant server traffic
	/// </summary>
	public class LocalCache
	{
		//# Filename: these are both the key, if you'll
		const string PREFIX = "MailboxCache_";

		/// <summary>
		/// The live list for m_internalCID. Client holds references to its messages and changes
		/// them in place before saving.
		/// </summary>
		List<Message> m_internal;
		string m_internalCID;


		/// <summary>
		/// Constructor
		/// </summary>
		/// <returns>LocalCache</returns>
		public LocalCache()
		{
		}


		/// <summary>
		///	Adds a cid-bound local store item to the local metadata.  Will handle serialization.
		/// </summary>
		/// <param name="a_CID">CaesarID.  Cannot be null</param>
		/// <param name="a_newItem">item to serialize and add</param>
		/// <returns>bool success</returns>
		public bool AddEntry(string a_CID, Message a_newItem)
		{
			// Adds to the live list of this cid. No duplicate check is made.
			List<Message> entries = GetEntries(a_CID);
			entries.Add(a_newItem);

			return SaveCurrentList();
		}


		/// <summary>
		///	returns all entries stored in the file (cid-bound) item
		/// </summary>
		/// <param name="a_CID">CaesarID.  Cannot be null</param>
		/// <returns>List of Message items</returns>
		public List<Message> GetEntries(string a_CID)
		{
			// Reloads only when the cid changes; asking for another cid replaces the list held for
			// the previous one.
			if(m_internal == null || m_internalCID != a_CID)
			{
				List<string> jsonList = JsonCache<List<string>>.GetFromCID(PREFIX, a_CID);

				m_internalCID = a_CID;
				m_internal = new List<Message>();
				// A missing store gives an empty list.
				if(jsonList != null)
				{
					foreach(string json in jsonList)
					{
						// Each stored string is a GetFullJSON result, read back with the same
						// parser used for server responses.
						m_internal.Add(Message.CreateMessageFromJson(JObject.Parse(json)));
					}
				}
			}

			return m_internal;
		}


		/// <summary>
		///	Finds a cached message by its key
		/// </summary>
		/// <param name="a_CID">CaesarID.  Cannot be null</param>
		/// <param name="a_messageKey">Key of the message. Cannot be null</param>
		/// <returns>Message or null</returns>
		public Message GetMessage(string a_CID, string a_messageKey)
		{
			List<Message> entries = GetEntries(a_CID);
			foreach(Message entry in entries)
			{
				if(entry.Key == a_messageKey)
				{
					return entry;
				}
			}

			return null;
		}


		/// <summary>
		///	Removes a cached message and saves the list
		/// </summary>
		/// <param name="a_CID">CaesarID.  Cannot be null</param>
		/// <param name="a_messageKey">Remove using this name from file (cid-bound) items. Cannot be null</param>
		/// <returns>bool success... will return false if item denoted by messageKey is not found</returns>
		public bool DeleteMessage(string a_CID, string a_messageKey)
		{
			List<Message> entries = GetEntries(a_CID);	//this automatically does the reading from storage
			if(entries != null)
			{
				foreach(Message entry in entries)
				{
					if(entry.Key == a_messageKey)
					{
						// Returns right after Remove, so enumeration never continues over the
						// changed list.
						entries.Remove(entry);

						return SaveCurrentList();
					}
				}
			}

			// False when the key isn't cached; Client uses this to fall through to the server.
			return false;
		}


		/// <summary>
		///	Saves the current list of values to storage
		/// </summary>
		/// <returns>bool success</returns>
		public bool SaveCurrentList()
		{
			// Writes the list that was loaded last, under the cid of the most recent GetEntries
			// call.
			return Save(m_internalCID, m_internal);	//internalCID... only save'ed this way
		}


		bool Save(string a_CID, List<Message> a_messages)
		{
			List<string> jsonList = new List<string>();

			foreach(Message message in a_messages)
			{
				jsonList.Add(message.GetFullJSON());
			}

			return JsonCache<List<string>>.SaveToStorage(jsonList, PREFIX, a_CID);
		}
	}
}
