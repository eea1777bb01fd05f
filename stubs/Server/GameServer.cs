// Stand-in for the game's servers (login, persistence, mailbox, daily reward, store catalogue and receipt
// check, leaderboards, analytics, privacy opt-out, ping): the real ones can't be had. It answers the
// endpoints the game's clients call on 127.0.0.1, keeping in memory what it is sent; every reply comes
// from what was sent or from the data files in data/.
//   dotnet run --project stubs/Server -- --port N [--settings FILE]
//   in-process: var server = new Server.GameServer(); server.Start(port, settings); ... server.Stop();
//
// REQUESTS: form fields, POSTed as application/x-www-form-urlencoded or multipart/form-data (a JSON object
// body works too); query-string fields are read as well. The endpoint is the LAST segment of the path, so
// any base URL works; the settings the client uses would be e.g. http://127.0.0.1:N/mailbox/ as MailboxURL.
// REPLY: HTTP 200 with a JSON object {"status":0,"statusMessage":"SUCCESS","serverTime":<ms since 1970 UTC>,
// ...}; an unknown endpoint gets HTTP 404 with status 1. Status codes (GameServer.Status):
//   0 SUCCESS, 1 BAD_REQUEST, 2 NOT_FOUND, 3 INVALID_TOKEN, 4 DEVICE_BANNED, 5 CLIENT_OUT_OF_DATE,
//   6 DATA_OUT_OF_DATE, 7 ALREADY_CLAIMED, 8 RECEIPT_REFUSED, 9 VERSION_CONFLICT, 10 ALREADY_CONSUMED
// CHECKS on every endpoint but ping and optOut, from the fields the transport adds to a request:
//   deviceId in settings bannedDeviceIds -> 4; clientVersion below settings minClientVersion -> 5;
//   dataVersion below minDataVersion -> 6; cid + token where the token is in settings invalidTokens, or is
//   not the latest token handed to that CID (the account logged in again elsewhere) -> 3 (not on login).
//
// login    open     authenKey, deviceId           -> result {cid}: CID of this device's anonymous account, or null
//          login    authenKey, provider (web name: ANONYMOUS, FACEBOOK, UNSUBSCRIBED...), deviceId,
//                   socialId (the provider's user id; anonymous/unsubscribed use deviceId), cid (current CID:
//                   an identity not yet known is linked to it), resetId ("true": a new account)
//                   -> result {cid, pid, token, provider, isNew}
//          logoff   cid, token                    -> the token is dropped
// persist  getObject cid, name -> result {name, data, version, updated}, 2 if none;  getObjects cid -> result [..]
//          saveObject cid, name, data, baseVersion (optional; 9 with result {version, updated} if the stored
//                   version differs) -> result {name, version, updated};  deleteObject cid, name (2 if none)
// mailbox  getMessages, getMessage, sendMessage, deleteMessage, confirmAction   (see GameServer.Mail.cs)
// daily    hasDailyReward, getDailyRewards                                     (see GameServer.Store.cs)
// store    getCatalog, validateReceipt                                         (see GameServer.Store.cs)
// scores   submitScore, getRanking, getLeaderboardList, getTotalRecordedScores, getChallenges
//                                                                              (see GameServer.Leaderboards.cs)
// analytics logFlexEventBatch cid, appId, appVersion, data {"events":[{timestamp, eventType, eventData}]}
//                   (+ query supportId, region) -> result: number of events kept (AnalyticsEvents)
// privacy  optOut   GET appId, storeName, region, locale, hadOptedIn -> kept in OptOuts
// ping     ping     -> status 0
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
	/// <summary>
	/// Settings given at start (a JSON file with these names in camelCase).
	/// </summary>
	public class ServerSettings
	{
		public List<string> BannedDeviceIds = new List<string>();
		public string MinClientVersion;
		public string MinDataVersion;
		public List<string> InvalidTokens = new List<string>();
		public string MailFile;
		public string CatalogFile = "data/catalog.json";
		public string DailyRewardFile = "data/dailyRewards.json";
		public int? RandomSeed;
		/// <summary>When set, the persist objects, the mailboxes and the daily claims are read from this file at start and written back on each change.</summary>
		public string ObjectsFile;

		public static ServerSettings Load(string a_path)
		{
			return JsonConvert.DeserializeObject<ServerSettings>(File.ReadAllText(a_path)) ?? new ServerSettings();
		}
	}

	public class Account
	{
		public string Cid;
		public string Pid;
		public string Token;
		public string Provider;
		public List<string> Identities = new List<string>();
	}

	public class StoredObject
	{
		public string Data;
		public int Version;
		public long Updated;
	}

	public class AnalyticsEvent
	{
		public string Cid;
		public string AppId;
		public string AppVersion;
		public string SupportId;
		public string Region;
		public string Timestamp;
		public string EventType;
		public JToken EventData;
	}

	public partial class GameServer
	{
		public enum Status
		{
			SUCCESS, BAD_REQUEST, NOT_FOUND, INVALID_TOKEN, DEVICE_BANNED, CLIENT_OUT_OF_DATE,
			DATA_OUT_OF_DATE, ALREADY_CLAIMED, RECEIPT_REFUSED, VERSION_CONFLICT, ALREADY_CONSUMED
		}

		// In-memory stores, readable (and settable) by tests. Lock on SyncRoot while the server runs.
		public readonly object SyncRoot = new object();
		public ServerSettings Settings { get; private set; }
		public int Port { get; private set; }
		public string BaseUrl { get { return "http://127.0.0.1:" + Port + "/"; } }
		public Dictionary<string, Account> Accounts = new Dictionary<string, Account>();
		public Dictionary<string, string> CidByIdentity = new Dictionary<string, string>();
		public Dictionary<string, Dictionary<string, StoredObject>> Objects = new Dictionary<string, Dictionary<string, StoredObject>>();
		public List<AnalyticsEvent> AnalyticsEvents = new List<AnalyticsEvent>();
		public List<Dictionary<string, string>> OptOuts = new List<Dictionary<string, string>>();

		HttpListener m_listener;
		Dictionary<string, Func<Dictionary<string, string>, JObject>> m_endpoints;
		Random m_random = new Random();
		int m_nextId = 1000;

		public static int FreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		public void Start(int a_port, ServerSettings a_settings = null)
		{
			Settings = a_settings ?? new ServerSettings();
			Port = a_port;
			if (Settings.RandomSeed.HasValue)
				m_random = new Random(Settings.RandomSeed.Value);
			LoadStoreData();
			LoadMail();
			if (!string.IsNullOrEmpty(Settings.ObjectsFile) && File.Exists(Settings.ObjectsFile))
			{
				JObject saved = JObject.Parse(File.ReadAllText(Settings.ObjectsFile));
				Objects = saved["objects"].ToObject<Dictionary<string, Dictionary<string, StoredObject>>>();
				foreach (KeyValuePair<string, List<JObject>> mailbox in saved["mail"].ToObject<Dictionary<string, List<JObject>>>())
					Mail[mailbox.Key] = mailbox.Value;
				if (saved["dailyClaims"] != null)
					DailyClaims = saved["dailyClaims"].ToObject<Dictionary<string, DateTime>>();
			}
			m_endpoints = new Dictionary<string, Func<Dictionary<string, string>, JObject>>
			{
				{ "ping", f => Reply() }, { "optOut", OptOut },
				{ "open", Open }, { "login", Login }, { "logoff", Logoff },
				{ "getObject", GetObject }, { "getObjects", GetObjects }, { "saveObject", SaveObject }, { "deleteObject", DeleteObject },
				{ "getMessages", GetMessages }, { "getMessage", GetMessage }, { "sendMessage", SendMessage },
				{ "deleteMessage", DeleteMessage }, { "confirmAction", ConfirmAction },
				{ "hasDailyReward", HasDailyReward }, { "getDailyRewards", GetDailyRewards },
				{ "getCatalog", GetCatalog }, { "validateReceipt", ValidateReceipt },
				{ "submitScore", SubmitScore }, { "getRanking", GetRanking }, { "getLeaderboardList", GetLeaderboardList },
				{ "getTotalRecordedScores", GetTotalRecordedScores }, { "getChallenges", GetChallenges },
				{ "logFlexEventBatch", LogFlexEventBatch },
			};
			m_listener = new HttpListener();
			m_listener.Prefixes.Add(BaseUrl);
			m_listener.Start();
			Task.Run(Listen);
		}

		public void Stop()
		{
			if (m_listener == null)
				return;
			m_listener.Close();
			m_listener = null;
		}

		async Task Listen()
		{
			HttpListener listener = m_listener;
			while (listener != null && listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await listener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}
				_ = Task.Run(() => Handle(context));
			}
		}

		void Handle(HttpListenerContext a_context)
		{
			JObject reply;
			int httpStatus = 200;
			try
			{
				Dictionary<string, string> fields = ReadFields(a_context.Request);
				string endpoint = a_context.Request.Url.AbsolutePath.TrimEnd('/');
				endpoint = endpoint.Substring(endpoint.LastIndexOf('/') + 1);
				Func<Dictionary<string, string>, JObject> handler;
				if (!m_endpoints.TryGetValue(endpoint, out handler))
				{
					httpStatus = 404;
					reply = Error(Status.BAD_REQUEST, "no endpoint " + endpoint);
				}
				else
				{
					lock (SyncRoot)
					{
						reply = (endpoint == "ping" || endpoint == "optOut") ? null : Check(fields, endpoint != "login" && endpoint != "open");
						reply = reply ?? handler(fields);
					}
				}
			}
			catch (Exception ex)
			{
				reply = Error(Status.BAD_REQUEST, ex.Message);
			}
			byte[] body = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
			try
			{
				a_context.Response.StatusCode = httpStatus;
				a_context.Response.ContentType = "application/json; charset=utf-8";
				a_context.Response.ContentLength64 = body.Length;
				a_context.Response.OutputStream.Write(body, 0, body.Length);
				a_context.Response.Close();
			}
			catch (Exception)
			{
			}
		}

		// ------------------------------------------------------------------ request fields and replies
		static Dictionary<string, string> ReadFields(HttpListenerRequest a_request)
		{
			Dictionary<string, string> fields = new Dictionary<string, string>();
			ParseUrlEncoded(a_request.Url.Query.TrimStart('?'), fields);
			if (!a_request.HasEntityBody)
				return fields;
			string body;
			using (StreamReader reader = new StreamReader(a_request.InputStream, Encoding.UTF8))
				body = reader.ReadToEnd();
			string type = a_request.ContentType ?? string.Empty;
			Match boundary = Regex.Match(type, "boundary=\"?([^\";]+)\"?");
			if (type.StartsWith("multipart/form-data") && boundary.Success)
			{
				foreach (string part in body.Split("--" + boundary.Groups[1].Value))
				{
					int headerEnd = part.IndexOf("\r\n\r\n");
					Match name = Regex.Match(part, "name=\"([^\"]*)\"");
					if (headerEnd < 0 || !name.Success || name.Index > headerEnd)
						continue;
					string value = part.Substring(headerEnd + 4);
					fields[name.Groups[1].Value] = value.EndsWith("\r\n") ? value.Substring(0, value.Length - 2) : value;
				}
			}
			else if (body.TrimStart().StartsWith("{"))
			{
				foreach (JProperty property in ((JObject)ParseJson(body)).Properties())
					fields[property.Name] = property.Value.Type == JTokenType.String ? (string)property.Value : property.Value.ToString(Formatting.None);
			}
			else
			{
				ParseUrlEncoded(body, fields);
			}
			return fields;
		}

		static void ParseUrlEncoded(string a_text, Dictionary<string, string> a_fields)
		{
			foreach (string pair in a_text.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int equals = pair.IndexOf('=');
				string key = WebUtility.UrlDecode(equals < 0 ? pair : pair.Substring(0, equals));
				a_fields[key] = equals < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(equals + 1));
			}
		}

		static string Field(Dictionary<string, string> a_fields, string a_name, string a_default = null)
		{
			string value;
			return a_fields.TryGetValue(a_name, out value) && value != null ? value : a_default;
		}

		static long FieldLong(Dictionary<string, string> a_fields, string a_name, long a_default)
		{
			double value;
			return double.TryParse(Field(a_fields, a_name), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value) ? (long)value : a_default;
		}

		static bool FieldBool(Dictionary<string, string> a_fields, string a_name)
		{
			string value = Field(a_fields, a_name, string.Empty).ToLowerInvariant();
			return value == "true" || value == "1";
		}

		public static long Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		}

		static JObject Reply(JObject a_fields = null)
		{
			JObject reply = new JObject(new JProperty("status", 0), new JProperty("statusMessage", "SUCCESS"), new JProperty("serverTime", Now()));
			if (a_fields != null)
			{
				foreach (JProperty property in a_fields.Properties().ToList())
					reply[property.Name] = property.Value;
			}
			return reply;
		}

		static JObject Result(JToken a_result)
		{
			return Reply(new JObject(new JProperty("result", a_result)));
		}

		static JObject Error(Status a_status, string a_message)
		{
			return new JObject(new JProperty("status", (int)a_status), new JProperty("statusMessage", a_status + ": " + a_message), new JProperty("serverTime", Now()));
		}

		// JSON read as sent: date-like strings stay strings.
		public static JToken ParseJson(string a_text)
		{
			return JsonConvert.DeserializeObject<JToken>(a_text, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
		}

		static JObject Missing(string a_name)
		{
			return Error(Status.BAD_REQUEST, "missing field " + a_name);
		}

		string NextId(string a_prefix)
		{
			return a_prefix + (++m_nextId);
		}

		string DataPath(string a_path)
		{
			return Path.IsPathRooted(a_path) || File.Exists(a_path) ? a_path : Path.Combine(AppContext.BaseDirectory, a_path);
		}

		// -1, 0 or 1 for dotted versions compared part by part as numbers ("1.10" > "1.9").
		static int CompareVersions(string a_left, string a_right)
		{
			string[] left = a_left.Split('.');
			string[] right = a_right.Split('.');
			for (int i = 0; i < Math.Max(left.Length, right.Length); i++)
			{
				long l = 0, r = 0;
				if (i < left.Length) long.TryParse(left[i], out l);
				if (i < right.Length) long.TryParse(right[i], out r);
				if (l != r)
					return l < r ? -1 : 1;
			}
			return 0;
		}

		JObject Check(Dictionary<string, string> a_fields, bool a_checkToken)
		{
			string deviceId = Field(a_fields, "deviceId");
			if (deviceId != null && Settings.BannedDeviceIds != null && Settings.BannedDeviceIds.Contains(deviceId))
				return Error(Status.DEVICE_BANNED, "device " + deviceId + " is banned");
			string clientVersion = Field(a_fields, "clientVersion");
			if (clientVersion != null && !string.IsNullOrEmpty(Settings.MinClientVersion) && CompareVersions(clientVersion, Settings.MinClientVersion) < 0)
				return Error(Status.CLIENT_OUT_OF_DATE, "client " + clientVersion + " is older than " + Settings.MinClientVersion);
			string dataVersion = Field(a_fields, "dataVersion");
			if (dataVersion != null && !string.IsNullOrEmpty(Settings.MinDataVersion) && CompareVersions(dataVersion, Settings.MinDataVersion) < 0)
				return Error(Status.DATA_OUT_OF_DATE, "data " + dataVersion + " is older than " + Settings.MinDataVersion);
			string token = Field(a_fields, "token");
			string cid = Field(a_fields, "cid");
			if (a_checkToken && !string.IsNullOrEmpty(token) && !string.IsNullOrEmpty(cid))
			{
				Account account;
				if ((Settings.InvalidTokens != null && Settings.InvalidTokens.Contains(token)) || (Accounts.TryGetValue(cid, out account) && account.Token != token))
					return Error(Status.INVALID_TOKEN, "token is not valid for " + cid);
			}
			return null;
		}

		// ------------------------------------------------------------------ login
		JObject Open(Dictionary<string, string> a_fields)
		{
			if (string.IsNullOrEmpty(Field(a_fields, "authenKey")))
				return Missing("authenKey");
			string cid;
			CidByIdentity.TryGetValue("ANONYMOUS:" + Field(a_fields, "deviceId", string.Empty), out cid);
			return Result(new JObject(new JProperty("cid", cid)));
		}

		JObject Login(Dictionary<string, string> a_fields)
		{
			if (string.IsNullOrEmpty(Field(a_fields, "authenKey")))
				return Missing("authenKey");
			string provider = Field(a_fields, "provider", "ANONYMOUS").ToUpperInvariant();
			bool deviceBound = provider == "ANONYMOUS" || provider == "UNSUBSCRIBED";
			string userId = deviceBound ? Field(a_fields, "deviceId") : Field(a_fields, "socialId");
			if (string.IsNullOrEmpty(userId))
				return Missing(deviceBound ? "deviceId" : "socialId");
			string identity = provider + ":" + userId;

			string cid;
			Account account = null;
			bool isNew = false;
			if (!FieldBool(a_fields, "resetId") && CidByIdentity.TryGetValue(identity, out cid))
			{
				account = Accounts[cid];
			}
			else if (!FieldBool(a_fields, "resetId") && (cid = Field(a_fields, "cid")) != null && Accounts.TryGetValue(cid, out account))
			{
				// A new identity joins the account the client is playing on (linking a social account).
				account.Identities.Add(identity);
			}
			else
			{
				account = new Account { Cid = NextId(string.Empty), Pid = NextId("P") };
				account.Identities.Add(identity);
				Accounts[account.Cid] = account;
				isNew = true;
			}
			string oldCid;
			if (CidByIdentity.TryGetValue(identity, out oldCid) && oldCid != account.Cid)
				Accounts[oldCid].Identities.Remove(identity);
			CidByIdentity[identity] = account.Cid;
			account.Provider = provider;
			account.Token = Guid.NewGuid().ToString("N");
			return Result(new JObject(
				new JProperty("cid", account.Cid), new JProperty("pid", account.Pid), new JProperty("token", account.Token),
				new JProperty("provider", provider), new JProperty("isNew", isNew)));
		}

		JObject Logoff(Dictionary<string, string> a_fields)
		{
			Account account;
			if (!Accounts.TryGetValue(Field(a_fields, "cid", string.Empty), out account))
				return Error(Status.NOT_FOUND, "no account");
			account.Token = null;
			return Reply();
		}

		// ------------------------------------------------------------------ persistence
		Dictionary<string, StoredObject> ObjectsOf(string a_cid)
		{
			Dictionary<string, StoredObject> objects;
			if (!Objects.TryGetValue(a_cid, out objects))
				Objects[a_cid] = objects = new Dictionary<string, StoredObject>();
			return objects;
		}

		static JObject ObjectJson(string a_name, StoredObject a_object)
		{
			return new JObject(new JProperty("name", a_name), new JProperty("data", a_object.Data),
				new JProperty("version", a_object.Version), new JProperty("updated", a_object.Updated));
		}

		JObject GetObject(Dictionary<string, string> a_fields)
		{
			string cid = Field(a_fields, "cid"), name = Field(a_fields, "name");
			if (string.IsNullOrEmpty(cid) || string.IsNullOrEmpty(name))
				return Missing("cid/name");
			StoredObject stored;
			if (!ObjectsOf(cid).TryGetValue(name, out stored))
				return Error(Status.NOT_FOUND, "no object " + name);
			return Result(ObjectJson(name, stored));
		}

		JObject GetObjects(Dictionary<string, string> a_fields)
		{
			string cid = Field(a_fields, "cid");
			if (string.IsNullOrEmpty(cid))
				return Missing("cid");
			return Result(new JArray(ObjectsOf(cid).Select(pair => ObjectJson(pair.Key, pair.Value))));
		}

		JObject SaveObject(Dictionary<string, string> a_fields)
		{
			string cid = Field(a_fields, "cid"), name = Field(a_fields, "name"), data = Field(a_fields, "data");
			if (string.IsNullOrEmpty(cid) || string.IsNullOrEmpty(name) || data == null)
				return Missing("cid/name/data");
			Dictionary<string, StoredObject> objects = ObjectsOf(cid);
			StoredObject stored;
			objects.TryGetValue(name, out stored);
			long baseVersion = FieldLong(a_fields, "baseVersion", -1);
			if (baseVersion >= 0 && baseVersion != (stored == null ? 0 : stored.Version))
			{
				JObject conflict = Error(Status.VERSION_CONFLICT, "stored version differs");
				conflict.Add("result", new JObject(new JProperty("version", stored == null ? 0 : stored.Version), new JProperty("updated", stored == null ? 0 : stored.Updated)));
				return conflict;
			}
			stored = new StoredObject { Data = data, Version = (stored == null ? 0 : stored.Version) + 1, Updated = Now() };
			objects[name] = stored;
			SaveObjects();
			return Result(new JObject(new JProperty("name", name), new JProperty("version", stored.Version), new JProperty("updated", stored.Updated)));
		}

		JObject DeleteObject(Dictionary<string, string> a_fields)
		{
			string cid = Field(a_fields, "cid"), name = Field(a_fields, "name");
			if (string.IsNullOrEmpty(cid) || string.IsNullOrEmpty(name))
				return Missing("cid/name");
			if (!ObjectsOf(cid).Remove(name))
				return Error(Status.NOT_FOUND, "no object " + name);
			SaveObjects();
			return Reply();
		}

		void SaveObjects()
		{
			if (!string.IsNullOrEmpty(Settings.ObjectsFile))
				File.WriteAllText(Settings.ObjectsFile, JsonConvert.SerializeObject(new { objects = Objects, mail = Mail, dailyClaims = DailyClaims }));
		}

		// ------------------------------------------------------------------ analytics, privacy
		JObject LogFlexEventBatch(Dictionary<string, string> a_fields)
		{
			string data = Field(a_fields, "data");
			if (string.IsNullOrEmpty(data))
				return Missing("data");
			JArray events = ParseJson(data).Value<JArray>("events");
			if (events == null)
				return Missing("data.events");
			foreach (JObject evt in events.Children<JObject>())
			{
				AnalyticsEvents.Add(new AnalyticsEvent
				{
					Cid = Field(a_fields, "cid"), AppId = Field(a_fields, "appId"), AppVersion = Field(a_fields, "appVersion"),
					SupportId = Field(a_fields, "supportId"), Region = Field(a_fields, "region"),
					Timestamp = evt.Value<string>("timestamp"), EventType = evt.Value<string>("eventType"), EventData = evt["eventData"],
				});
			}
			return Result(new JValue(events.Count));
		}

		JObject OptOut(Dictionary<string, string> a_fields)
		{
			OptOuts.Add(a_fields);
			return Reply();
		}
	}

	public static class Program
	{
		public static int Main(string[] a_args)
		{
			int port = 0;
			string settingsFile = null;
			for (int i = 0; i + 1 < a_args.Length; i++)
			{
				if (a_args[i] == "--port")
					int.TryParse(a_args[++i], out port);
				else if (a_args[i] == "--settings")
					settingsFile = a_args[++i];
			}
			if (port <= 0)
			{
				Console.Error.WriteLine("usage: Server --port N [--settings FILE]");
				return 2;
			}
			GameServer server = new GameServer();
			server.Start(port, settingsFile == null ? null : ServerSettings.Load(settingsFile));
			Console.WriteLine("Game server stand-in listening on " + server.BaseUrl);
			ManualResetEventSlim done = new ManualResetEventSlim();
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; done.Set(); };
			done.Wait();
			server.Stop();
			return 0;
		}
	}
}
