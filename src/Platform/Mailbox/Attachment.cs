using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Platform.Mailbox
{
	/// <summary>
	/// One action of a message: its type ("currency", "items", "logLevel"...), the list of JSON
	/// objects it carries, and whether it has been confirmed (consumed). In a message's JSON the
	/// actions are the object "action" (type -> list), and "consumed" lists the confirmed types.
	/// </summary>
	public class Attachment
	{
		public Attachment(string a_action, List<JObject> a_json)
		{
			Action = a_action;
			JSON = a_json ?? new List<JObject>();
		}

		public string Action { get; private set; }
		public List<JObject> JSON { get; private set; }
		public bool Consumed { get; set; }

		/// <summary>
		/// The attachments of a message, or null when it has no "action" object. A single object
		/// in place of a list counts as a list of one.
		/// </summary>
		public static List<Attachment> CreateAttachmentListFromJson(JObject a_message)
		{
			JObject actions = (a_message != null) ? a_message["action"] as JObject : null;
			if (actions == null)
			{
				return null;
			}
			HashSet<string> consumed = new HashSet<string>();
			JArray consumedArray = a_message["consumed"] as JArray;
			if (consumedArray != null)
			{
				foreach (JToken name in consumedArray)
				{
					consumed.Add(name.ToString());
				}
			}
			List<Attachment> attachments = new List<Attachment>();
			foreach (JProperty property in actions.Properties())
			{
				List<JObject> json = new List<JObject>();
				if (property.Value is JArray)
				{
					foreach (JToken element in (JArray)property.Value)
					{
						if (element is JObject)
						{
							json.Add((JObject)element);
						}
					}
				}
				else if (property.Value is JObject)
				{
					json.Add((JObject)property.Value);
				}
				Attachment attachment = new Attachment(property.Name, json);
				attachment.Consumed = consumed.Contains(property.Name);
				attachments.Add(attachment);
			}
			return attachments;
		}

		/// <summary>
		/// The "action" object for a list of attachments; with a_unconsumedOnly the confirmed ones
		/// are left out.
		/// </summary>
		public static JObject GetJSONForSend(List<Attachment> a_attachments, bool a_unconsumedOnly)
		{
			JObject action = new JObject();
			if (a_attachments == null)
			{
				return action;
			}
			foreach (Attachment attachment in a_attachments)
			{
				if (attachment == null || (a_unconsumedOnly && attachment.Consumed))
				{
					continue;
				}
				JArray list = action[attachment.Action] as JArray;
				if (list == null)
				{
					list = new JArray();
					action[attachment.Action] = list;
				}
				foreach (JObject json in attachment.JSON)
				{
					list.Add(json.DeepClone());
				}
			}
			return action;
		}
	}
}
