/*
 * Talks to the mailbox server for one account: it fetches a list of messages or a single message,
 * sends, deletes, and confirms consumed attachment actions. Each public call starts a coroutine
 * under the shared "MailboxClient" name. That coroutine posts a form, polls the request once per
 * frame until it is done, and then reports through a callback. Messages that arrive with a body or
 * attachments are deleted from the server and kept in LocalCache, so later reads, deletes and
 * confirmations for them resolve locally. Automatic-category mail is fetched with its content and
 * passed to handlers registered per action type. It is then confirmed, and deleted once every
 * attachment succeeds. Initialize must run before any request, since it sets the cid, the
 * authenticator and the base URL.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Platform;
using Platform.Utility;
using Platform.Logging;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Platform.Mailbox
{
	public class Client
	{
		// Storing parameters needed to call server API's:
		private string	m_cid;
		private string	m_authenticator;	// optional.  Needed to make requests for the account associated with cid
		/// <summary>
		/// Read from the "MailboxURL" config value. Endpoint names are appended to it directly, for
		/// example base + "getMessages", so any separator must already be part of it.
		/// </summary>
		private string	m_serverBaseURL;

		//storing automatic handler things:
		private ProcessAutomaticCallback m_automaticCallback;
		/// <summary>
		/// Maps an attachment action string to every handler that must accept it. An action with no
		/// entry leaves its message not fully handled.
		/// </summary>
		private Dictionary<string, List<AttachmentHandler>> m_automaticHandlers = new Dictionary<string, List<AttachmentHandler>>();

		/// <summary>
		/// Holds the client-only messages for the current cid. The fetch, read, delete and confirm
		/// paths all check it before going to the server.
		/// </summary>
		private LocalCache m_localCache = new LocalCache();

		//# Callback prototypes:
		public delegate void ReceivedMailCallback(bool a_success, List<Message> a_mail);
		public delegate void ReceivedMessageCallback(bool a_success, Message a_message);
		public delegate void SendMessageCallback(bool a_success);
		public delegate void DeleteMessageCallback(bool a_success, string a_messageKey);
		public delegate void ConsumeActionCallback(bool a_success, string a_messageKey, string a_action);
		public delegate void ProcessAutomaticCallback(bool a_success);
		/// <summary>
		/// Returns true when the attachment was applied. False stops the remaining handlers for
		/// that attachment and marks the automatic run as failed.
		/// </summary>
		public delegate bool AttachmentHandler(Attachment a_attachment);

		public Client()
		{
		}


		/// <summary>
		/// returns the singleton instance of MailboxClient
		/// </summary>
		/// <returns> instance </returns>
		public static Client Instance()
		{
			return Singleton<Client>.Instance();
		}


		/// <summary>
		///	Initializes the client
		/// </summary>
		/// <param name="a_cid">CaesarID.  (for null, empty string ("") will be stored instead</param>
		/// <param name="a_authenticator">Authenticator for the cid.  (for null, empty string ("") will be stored instead)</param>
		/// <returns>void</returns>
		public void Initialize(string a_cid, string a_authenticator)
		{
			// Every coroutine in this class is started under this name, and it is stopped here
			// before the account fields are replaced.
			Runnable.Stop("MailboxClient");
			m_cid = (a_cid != null ? a_cid : "");
			m_authenticator = (a_authenticator != null ? a_authenticator : "");

			m_serverBaseURL = ClientConfig.Instance().Get<string>("MailboxURL");
			// Clears any pending automatic run, so ProcessAutomaticMail can start again after
			// re-initializing.
			m_automaticCallback = null;

			// Goes through AddDefaultActionHandler so that repeated Initialize calls don't stack
			// the same built-in handler twice.
			AddDefaultActionHandler("currencyAdjustment", HandleCurrencyAdjustment);
			AddDefaultActionHandler("logLevel", HandleLogLevel);
		}

		private void AddDefaultActionHandler(string a_actionType, AttachmentHandler a_handler)
		{
			List<AttachmentHandler> handlers;
			// Delegates made from the same method on the same instance compare equal, so Contains
			// finds a built-in handler added by an earlier Initialize.
			if(m_automaticHandlers.TryGetValue(a_actionType, out handlers) && handlers.Contains(a_handler))
				return;
			AddAutomaticActionHandler(a_actionType, a_handler);
		}


		/// <summary>
		/////	Makes a server call and gets the mail associated with the current: 
		//		1) CID  
		//		2) A Set of optional filter parameters from caller 
		/// </summary>
		/// <param name="a_callback">callback with: bool success, and List of Message </param>
		/// <returns>void</returns>
		public void GetMail(ReceivedMailCallback a_callback, string a_filter = "",
				bool a_onlyUnread = false, bool a_onlyHighPriority = false,
				bool a_includeContent = false, bool a_includeAutomatic = false)
		{
			Runnable.Run(this.GetMailWeb(a_callback, a_filter, a_onlyUnread, a_onlyHighPriority, a_includeContent, a_includeAutomatic), "MailboxClient");
		}

		/// <summary>
		/// Fields that are always requested. With a_includeContent the two lists are joined with a
		/// comma, giving "...,daysUntilExpiration,body,action,deleteMode".
		/// </summary>
		static string m_defaultIncludes = "category,priority,messageKey,subject,icon,sender,daysUntilExpiration";
		static string m_contentIncludes = "body,action,deleteMode";

		IEnumerator GetMailWeb(ReceivedMailCallback a_callback, string a_filter,
				bool a_onlyUnread, bool a_onlyHighPriority, bool a_includeContent, bool a_includeAutomatic)
		{
			string sURL = m_serverBaseURL + "getMessages";
			WWWForm data = new WWWForm();
			//{cid}
			data.AddField("cid", m_cid);
			//{include}
			data.AddField("include", a_includeContent ? m_defaultIncludes + ',' + m_contentIncludes : m_defaultIncludes);

			//{filter} if specified
			if(!string.IsNullOrEmpty(a_filter))
			{
				// Sent exactly as given; ProcessAutomaticMail passes a JSON object such as
				// {"category":"automatic"}.
				data.AddField("filter", a_filter);
			}

			//{showUnreadOnly}
			data.AddField("showUnreadOnly", (a_onlyUnread) ? "true" : "false");

			//{priority} if we need to only show high priority
			if(a_onlyHighPriority)
			{
				data.AddField("priority", "high");
			}

			KIWWW.Request request = KIWWW.RequestContentsWithTransaction(sURL, m_cid, data);

			// Polls once per frame until the request finishes; all parsing happens after that.
			while(!request.isDone)
			{
				yield return null;
			}

			bool success = true;
			List<Message> mailList = new List<Message>();
			// Messages that carry a body or attachments. These are moved off the server and into
			// the local cache below.
			List<Message> clientOnlyList = new List<Message>();

			//we gotsta parse the response
			if(request.Status == KIWWW.Status.Success)
			{
				//structure:
				//{"header":{"totalMessages":1},"status":0,"statusMessage":"SUCCESS","result":
				//	[ ... message ... ]
				//}
				JObject responseJson = request.json;
				if(responseJson != null)
				{
					// A status of 0 means success. Any other value is logged together with
					// statusMessage and fails the whole call.
					int status = (int)responseJson.Value<int>("status");
					if(status == 0) //success!
					{
						JArray mailResults = responseJson.Value<JArray>("result");
						if(mailResults != null)
						{
							foreach(JObject mailItem in mailResults.Children())
							{
								Message newMessage = Message.CreateMessageFromJson(mailItem);
								// Entries that can't be parsed are dropped, since
								// CreateMessageFromJson has already logged the error.
								if(newMessage == null)
								{
									continue;
								}
								//check for automatic
								if(!a_includeAutomatic && newMessage.Category == Message.AUTOMATIC_CATEGORY)
								{
									continue; //skip it
								}
								mailList.Add(newMessage);
								// Only a body or attachments make a message client-only here;
								// DeleteMode is not consulted.
								if(newMessage.Body != null || newMessage.Attachments != null)
								{
									clientOnlyList.Add(newMessage);
								}
							}
						}
					}
					else
					{
						string statusMessage = responseJson.Value<string>("statusMessage");
						Platform.Logging.Logger.LogError("Mailbox", string.Format("GetMailWeb() failed, error: ({0}) {1}", status, statusMessage));
						success = false;
					}
				}
				else
				{
					Platform.Logging.Logger.LogError("Mailbox", "GetMailWeb() failed to parse response: " + request.text);
					success = false;
				}
			}
			else
			{
				Platform.Logging.Logger.LogError("Mailbox", "GetMailWeb() failed, status:" + request.Status.ToString());
				success = false;
			}


			//now handle our client only messages.  delete the messages on the server, and we can handle the local parsing
			foreach(Message toDelete in clientOnlyList)
			{
				// On success the message lives on only in the cache. If the server delete fails,
				// the message is dropped from this result and stays on the server for a later
				// fetch.
				DeleteMessageCallback d = delegate(bool deleteSuccess, string key)
				{
					if(deleteSuccess)
					{
						m_localCache.AddEntry(m_cid, toDelete);
					}
					else
					{
						mailList.Remove(toDelete);
					}
				};

				IEnumerator deletionEnumerator = DeleteMessageWeb(toDelete.Key, d);
				// Runs the delete inline in this coroutine rather than through Runnable. Each
				// deletion therefore finishes before the next one starts and before the callback
				// fires.
				while(deletionEnumerator.MoveNext())
				{
					yield return deletionEnumerator.Current;
				}
			}

			// Cached messages are merged only when the server call succeeded. On failure nothing
			// was parsed, so the callback receives an empty list.
			if(success)
			{
				//I can now add our locally cached messages
				List<Message> localEntries = m_localCache.GetEntries(m_cid);	//should be all, we'll filter here
				// Reapplies the unread, priority and automatic filters, because the cache holds
				// every client-only message for the cid whatever was requested. a_filter is not
				// applied to cached messages.
				foreach(Message localMessage in localEntries)
				{
					//filter:
					if(a_onlyUnread && !localMessage.Unread)
						continue;
					if(a_onlyHighPriority && !localMessage.HighPriority)
						continue;
					if(!a_includeAutomatic && localMessage.Category == Message.AUTOMATIC_CATEGORY)
						continue;
					// Message has no Equals override, so this is a reference check. It skips the
					// objects cached during this call, which are the same instances already in
					// mailList.
					if(mailList.Contains(localMessage))
						continue;

					// Messages served from the cache report no expiration: ExpirationTime is 0 and
					// DaysUntilExpiration is -1.
					localMessage.ExpirationTime = 0;
					localMessage.DaysUntilExpiration = -1;

					mailList.Add(localMessage);
				}
			}

			if(a_callback != null) {
				a_callback(success, mailList);
			}
		}


		/// <summary>
		/// retrieves a single message
		/// </summary>
		/// <param name="a_callback">callback for retrieving the message</param>
		/// <param name="a_messageKey">the key for the message on the server</param>
		/// <returns></returns>
		public void GetMessage(ReceivedMessageCallback a_callback, string a_messageKey)
		{
			Runnable.Run(this.GetMessageWeb(a_callback, a_messageKey), "MailboxClient");
		}


		IEnumerator GetMessageWeb(ReceivedMessageCallback a_callback, string a_messageKey)
		{
			Message localMessage = m_localCache.GetMessage(m_cid, a_messageKey);	//CID probably not needed but at least it isn't stored in the cache
			if(localMessage != null)
			{
				// Reading a cached message marks it read and saves the change at once. Messages
				// from the server are not marked here.
				if(localMessage.Unread)
				{
					localMessage.Unread = false;
					m_localCache.SaveCurrentList();
				}
				// Yields once before calling back, as the cached paths of delete and confirm also
				// do.
				yield return null;

				if(a_callback != null) {
					a_callback(true, localMessage);
				}

				yield break;
			}



			string sURL = m_serverBaseURL + "getMessage";
			WWWForm data = new WWWForm();
			//{cid}
			data.AddField("cid", m_cid);
			//{messageKey}
			data.AddField("messageKey", a_messageKey);

			KIWWW.Request request = KIWWW.RequestContentsWithTransaction(sURL, m_cid, data);

			while(!request.isDone)
			{
				yield return null;
			}

			// Stays an empty Message when the request or the status fails, so the callback gets a
			// non-null message with success false. A result that fails to parse passes null
			// instead.
			Message mail = new Message();
			bool success = true;

			//we gotsta parse the response
			if(request.Status == KIWWW.Status.Success)
			{
				//structure:
				//{"header":{"totalMessages":1},"status":0,"statusMessage":"SUCCESS","result":{ ... message ... }}
				JObject responseJson = request.json;
				if(responseJson != null)
				{
					int status = responseJson.Value<int>("status");
					if(status == 0) //success!
					{
						JObject mailNode = responseJson.Value<JObject>("result");
						mail = Message.CreateMessageFromJson(mailNode);
						if(mail != null)
						{
							mail.Key = a_messageKey;//overwrite it [since it was assigned on the client already]
						}
						success = (mail != null);
					}
					else
					{
						string statusMessage = responseJson.Value<string>("statusMessage");
						Platform.Logging.Logger.LogError("Mailbox", string.Format("GetMessageWeb() failed, error: ({0}) {1}", status, statusMessage));
						success = false;
					}
				}
				else
				{
					Platform.Logging.Logger.LogError("Mailbox", "GetMessageWeb() failed to parse response: " + request.text);
					success = false;
				}
			}
			else
			{
				Platform.Logging.Logger.LogError("Mailbox", "GetMessageWeb() failed, status:" + request.Status.ToString());
				success = false;
			}

			if(a_callback != null)
			{
				a_callback(success, mail);
			}
		}


		/// <summary>
		///	Calls the server to send a new mail to the specified address
		/// </summary>
		/// <param name="a_message">the message object, to the whole system, to all recipients</param>
		/// <param name="a_to">the address to send to</param>
		public void SendMessage(Message a_message, string a_to, SendMessageCallback a_callback = null)
		{
			// Wraps the single address in an array and delegates to the list overload.
			SendMessage(a_message, new string[] { a_to }, a_callback);
		}

		public void SendMessage(Message a_message, string[] a_to, SendMessageCallback a_callback = null)
		{
			// Recipients are sent as one comma-joined string; for example {"a","b"} becomes "a,b".
			Runnable.Run(this.SendMessageWeb(a_message, string.Join(",", a_to), a_callback), "MailboxClient");
		}

		IEnumerator SendMessageWeb(Message a_message, string a_to, SendMessageCallback a_callback = null)
		{
			// Only sending adds the authenticator; the other requests send just the cid.
			string sURL = m_serverBaseURL + "sendMessage";
			WWWForm data = new WWWForm();
			//{cid}
			data.AddField("cid", m_cid);
			//{authenticator}
			data.AddField("authenticator", m_authenticator);
			//{recipientAccountIds}
			data.AddField("recipientAccountIds", a_to);
			//{data}
			data.AddField("data", a_message.GetJSONForSend());

			bool success = true;

			KIWWW.Request request = KIWWW.RequestContentsWithTransaction(sURL, m_cid, data);

			while(!request.isDone)
			{
				yield return null;
			}

			if(request.Status == KIWWW.Status.Success)
			{
				//structure:
				//{"status":0,"statusMessage":"SUCCESS"}
				JObject responseJson = request.json;
				if(responseJson != null)
				{
					int status = (int)responseJson.Value<int>("status");
					if(status != 0)
					{
						string statusMessage = responseJson.Value<string>("statusMessage");
						Platform.Logging.Logger.LogError("Mailbox", string.Format("SendMessageWeb() failed, error: ({0}) {1}", status, statusMessage));
						success = false;
					}
				}
				else
				{
					Platform.Logging.Logger.LogError("Mailbox", "SendMessageWeb() failed to parse response: " + request.text);
					success = false;
				}
			}
			else
			{
				Platform.Logging.Logger.LogError("Mailbox", "SendMessageWeb() failed, status:" + request.Status.ToString());
				success = false;
			}

			if(a_callback != null) {
				a_callback(success);
			}
		}





		/// <summary>
		/// Call the server to delete a specified message... local only IF client only
		/// </summary>
		/// <param name="a_message"></param>
		/// <returns></returns>
		public void DeleteMessage(Message a_message, DeleteMessageCallback a_callback = null)
		{
			DeleteMessage(a_message.Key, a_callback);
		}
		public void DeleteMessage(string a_messageKey, DeleteMessageCallback a_callback = null)
		{
			Runnable.Run(this.DeleteMessageWeb(a_messageKey, a_callback), "MailboxClient");
		}

		IEnumerator DeleteMessageWeb(string a_messageKey, DeleteMessageCallback a_callback)
		{
			// A cached message is removed locally and never sent to the server, because GetMailWeb
			// already deleted it there.
			bool foundLocal = m_localCache.DeleteMessage(m_cid, a_messageKey);
			if(foundLocal)
			{
				yield return null;
				if(a_callback != null) {
					a_callback(foundLocal, a_messageKey);
				}

				yield break;	//all done
			}


			string sURL = m_serverBaseURL + "deleteMessage";
			WWWForm data = new WWWForm();
			//{cid}
			data.AddField("cid", m_cid);
			//{messageKey}
			data.AddField("messageKey", a_messageKey);


			bool success = true;

			KIWWW.Request request = KIWWW.RequestContentsWithTransaction(sURL, m_cid, data);
			while(!request.isDone)
			{
				yield return null;
			}
			if(request.Status == KIWWW.Status.Success)
			{
				//structure:
				//{"status":0,"statusMessage":"SUCCESS"}
				JObject responseJson = request.json;
				if(responseJson != null)
				{
					int status = responseJson.Value<int>("status");
					if(status != 0)
					{
						string statusMessage = responseJson.Value<string>("statusMessage");
						Platform.Logging.Logger.LogError("Mailbox", string.Format("DeleteMessageWeb() failed, error: ({0}) {1}", status, statusMessage));
						success = false;
					}
				}
				else
				{
					Platform.Logging.Logger.LogError("Mailbox", "DeleteMessageWeb() failed to parse response: " + request.text);
					success = false;
				}
			}
			else
			{
				Platform.Logging.Logger.LogError("Mailbox", "DeleteMessageWeb() failed, status:" + request.Status.ToString());
				success = false;
			}


			if(a_callback != null) {
				a_callback(success, a_messageKey);
			}
		}


		/// <summary>
		/// Used to confirm with the server that this client has processed an action
		/// </summary>
		/// <param name="a_message">message to confirim an action on</param>
		/// <param name="a_actionType">action that was consumed and processed</param>
		/// <returns></returns>
		public void ConsumeAction(Message a_message, string a_actionType, ConsumeActionCallback a_callback = null)
		{
			// Only the message's key is passed on to identify it.
			Runnable.Run(this.ConsumeActionWeb(a_message.Key, a_actionType, a_callback), "MailboxClient");
		}

		IEnumerator ConsumeActionWeb(string a_messageKey, string a_actionType, ConsumeActionCallback a_callback)
		{
			Message localMessage = m_localCache.GetMessage(m_cid, a_messageKey);	//CID probably not needed but at least it isn't stored in the cache
			if(localMessage != null)
			{
				bool localSuccess = false;
				// Marks only the first unconsumed attachment with a matching action, so a message
				// with two such attachments needs two calls.
				foreach(Attachment attachment in localMessage.Attachments)
				{
					if(attachment.Action == a_actionType && !attachment.Consumed)
					{
						attachment.Consumed = true;
						m_localCache.SaveCurrentList();	//<- not really necessary.... but good to note
						localSuccess = true;
						break;
					}
				}

				yield return null;

				if(a_callback != null) {
					a_callback(localSuccess, a_messageKey, a_actionType);
				}

				yield break;
			}



			// Posts to "confirmAction" and carries the action type in a field named "confirm".
			string sURL = m_serverBaseURL + "confirmAction";
			WWWForm data = new WWWForm();
			//{cid}
			data.AddField("cid", m_cid);
			//{messageKey}
			data.AddField("messageKey", a_messageKey);
			//{actionType}
			data.AddField("confirm", a_actionType);

			bool success = true;

			KIWWW.Request request = KIWWW.RequestContentsWithTransaction(sURL, m_cid, data);
			while(!request.isDone)
			{
				yield return null;
			}
			if(request.Status == KIWWW.Status.Success)
			{
				JObject responseJson = request.json;
				if(responseJson != null)
				{
					int status = responseJson.Value<int>("status");
					if(status != 0)
					{
						string statusMessage = responseJson.Value<string>("statusMessage");
						Platform.Logging.Logger.LogError("Mailbox", string.Format("ConsumeActionWeb() failed, error: ({0}) {1}", status, statusMessage));
						success = false;
					}
				}
				else
				{
					Platform.Logging.Logger.LogError("Mailbox", "ConsumeActionWeb() failed to parse response: " + request.text);
					success = false;
				}
			}
			else
			{
				Platform.Logging.Logger.LogError("Mailbox", "ConsumeActionWeb() failed, status:" + request.Status.ToString());
				success = false;
			}

			if(a_callback != null) {
				a_callback(success, a_messageKey, a_actionType);
			}
		}





		//######################################################## ALL AUTOMATIC MAILS-RELATED SHENANIGANS ##################################
		public void AddAutomaticActionHandler(string a_actionType, AttachmentHandler a_handler)
		{
			// Creates the list on first use. Adding the same handler again keeps both copies, and
			// each one runs.
			List<AttachmentHandler> handlers;
			if(!m_automaticHandlers.TryGetValue(a_actionType, out handlers))
			{
				handlers = new List<AttachmentHandler>();
				m_automaticHandlers[a_actionType] = handlers;
			}
			handlers.Add(a_handler);
		}


		public void ClearAutomaticActionHandlers(string a_actionType)
		{
			// Removes every handler for the type, including the built-ins, until Initialize adds
			// them again.
			m_automaticHandlers.Remove(a_actionType);
		}


		public bool ProcessAutomaticMail(ProcessAutomaticCallback a_callback)
		{
			// Only one run at a time: m_automaticCallback doubles as the busy flag. It is cleared
			// when the run reports back or when Initialize is called.
			if(m_automaticCallback != null)
				return false;
			if(a_callback == null)
				return false;

			//we have to do a get mail for the mails that have a category == "automatic".... will process all the messages, and then delete any messages where all attachments were handled

			JObject filterJson = new JObject();
			// Produces the filter {"category":"automatic"} for the server.
			filterJson.Add(new JProperty("category", Message.AUTOMATIC_CATEGORY));

			// Set before GetMail so that a second call made during the fetch is refused. The fetch
			// asks for content and automatic mail so that attachments come back.
			m_automaticCallback = a_callback;

			//call getMail and have it process
			GetMail(ProcessAutomaticMailCallback, filterJson.ToString(), false, false, true, true);

			return true;
		}


		void ProcessAutomaticMailCallback(bool a_success, List<Message> a_automaticMessages)
		{
			// Set when any handler rejects an attachment. It alone decides the result passed to
			// the callback; a_success is not read.
			bool errorHandling = false;
			// Messages that pass the attachment check below were moved into the local cache by
			// GetMailWeb, so the confirm and delete calls resolve there.
			foreach(Message message in a_automaticMessages)
			{
				//check to confirm
				if(message.Attachments == null || message.Category != Message.AUTOMATIC_CATEGORY)
					continue;

				bool messageHandledFully = true;
				foreach(Attachment attachment in message.Attachments)
				{
					if(attachment.Consumed)
						continue;	//we've handled this already

					List<AttachmentHandler> handlers;
					//no handler for this type, so the message isn't fully handled
					if(!m_automaticHandlers.TryGetValue(attachment.Action, out handlers))
					{
						messageHandledFully = false;
						continue;
					}

					//now, we have handlers for this type... we need to use them:
					bool handled = false;
					// Every handler for the action must accept the attachment. The first rejection
					// stops the rest and keeps the message for a later run.
					foreach(AttachmentHandler handler in handlers)
					{
						handled = handler(attachment);

						//something couldn't handle a type.... still have to parse the rest of the messages....though so we'll just absorb it adn keep going
						if(!handled)
						{
							messageHandledFully = false;
							errorHandling = true;
							break;	//if one fails that's a problem.... we can stop handling stuff, but not anymore messages though I guess so I'll flag the error handling an break
						}
					}

					//mark the attachment consumed:
					if(handled)
					{
						// Started as separate coroutines and not awaited, so the callback below
						// can fire before these confirmations and deletions finish.
						ConsumeAction(message, attachment.Action, null);
					}
				}

				//delete fully handled messages
				if(messageHandledFully)
				{
					// A message is deleted only when every unconsumed attachment had handlers that
					// all accepted it. For example, one attachment whose action has no registered
					// handler keeps the whole message.
					DeleteMessage(message, null);
				}

			}//end of each message

			bool success = !errorHandling;

			//and then at the end, call back
			if(m_automaticCallback != null)
			{
				m_automaticCallback(success);
				m_automaticCallback = null;	//no callback
			}
		}




		//######################################################## AUTOMATIC MAIL HANDLERS ##################################################
		//	for currency, log level, and others
		//# Attachment handler: for adding currencies
		protected bool HandleCurrencyAdjustment(Attachment a_attachment)
		{
			// Each JSON object maps currency names to amounts; for example {"gold": 50} adds 50
			// through Accounting with the CSR ledger reason.
			List<JObject> jsonList = a_attachment.JSON;
			//each element of the list is in fact an entire Json node
			for(int i = 0; i < jsonList.Count; i++)
			{
				foreach(JProperty prop in jsonList[i].Properties())
				{
					string currencyName = prop.Name;
					decimal currencyAmount = prop.Value.Value<decimal>();

					// Currency names that Accounting doesn't know are skipped without failing, and
					// this handler always returns true.
					Accounting.Currency currency = Accounting.Exchange.GetCurrency(currencyName);
					if(currency != null)
					{
						Accounting.PurchaseInfo info = new Accounting.PurchaseInfo(global::Accounting.Ledger.Reason.CSR);
						if(currencyAmount >= 0)
						{
							currency.Add(currencyAmount, info);
						}
						else
						{
							currency.Subtract(currencyAmount, info);
						}
					}
				}
			}



			return true;
		}


		protected bool HandleLogLevel(Attachment a_attachment)
		{
			//assuming the reactor is up and running
			LogNetworkReactor reactor = Platform.Logging.Logger.FindReactor("LogNetwork") as LogNetworkReactor;
			// Without the reactor the handler rejects the attachment, so it stays unconsumed and
			// the message is kept for the next automatic run.
			if(reactor == null)
			{
				Platform.Logging.Logger.LogError("Mailbox", "Unable to find LogNework reactor for handling a logLevel attachment.");
				return false;
			}

			//apply the current set of loglevels
			foreach(JObject element in a_attachment.JSON)
			{
				// Each JSON object in the attachment is handed to the reactor on its own.
				reactor.AddPersistedLogLevel(element);
			}
			return true;
		}
	}
}
