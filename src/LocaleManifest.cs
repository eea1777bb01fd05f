using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The locales the game offers, read from the asset "Strings/Locales.txt": one locale a line,
/// "KIIsoCode DotNetIsoCode" (e.g. "en_US en-US"), the first line being the default. Without the file
/// the game offers en_US / en-US only.
/// </summary>
public static class LocaleManifest
{
	public const string MANIFEST_PATH = "Strings/Locales.txt";

	private static LocaleRegistry sm_registry;

	public static LocaleRegistry Registry
	{
		get
		{
			if (sm_registry == null) { sm_registry = LocaleRegistry.Load(); }
			return sm_registry;
		}
	}

	public class LocaleRegistry : IEnumerable<LocIsoCode>
	{
		private readonly List<LocIsoCode> m_locales = new List<LocIsoCode>();

		public LocIsoCode Default { get { return m_locales[0]; } }
		public int Count { get { return m_locales.Count; } }

		public LocIsoCode Find(string a_code)
		{
			return m_locales.Find(l => l.Matches(a_code));
		}

		public IEnumerator<LocIsoCode> GetEnumerator()	{ return m_locales.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator()			{ return GetEnumerator(); }

		public static LocaleRegistry Load()
		{
			LocaleRegistry pRegistry = new LocaleRegistry();
			TextAsset pManifest = Resources.Load(MANIFEST_PATH) as TextAsset;
			if (pManifest != null)
			{
				foreach (string sLine in pManifest.text.Split('\n'))
				{
					string[] aCodes = sLine.Trim().Split(new char[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
					if (aCodes.Length >= 2 && !aCodes[0].StartsWith("#"))
					{
						pRegistry.m_locales.Add(new LocIsoCode(aCodes[0], aCodes[1]));
					}
				}
			}
			if (pRegistry.m_locales.Count == 0)
			{
				pRegistry.m_locales.Add(new LocIsoCode("en_US", "en-US"));
			}
			return pRegistry;
		}
	}
}
