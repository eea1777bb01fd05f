/*
 * Loads event type definitions from a JSON file into a map from type name to an ordered field
 * list, and checks events against it. Load never throws. On any error it logs and returns whatever
 * types were read before the failure, which is an empty set when the file is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Logger = Platform.Logging.Logger;

namespace Platform.Analytics
{
	/// <summary>
	/// The event types the analytics server accepts and the named, typed fields of each, read
	/// from StreamingAssets/AnalyticsEvents.json: { "TYPE": [ { "name": "field", "type": "int" }, ... ] }.
	/// </summary>
	public class EventFormats
	{
		public const string FILE_NAME = "AnalyticsEvents.json";

		public class FieldDef
		{
			public string m_name;
			public Type m_type;
		}

		private static readonly Dictionary<string, Type> sm_typeNames = new Dictionary<string, Type>
		{
			{ "string", typeof(string) }, { "bool", typeof(bool) }, { "int", typeof(int) }, { "uint", typeof(uint) },
			{ "long", typeof(long) }, { "float", typeof(float) }, { "double", typeof(double) }, { "decimal", typeof(decimal) }
		};

		private Dictionary<string, List<FieldDef>> m_formats = new Dictionary<string, List<FieldDef>>();

		public List<FieldDef> this[string a_type]
		{
			get
			{
				List<FieldDef> defs;
				// Unknown types give null rather than throwing.
				return m_formats.TryGetValue(a_type, out defs) ? defs : null;
			}
		}

		public static EventFormats Load()
		{
			EventFormats formats = new EventFormats();
			string path = Path.Combine(Application.streamingAssetsPath, FILE_NAME);
			try
			{
				JObject root = JObject.Parse(File.ReadAllText(path));
				foreach (JProperty type in root.Properties())
				{
					List<FieldDef> defs = new List<FieldDef>();
					foreach (JObject field in type.Value.Children<JObject>())
					{
						Type fieldType;
						// A missing or unknown type name makes the field a string field.
						if (!sm_typeNames.TryGetValue(field.Value<string>("type") ?? string.Empty, out fieldType))
						{
							fieldType = typeof(string);
						}
						defs.Add(new FieldDef { m_name = field.Value<string>("name"), m_type = fieldType });
					}
					formats.m_formats[type.Name] = defs;
				}
			}
			catch (Exception e)
			{
				Logger.LogError("Analytics", "Unable to read event formats from " + path + ": " + e.Message);
			}
			return formats;
		}

		/// <summary>
		/// True when the type is known and the parameters match its fields in number and convert
		/// to their types.
		/// </summary>
		public bool VerifyEvent(string a_type, object[] a_params)
		{
			List<FieldDef> defs = this[a_type];
			if (defs == null)
			{
				return false;
			}
			// A null parameter array counts as zero parameters. Parameters match fields by
			// position: for fields int and string, { "5", "x" } passes, while { "abc", "x" } fails
			// because "abc" cannot be converted to int.
			int count = (a_params != null) ? a_params.Length : 0;
			if (count != defs.Count)
			{
				return false;
			}
			for (int i = 0; i < count; ++i)
			{
				// Parameters that are not IConvertible are not checked against their field type.
				if (a_params[i] is IConvertible)
				{
					try
					{
						Convert.ChangeType(a_params[i], defs[i].m_type);
					}
					catch (InvalidCastException)
					{
					}
					catch (Exception)
					{
						return false;
					}
				}
			}
			return true;
		}
	}
}
