using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Platform.Logging;
using Logger = Platform.Logging.Logger;

/// <summary>
/// Chooses the player data a login starts from and whether it is kept on the persistence
/// server. Remote storage is on for a logged-in account unless it is unsubscribed and has never
/// paid. At login the account's local file is merged with the server's objects (getObjects): an
/// object changed here and not yet sent is kept unless the server holds a newer version of it;
/// everything else comes from the server. What is kept here is sent back on the next FlushWeb.
/// </summary>
public class PersistenceManager
{
	private const string SUBSYSTEM = "Persistence";

	/// <summary>
	/// Set before a login from an unsubscribed session: when the account logged into has no data
	/// yet, the unsubscribed session's data is carried into it.
	/// </summary>
	public bool WasUnsubscribed { get; set; }

	public void RecheckEnableRemoteStorage()
	{
		LoginClient login = LoginClient.Instance();
		string cid = login.GetCID();
		bool enabled = !string.IsNullOrEmpty(cid) && login.GetLoginState() == LoginResult.LR_OK;
		if (enabled && login.GetAuthenProvider() == AuthenProvider.AP_UNSUBSCRIBED)
		{
			MonetizationData data = MonetizationData.GetFromCID(cid);
			enabled = data != null && data.PaidUser;
		}
		PersistClient.Instance().RemoteEnabled = enabled;
	}

	/// <summary>
	/// Loads the logged-in account's data, then hands its objects to a_onLoaded. With
	/// a_startOver the account starts with no data (a new game), and the server's objects are
	/// deleted at the next FlushWeb.
	/// </summary>
	public void Setup(AuthenProvider a_provider, LoginResult a_loginState, bool a_startOver, Action<List<PersistObjectWrap>> a_onLoaded)
	{
		PersistClient client = PersistClient.Instance();
		string cid = LoginClient.Instance().GetCID();
		List<PersistObjectWrap> carried = (WasUnsubscribed && client.CID != cid) ? client.GetAllObjects() : null;
		WasUnsubscribed = false;
		RecheckEnableRemoteStorage();
		Logger.LogStatus(SUBSYSTEM, string.Format("Setup cid={0} provider={1} state={2} startOver={3} remote={4}", cid, a_provider, a_loginState, a_startOver, client.RemoteEnabled));

		if (!client.RemoteEnabled)
		{
			Finish(cid, client.ReadLocal(cid), null, a_startOver, carried, a_onLoaded);
			return;
		}

		WWWForm form = new WWWForm();
		form.AddField("cid", cid);
		KIWWW.Request request = KIWWW.RequestContentsWithTransaction(ClientConfig.Instance().Get<string>("PersistURL") + "getObjects", cid, form);
		request.OnDone = delegate(KIWWW.Request a_request)
		{
			List<PersistObjectWrap> remote = null;
			JObject reply = a_request.json;
			JArray result = (reply != null) ? reply["result"] as JArray : null;
			if (a_request.Status == KIWWW.Status.Success && result != null && reply.Value<int?>("status") == 0)
			{
				remote = new List<PersistObjectWrap>();
				foreach (JObject stored in result.Children<JObject>())
				{
					JObject data = null;
					try
					{
						data = JObject.Parse(stored.Value<string>("data") ?? "{}");
					}
					catch (Newtonsoft.Json.JsonException)
					{
						Logger.LogError(SUBSYSTEM, "Unreadable server object " + stored.Value<string>("name"));
					}
					PersistObjectWrap wrap = new PersistObjectWrap(stored.Value<string>("name"), data);
					wrap.Version = stored.Value<long?>("version") ?? 0;
					wrap.Updated = stored.Value<long?>("updated") ?? 0;
					remote.Add(wrap);
				}
			}
			else
			{
				Logger.LogWarning(SUBSYSTEM, "Server copy unavailable, using the local one: " + a_request);
			}
			// The local copy is read as the reply comes in, so what was saved meanwhile is kept.
			Finish(cid, client.ReadLocal(cid), remote, a_startOver, carried, a_onLoaded);
		};
		if (request.isDone)
		{
			request.OnDone(request);
		}
	}

	private void Finish(string a_cid, PersistClient.Document a_local, List<PersistObjectWrap> a_remote, bool a_startOver, List<PersistObjectWrap> a_carried, Action<List<PersistObjectWrap>> a_onLoaded)
	{
		PersistClient.Document chosen = a_local;
		bool conflict = false;
		if (a_remote != null)
		{
			chosen = new PersistClient.Document();
			foreach (PersistObjectWrap stored in a_remote)
			{
				PersistObjectWrap mine;
				bool keepMine = a_local.Objects.TryGetValue(stored.Key, out mine) && mine.Dirty && mine.Version >= stored.Version;
				// Changed here and, since, on the server too (not to the same data): the player is told the server's copy is used.
				conflict |= mine != null && mine.Dirty && !keepMine && !JToken.DeepEquals(mine.Data, stored.Data);
				chosen.Objects[stored.Key] = keepMine ? mine : stored;
				if (a_local.Deleted.Contains(stored.Key) && !keepMine)
				{
					chosen.Deleted.Add(stored.Key);
				}
			}
			foreach (PersistObjectWrap mine in a_local.Objects.Values)
			{
				// Not on the server: unsent objects stay; sent ones were deleted elsewhere.
				if (!chosen.Objects.ContainsKey(mine.Key) && (mine.Dirty || mine.Version == 0))
				{
					mine.Dirty = true;
					chosen.Objects[mine.Key] = mine;
				}
			}
		}

		if (a_startOver)
		{
			PersistClient.Document fresh = new PersistClient.Document();
			foreach (PersistObjectWrap wrap in chosen.Objects.Values)
			{
				if (wrap.Version > 0)
				{
					fresh.Deleted.Add(wrap.Key);
				}
			}
			chosen = fresh;
		}
		else if (a_carried != null && chosen.Objects.Count == 0)
		{
			foreach (PersistObjectWrap wrap in a_carried)
			{
				PersistObjectWrap copy = new PersistObjectWrap(wrap.Key, wrap.Data);
				copy.Dirty = true;
				chosen.Objects[wrap.Key] = copy;
			}
		}

		if (conflict)
		{
			Logger.LogWarning(SUBSYSTEM, "Local data conflicts with the server's newer copy");
			PersistenceConflictBox.OpenConflictBox(new LocalizationText("Global", "PERSIST_CONFLICT_TITLE").Text, new LocalizationText("Global", "PERSIST_CONFLICT_TEXT").Text, null);
		}

		PersistClient client = PersistClient.Instance();
		client.Use(a_cid, chosen);
		client.FlushWeb();
		if (a_onLoaded != null)
		{
			a_onLoaded(client.GetAllObjects());
		}
	}
}
