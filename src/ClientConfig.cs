using System;
using System.IO;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Platform.Logging;
using Logger = Platform.Logging.Logger;

/// <summary>
/// The client's settings: service URLs, app id and version. They are read once from
/// StreamingAssets/ClientConfig.json, a flat JSON object of key to value. URLs that point at the
/// loopback host get their port from the "ServerPort" setting, which ServerPortOverride (or the
/// GAME_SERVER_PORT environment variable) replaces when set.
/// </summary>
public class ClientConfig
{
	public const string FILE_NAME = "ClientConfig.json";
	public const string SERVER_PORT_KEY = "ServerPort";
	private const string SUBSYSTEM = "ClientConfig";

	/// <summary>
	/// Set by the host (start program or tests) before the first Instance() call to move every
	/// loopback URL to another port. Zero keeps the file's port.
	/// </summary>
	public static int ServerPortOverride { get; set; }

	private JObject m_settings = new JObject();

	public static ClientConfig Instance()
	{
		return Singleton<ClientConfig>.Instance();
	}

	public bool IsInitialized { get; private set; }

	/// <summary>
	/// Called by Singleton when the instance is made: the settings are loaded at once, so the
	/// first caller can read them.
	/// </summary>
	public void OnCreateInstance()
	{
		Load(Path.Combine(Application.streamingAssetsPath, FILE_NAME));
	}

	private void Load(string a_path)
	{
		try
		{
			m_settings = JObject.Parse(File.ReadAllText(a_path));
		}
		catch (Exception e)
		{
			Logger.LogError(SUBSYSTEM, "Unable to read " + a_path + ": " + e.Message);
			m_settings = new JObject();
		}

		int port = ServerPortOverride;
		string envPort = Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
		if (port <= 0 && !string.IsNullOrEmpty(envPort))
		{
			int.TryParse(envPort, out port);
		}
		if (port > 0)
		{
			m_settings[SERVER_PORT_KEY] = port;
		}
		IsInitialized = true;
	}

	/// <summary>
	/// Returns the setting converted to T, or default(T) when the key is missing.
	/// </summary>
	public T Get<T>(string a_key)
	{
		JToken token = m_settings[a_key];
		if (token == null || token.Type == JTokenType.Null)
		{
			return default(T);
		}
		if (token.Type == JTokenType.String)
		{
			string value = PointAtServer((string)token);
			if (typeof(T) == typeof(string))
			{
				return (T)(object)value;
			}
			token = new JValue(value);
		}
		try
		{
			return token.ToObject<T>();
		}
		catch (Exception e)
		{
			Logger.LogError(SUBSYSTEM, string.Format("Setting {0} is not a {1}: {2}", a_key, typeof(T).Name, e.Message));
			return default(T);
		}
	}

	/// <summary>
	/// A loopback URL is given the configured server port; any other value is returned as it is.
	/// </summary>
	public string PointAtServer(string a_value)
	{
		int port = m_settings.Value<int?>(SERVER_PORT_KEY) ?? 0;
		Uri uri;
		if (port <= 0 || !Uri.TryCreate(a_value, UriKind.Absolute, out uri) || !uri.IsLoopback || uri.Port == port)
		{
			return a_value;
		}
		UriBuilder builder = new UriBuilder(uri);
		builder.Port = port;
		return builder.Uri.AbsoluteUri;
	}
}
