/*
 * Holds one mailbox message and converts it to and from JSON. GetJSONForSend carries only the
 * subject, body, icon and attachment actions for sending. GetFullJSON adds the metadata as well,
 * so that LocalCache can store a message and rebuild it through CreateMessageFromJson.
 */
using System;
using System.Collections.Generic;

namespace Platform.Mailbox
{
	public class Message
	{
		public enum DeletionMode	//matches server exactly, deletion constant on the message, used for client (as carried through mail)
		{
			/// <summary>
			/// DeleteMode holds these values as ints in declaration order: 0, 1 and 2.
			/// </summary>
			CLIENT_IGNORED_ALL,
			CLIENT_IGNORED_NONE,
			DELETE_BY_CLIENT_REQUIRED
		}

		//MESSAGE PROPERTIES
		//filterable:
		public string Category { get; set; }
		public bool Unread { get; set; }
		public bool HighPriority { get; set; }
		/// <summary>
		/// Raw int from the server; compare it against DeletionMode values cast to int.
		/// </summary>
		public int DeleteMode { get; set; }

		//auto generated:
		public string CreateTime { get; set; }
		/// <summary>
		/// Client sets this to 0, and DaysUntilExpiration to -1, for messages served from the local
		/// cache.
		/// </summary>
		public ulong ExpirationTime { get; set; }
		public int DaysUntilExpiration { get; set; }
		public string Key { get; set; }
		public string Sender { get; set; }

		//I'll shoehorn these in there a bit... 2 needed but all are good
		public string Subject { get; set; }
		public string Body { get; set; }
		public string Icon { get; set; }

		public List<Attachment> Attachments { get; set; }




		public const string AUTOMATIC_CATEGORY = "automatic";


		public Message()
		{
		}

		public bool IsClientOnly()
		{
			// True when DeleteMode is 2.
			return (DeleteMode == (int)DeletionMode.DELETE_BY_CLIENT_REQUIRED);
		}



		/// <summary>
		/// Icon and action are written only when set, while subject and body are always written,
		/// even when null.
		/// </summary>
		Newtonsoft.Json.Linq.JObject GetJSONBasic()
		{
			Newtonsoft.Json.Linq.JObject root = new Newtonsoft.Json.Linq.JObject();
			root.Add(new Newtonsoft.Json.Linq.JProperty("subject", Subject));
			root.Add(new Newtonsoft.Json.Linq.JProperty("body", Body));
			if(Icon != null)
			{
				root.Add(new Newtonsoft.Json.Linq.JProperty("icon", Icon));
			}
			if(Attachments != null)
			{
				Newtonsoft.Json.Linq.JObject action = Attachment.GetJSONForSend(Attachments, false);
				root.Add(new Newtonsoft.Json.Linq.JProperty("action", action));
			}
			return root;
		}

		public string GetJSONForSend()
		{
			return GetJSONBasic().ToString();
		}

		public string GetFullJSON()
		{
			Newtonsoft.Json.Linq.JObject root = GetJSONBasic();
			root.Add(new Newtonsoft.Json.Linq.JProperty("category", Category));
			// Stored as the strings "true"/"false" and "high"/"low", which are the forms
			// CreateMessageFromJson reads back.
			root.Add(new Newtonsoft.Json.Linq.JProperty("unread", (Unread ? "true" : "false")));
			root.Add(new Newtonsoft.Json.Linq.JProperty("priority", (HighPriority ? "high" : "low")));
			root.Add(new Newtonsoft.Json.Linq.JProperty("deleteMode", DeleteMode));
			root.Add(new Newtonsoft.Json.Linq.JProperty("createTime", CreateTime));
			root.Add(new Newtonsoft.Json.Linq.JProperty("expirationTime", ExpirationTime));
			root.Add(new Newtonsoft.Json.Linq.JProperty("daysUntilExpiration", DaysUntilExpiration));
			root.Add(new Newtonsoft.Json.Linq.JProperty("messageKey", Key));
			root.Add(new Newtonsoft.Json.Linq.JProperty("sender", Sender));
			return root.ToString();
		}


		public static Message CreateMessageFromJson(Newtonsoft.Json.Linq.JObject a_response)
		{
			try
			{
				Message m = new Message();

				m.Category = a_response.Value<string>("category");

				//	unread
				string unread = a_response.Value<string>("unread");
				// A missing or empty value counts as unread. Otherwise only "true" in any letter
				// case does, so "false" or "yes" both read as read.
				m.Unread = (string.IsNullOrEmpty(unread) || unread.ToLower() == "true");

				// high/low priority
				m.HighPriority = (a_response.Value<string>("priority") == "high");

				m.DeleteMode = a_response.Value<int>("deleteMode");

				m.CreateTime = a_response.Value<string>("createTime");
				m.ExpirationTime = a_response.Value<UInt64>("expirationTime");
				m.DaysUntilExpiration = a_response.Value<int>("daysUntilExpiration");

				//	messageKey
				m.Key = a_response.Value<string>("messageKey");
				//	sender
				m.Sender = a_response.Value<string>("sender");

				//	subject
				m.Subject = a_response.Value<string>("subject");
				//	body
				m.Body = a_response.Value<string>("body");

				//	icon
				m.Icon = a_response.Value<string>("icon");


				//	actions -> attachments...
				m.Attachments = Attachment.CreateAttachmentListFromJson(a_response);

				return m;
			}
			catch(Exception ex)
			{
				// Any conversion failure is logged and gives null, so callers must check for null.
				Platform.Logging.Logger.LogError("Mailbox", "CreateMessageFromJson failed! - " + ex.Message);
			}

			return null;
		}
	}
}
