using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads the string sections a screen needs while it lives, and releases them when it goes;
/// m_localizedDataLoaded once every section has answered.
/// </summary>
public class LocalizationPrecacheBehavior : MonoBehaviour
{
	public List<string>	m_sections = new List<string>();
	public bool			m_localizedDataLoaded = false;

	private int m_pending;
	private readonly List<string> m_loaded = new List<string>();

	void Start()
	{
		m_pending = m_sections.Count;
		m_localizedDataLoaded = m_pending == 0;
		foreach (string sSection in m_sections)
		{
			Singleton<StringTable>.Instance().LoadStringSection(sSection, OnSectionLoaded);
		}
	}

	private void OnSectionLoaded(string a_section, bool a_loaded)
	{
		if (a_loaded) { m_loaded.Add(a_section); }
		m_localizedDataLoaded = --m_pending <= 0;
	}

	void OnDestroy()
	{
		if (!Singleton<StringTable>.HasInstance) { return; }
		foreach (string sSection in m_loaded)
		{
			Singleton<StringTable>.Instance().ReleaseStringSection(sSection);
		}
	}
}
