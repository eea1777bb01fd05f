using Newtonsoft.Json.Linq;

/// <summary>
/// One stored object of the player's data: its key, its saved form (SerializerJSON's JSON, which
/// names the object's type), the persistence server's version it is based on (0 before it first
/// reaches the server) and whether it changed since it was last sent.
/// </summary>
public class PersistObjectWrap
{
	public PersistObjectWrap(string a_key, JObject a_data)
	{
		Key = a_key;
		Data = a_data;
	}

	public string Key { get; private set; }
	public JObject Data { get; set; }
	public long Version { get; set; }
	public long Updated { get; set; }
	public bool Dirty { get; set; }

	/// <summary>
	/// A new object read from the saved form each time, so callers may change what they get.
	/// </summary>
	public object Object
	{
		get { return (Data != null) ? SerializerJSON.LoadJObject((JObject)Data.DeepClone()) : null; }
	}

	public JObject ToJson()
	{
		return new JObject(new JProperty("data", Data), new JProperty("version", Version), new JProperty("updated", Updated), new JProperty("dirty", Dirty));
	}

	public static PersistObjectWrap FromJson(string a_key, JObject a_json)
	{
		PersistObjectWrap wrap = new PersistObjectWrap(a_key, a_json["data"] as JObject);
		wrap.Version = a_json.Value<long?>("version") ?? 0;
		wrap.Updated = a_json.Value<long?>("updated") ?? 0;
		wrap.Dirty = a_json.Value<bool?>("dirty") ?? false;
		return wrap;
	}
}
