using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Logger = Platform.Logging.Logger;

namespace Platform.Analytics
{
	/// <summary>
	/// Class for representing an external event server connection
	/// </summary>
	public class ServerConnection
	{
		// delegate executed after initial server contact determines online or offline status
		public delegate void OnlineStatusCallback();
		
		private bool m_active = false;
		private PreferredNetwork m_preferredNetwork = PreferredNetwork.UseDefault;	
		private string m_appID = string.Empty;
		private string m_appVersion = string.Empty;
		private string m_CID = string.Empty;
		private string m_serverAddress = string.Empty;
		
		public ServerConnection(string a_serverAddress, string a_CID, string a_appID, string a_appVersion, PreferredNetwork a_preferredNetwork = PreferredNetwork.UseDefault)
		{
			m_serverAddress = a_serverAddress;
			m_CID = a_CID;
			m_appID = a_appID;
			m_appVersion = a_appVersion;
			if (a_preferredNetwork != PreferredNetwork.UseDefault)
				m_preferredNetwork = a_preferredNetwork;
		}
		
		// register for connection events
		public void CheckStatus(OnlineStatusCallback OnStatusDetermined)
		{
			Reachability.Check((ReachabilityStatus a_status) => 
			{	
				ConnectionStatusChanged(a_status);
				if(OnStatusDetermined != null)
					OnStatusDetermined();
			});
			
			// whenever the connection status changes, we want to start or stop submission accordingly
			Reachability.StatusChanged += ConnectionStatusChanged;
		}
		
		private void ConnectionStatusChanged(ReachabilityStatus a_status)
		{
			// Under a Wi-Fi-only preference, a full mobile connection is treated as offline, so
			// events go to the backup file instead.
			if (m_preferredNetwork == PreferredNetwork.WiFiOnly && a_status == ReachabilityStatus.Mobile_Full)
			{
				m_active = false;
			}
			else if(a_status == ReachabilityStatus.Mobile_Full || a_status == ReachabilityStatus.WiFi_Full)
			{
				m_active = true;
			}
			else
			{
				m_active = false;
			}
		}
					
		// server expects individual log requests to be JSON objects
		public KIWWW.Request CreateRequest(List<Event> a_batch)
		{
			WWWForm form = new WWWForm();
			
			JObject root = new JObject();
			JArray eventBatch = new JArray();
			
			foreach(Event evt in a_batch)
			{
				JObject eventObj = new JObject();
				
				eventObj.Add(new JProperty("timestamp", evt.m_timeStamp));
				eventObj.Add(new JProperty("eventType", evt.m_formatType));
				eventObj.Add(new JProperty("eventData", evt.m_jsonData));
					
				eventBatch.Add(eventObj);
			}
			
			root.Add(new JProperty("events", eventBatch));
							
			form.AddField("data", root.ToString());
			
			return CreateRequest("logFlexEventBatch", form);
		}
			
		// create a generic request to our event server
		public KIWWW.Request CreateRequest(string a_command, WWWForm a_form = null)
		{			
			// When the request singleton is gone because of shutdown, no request is created and
			// the connection is marked inactive. Queue then backs up the batch instead of sending
			// it.
			if(!Singleton<KIWWW>.HasInstance && Singleton<KIWWW>.ShuttingDown)
			{
				m_active = false;
				return null;
			}
			
			if(a_form == null)
				a_form = new WWWForm();
			
			a_form.AddField("cid", m_CID);
			a_form.AddField("appId", m_appID);
			a_form.AddField("appVersion", m_appVersion);

            string supportID = PlayerPrefs.GetString("SupportID");
            // The query string starts with '?' only for the first parameter. Region is appended
            // with '&' when supportId is already present, and with '?' otherwise.
            string supportIDString = (string.IsNullOrEmpty(supportID)) ? string.Empty : string.Format("?supportId={0}", WWW.EscapeURL(supportID));
			
			// include the ISO 3166-1 alpha-2 region code on all GET requests
			string region = OS.GetCountryCodeFromSettings();
			if (!string.IsNullOrEmpty(region))
			{
				supportIDString += (!string.IsNullOrEmpty(supportIDString)) ? "&region=" : "?region=";
				supportIDString += WWW.EscapeURL(region);
			}

			string address = m_serverAddress + a_command + supportIDString;		
			
			return KIWWW.RequestContentsWithTransaction(address, m_CID, a_form, -1f, null, m_preferredNetwork);
		}
		
		// handle the response from a request to our event server
		public bool HandleResponse(KIWWW.Request a_request)
		{
			// The connection counts as inactive unless a parseable response arrives. A transport
			// failure therefore switches Queue to local backup, while a nonzero server status does
			// not.
			m_active = false;
			if(a_request.Status != KIWWW.Status.Success)
			{
				Logger.LogStatus("Analytics", "Failed to contact server with error: " + a_request.Status);
				return false;
			}
			
			JObject response = a_request.json;
			
			if(response == null)
			{
				Logger.LogWarning("Analytics", "Connected to server but no response received");
				return false;
			}
							
			// Any parsed response proves the server is reachable, so the connection stays active
			// even when the status code reports an error. In that case the batch is neither logged
			// as sent nor backed up.
			m_active = true;
			int status = response.Value<int>("status");
			if(status != 0)
			{
				Logger.LogError("Analytics", string.Format("Request failed, error: ({0}) {1}", status, response.Value<string>("statusMessage")));
			}
			
			return status == 0;
		}
					
		// allows conversion of connection to a bool - there can be no connection (null) or a team that is active or inactive
		public static implicit operator bool(ServerConnection a_connection)
		{
			// This operator lets callers test a possibly null connection directly as a bool
			// meaning "online".
			return a_connection != null && a_connection.m_active;
		}
	}
}
