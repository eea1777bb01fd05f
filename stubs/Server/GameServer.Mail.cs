// Stand-in for the game's mailbox server (part of the server stand-in, see GameServer.cs).
//
// A message is kept per recipient CID as a JSON object with the names Platform.Mailbox.Message reads:
//   messageKey, category, unread ("true"/"false"), priority ("high"/"low"), deleteMode (int), createTime,
//   expirationTime (ms since 1970 UTC), sender, subject, body, icon, action, consumed
// and daysUntilExpiration worked out at each reply (expired messages are dropped). "action" is kept as sent:
// an object whose property names are the action types, each holding a list of JSON objects, e.g.
//   {"currency":[{"KI-RAD-PREMIUM-1":50}], "items":[{"templateId":"KI-RAD-BASIC-1","quantity":100}]}
// "consumed" lists the action types confirmed so far.
//
// getMessages   cid, include (comma list of message fields; messageKey and unread always come; consumed comes
//               with action; all fields if absent), filter (JSON object: each property must equal the
//               message's), showUnreadOnly ("true"), priority ("high")
//               -> header {totalMessages}, result [messages]
// getMessage    cid, messageKey -> result {message, all fields}; marks it read (2 if none)
// sendMessage   cid (sender), recipientAccountIds (comma list of CIDs), data (JSON: subject, body, icon, action;
//               optional category, priority, deleteMode, daysUntilExpiration, default 30) -> result {messageKeys}
// deleteMessage cid, messageKey (2 if none)
// confirmAction cid, messageKey, confirm (action type) -> 2 if the message has no such action, 10 if confirmed before
// Seed file (settings mailFile): a JSON array of messages in the data form above plus "to": a CID, or "*" for
// every account (each CID gets its own copy when its mailbox is first used); "sender" defaults to "system".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Server
{
	public partial class GameServer
	{
		public Dictionary<string, List<JObject>> Mail = new Dictionary<string, List<JObject>>();
		List<JObject> m_mailForEveryone = new List<JObject>();

		const long DAY_MS = 24L * 60 * 60 * 1000;

		void LoadMail()
		{
			if (string.IsNullOrEmpty(Settings.MailFile))
				return;
			foreach (JObject entry in ((JArray)ParseJson(File.ReadAllText(DataPath(Settings.MailFile)))).Children<JObject>())
			{
				string to = entry.Value<string>("to") ?? "*";
				if (to == "*")
					m_mailForEveryone.Add(entry);
				else
					MailOf(to).Add(NewMessage(entry, "system"));
			}
		}

		public List<JObject> MailOf(string a_cid)
		{
			List<JObject> mail;
			if (!Mail.TryGetValue(a_cid, out mail))
			{
				Mail[a_cid] = mail = new List<JObject>();
				mail.AddRange(m_mailForEveryone.Select(entry => NewMessage(entry, "system")));
			}
			mail.RemoveAll(message => message.Value<long>("expirationTime") <= Now());
			return mail;
		}

		JObject NewMessage(JObject a_data, string a_sender)
		{
			JObject message = new JObject();
			message["messageKey"] = NextId("M");
			message["category"] = a_data.Value<string>("category") ?? "general";
			message["unread"] = "true";
			message["priority"] = a_data.Value<string>("priority") == "high" ? "high" : "low";
			message["deleteMode"] = a_data.Value<int?>("deleteMode") ?? 0;
			message["createTime"] = DateTime.UtcNow.ToString("o");
			message["expirationTime"] = Now() + (a_data.Value<int?>("daysUntilExpiration") ?? 30) * DAY_MS;
			message["sender"] = a_data.Value<string>("sender") ?? a_sender;
			message["subject"] = a_data.Value<string>("subject");
			message["body"] = a_data.Value<string>("body");
			if (a_data["icon"] != null)
				message["icon"] = a_data["icon"].DeepClone();
			if (a_data["action"] != null)
				message["action"] = a_data["action"].DeepClone();
			message["consumed"] = new JArray();
			return message;
		}

		static JObject Project(JObject a_message, HashSet<string> a_include)
		{
			JObject projected = new JObject();
			foreach (JProperty property in a_message.Properties())
			{
				string name = property.Name;
				if (a_include == null || a_include.Contains(name) || name == "messageKey" || name == "unread" || (name == "consumed" && a_include.Contains("action")))
					projected[name] = property.Value.DeepClone();
			}
			if (a_include == null || a_include.Contains("daysUntilExpiration"))
				projected["daysUntilExpiration"] = (int)Math.Ceiling((a_message.Value<long>("expirationTime") - Now()) / (double)DAY_MS);
			return projected;
		}

		JObject FindMessage(Dictionary<string, string> a_fields)
		{
			string cid = Field(a_fields, "cid"), key = Field(a_fields, "messageKey");
			if (string.IsNullOrEmpty(cid) || string.IsNullOrEmpty(key))
				return null;
			return MailOf(cid).FirstOrDefault(message => message.Value<string>("messageKey") == key);
		}

		JObject GetMessages(Dictionary<string, string> a_fields)
		{
			string cid = Field(a_fields, "cid");
			if (string.IsNullOrEmpty(cid))
				return Missing("cid");
			string include = Field(a_fields, "include");
			HashSet<string> includeSet = include == null ? null : new HashSet<string>(include.Split(',').Select(name => name.Trim()));
			string filterText = Field(a_fields, "filter");
			JObject filter = string.IsNullOrEmpty(filterText) ? new JObject() : (JObject)ParseJson(filterText);
			bool unreadOnly = FieldBool(a_fields, "showUnreadOnly");
			bool highOnly = Field(a_fields, "priority") == "high";

			JArray result = new JArray();
			foreach (JObject message in MailOf(cid))
			{
				if (unreadOnly && message.Value<string>("unread") != "true")
					continue;
				if (highOnly && message.Value<string>("priority") != "high")
					continue;
				if (filter.Properties().Any(property => message[property.Name] == null || message[property.Name].ToString() != property.Value.ToString()))
					continue;
				result.Add(Project(message, includeSet));
			}
			return Reply(new JObject(new JProperty("header", new JObject(new JProperty("totalMessages", result.Count))), new JProperty("result", result)));
		}

		JObject GetMessage(Dictionary<string, string> a_fields)
		{
			JObject message = FindMessage(a_fields);
			if (message == null)
				return Error(Status.NOT_FOUND, "no message " + Field(a_fields, "messageKey"));
			message["unread"] = "false";
			SaveObjects();
			return Result(Project(message, null));
		}

		JObject SendMessage(Dictionary<string, string> a_fields)
		{
			string cid = Field(a_fields, "cid"), data = Field(a_fields, "data");
			string[] recipients = Field(a_fields, "recipientAccountIds", string.Empty).Split(',').Select(to => to.Trim()).Where(to => to.Length > 0).ToArray();
			if (string.IsNullOrEmpty(cid) || string.IsNullOrEmpty(data) || recipients.Length == 0)
				return Missing("cid/recipientAccountIds/data");
			JObject content = (JObject)ParseJson(data);
			JArray keys = new JArray();
			foreach (string to in recipients)
			{
				JObject message = NewMessage(content, cid);
				MailOf(to).Add(message);
				keys.Add(message["messageKey"]);
			}
			SaveObjects();
			return Result(new JObject(new JProperty("messageKeys", keys)));
		}

		JObject DeleteMessage(Dictionary<string, string> a_fields)
		{
			JObject message = FindMessage(a_fields);
			if (message == null)
				return Error(Status.NOT_FOUND, "no message " + Field(a_fields, "messageKey"));
			MailOf(Field(a_fields, "cid")).Remove(message);
			SaveObjects();
			return Reply();
		}

		JObject ConfirmAction(Dictionary<string, string> a_fields)
		{
			JObject message = FindMessage(a_fields);
			string action = Field(a_fields, "confirm");
			JObject actions = message == null ? null : message["action"] as JObject;
			if (actions == null || string.IsNullOrEmpty(action) || actions[action] == null)
				return Error(Status.NOT_FOUND, "no action " + action + " in message " + Field(a_fields, "messageKey"));
			JArray consumed = (JArray)message["consumed"];
			if (consumed.Any(token => token.ToString() == action))
				return Error(Status.ALREADY_CONSUMED, "action " + action + " was confirmed before");
			consumed.Add(action);
			SaveObjects();
			return Reply();
		}
	}
}
