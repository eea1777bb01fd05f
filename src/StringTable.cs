/*
 * Loads localized strings in named sections from text assets under Strings/, keeps them in a
 * reference-counted table, and answers lookups and formatted strings. LoadStringSection keeps at
 * most one pending load per section name by storing a parser in m_pendingLoads. Later requests
 * join that parser's callback list, and the parser removes itself once it has reported. Each
 * callback served by a successful load adds one reference, and ReleaseStringSection drops the
 * section when its count reaches zero.
 */
using UnityEngine;
using System.Collections.Generic;
using L10N;

public class StringTable : Singleton<StringTable>
{
	public const string STRING_DIRECTORY = "Strings";
	public const string STRING_FILE_EXTENSION = ".txt";
	
	public delegate void StringTableLoadedDelegate( string a_section, bool a_loaded );

	private class StringSection
	{
		Dictionary<string, string> m_sectionStrings = new Dictionary<string, string>();
		string m_name;
		int m_refCount = 0;
		
		public StringSection( string a_name )
		{
			m_name = a_name;
		}

		public string Name { get { return m_name; } }
		public void AddRef()
		{
			++m_refCount;
		}
		
		public bool RemoveRef()
		{
			--m_refCount;
			// Example: two loads give a count of 2; the first release leaves 1 and returns false,
			// and the second leaves 0 and returns true.
			return ( m_refCount <= 0 );
		}

		public Dictionary<string, string> Dict { get { return m_sectionStrings; } }
		
		/// <summary>
		/// Reading a missing key gives an empty string; setting a key already present replaces
		/// its value.
		/// </summary>
		public string this[string a_key] 
		{
			get
			{
				string rString;
				if ( !m_sectionStrings.TryGetValue( a_key, out rString ) )
				{
					rString = string.Empty;
				}
				return rString;
			}
			set 
			{
				m_sectionStrings[a_key] = value;
			}
		}
		
		public string GetString( string a_key, out bool a_found )
		{
			string rString;
			a_found = m_sectionStrings.TryGetValue( a_key, out rString );
			return a_found ? rString : string.Empty;
		}
	}
	
	private class StringParser
	{
		string m_sectionName;
		List<StringTableLoadedDelegate> m_callbacks = new List<StringTableLoadedDelegate>();
		
		public StringParser(  )
		{
		}
		
		public void StartAsyncLoad( string a_sSectionName, StringTableLoadedDelegate a_callback )
		{
			// If the section is already in the table, no asset is read: it gains one reference and
			// the callback is answered at once.
			StringSection section = Singleton<StringTable>.Instance().GetSection( a_sSectionName );
			if ( section == null )
			{
				m_callbacks.Add( a_callback );
				m_sectionName = a_sSectionName;
				string assetPath = STRING_DIRECTORY + "/" + a_sSectionName + STRING_FILE_EXTENSION;
				AssetFactory.Instance().LoadAssetAsync( assetPath, 
					new AssetFactory.LoadDelegate( OnStringsLoaded ) );
			}
			else
			{
				section.AddRef();
				if ( a_callback != null )
				{
					a_callback( a_sSectionName, true );
				}
				// Drops the parser that LoadStringSection registered just before this call.
				Singleton<StringTable>.Instance().RemovePending( a_sSectionName );
			}
		}
		
		public void AddPending( StringTableLoadedDelegate a_callback )
		{
			m_callbacks.Add( a_callback );
		}
		
		public void OnStringsLoaded( object a_stringObject )
		{
			TextAsset stringFile = a_stringObject as TextAsset;
			StringSection loadedSection = Singleton<StringTable>.Instance().GetSection( m_sectionName );
			if ( loadedSection == null && stringFile != null )
			{
				string strings = stringFile.text;
				string[] sections = strings.Split( new char[] {'\n'} );
				string key = string.Empty;
				
				// Process each section
				if ( sections.Length > 0 )
				{
					// Splitting on '\n' leaves a trailing '\r' on each line of a CRLF file, so it
					// is trimmed from the header, keys and values.
					key = sections[0].Trim( new char[] {'\r'} );
					string[] keyTokens = key.Split( new char[] {':'} );
					if ( keyTokens.Length > 1 && m_sectionName == keyTokens[1] )
					{
						loadedSection = new StringSection( m_sectionName );
					}

					// Process Key values if we have a valid section
					if ( loadedSection != null )
					{
						for ( int i=1; i + 2 < sections.Length; i += 3 )
						{
							string k = sections[i].Trim( new char[] {'\r'} );
							string v = sections[i+2].Trim( new char[] {'\r'} );
							
							loadedSection[k] = v;
						}
						if ( !Singleton<StringTable>.Instance().AddStringSection( loadedSection ) )
						{
							// Failed to add since it already exists, so delete our copy
							loadedSection = null;
						}
					}
				}
			}
			
			// Each callback gets the result, and on success each one, even a null entry, adds a
			// reference, so every requester must release once.
			foreach ( StringTableLoadedDelegate callback in m_callbacks )
			{
				if ( callback != null )
				{
					callback( m_sectionName, (loadedSection != null) );
				}
				if ( loadedSection != null )
				{
					loadedSection.AddRef();
				}
			}
			Singleton<StringTable>.Instance().RemovePending( m_sectionName );
		}
	};
	
	Dictionary<string, StringSection> m_stringTable = new Dictionary<string, StringSection>();
	L10N.Grammar m_grammar = new L10N.Grammar();
	
	Dictionary<string, StringParser> m_pendingLoads = new Dictionary<string, StringParser>();
	
	public StringTable() {}
	
	public void Clear()
	{
		// Only loaded sections and their counts are removed; loads still pending stay registered
		// and may add their section afterwards.
		m_stringTable.Clear();
	}
	
	public bool LoadStringSection( string a_sSectionName, StringTableLoadedDelegate a_loadedDelegate )
	{
		StringParser parser;
		// A load for this name is already in flight, so the callback joins it instead of starting
		// a second asset read.
		if ( m_pendingLoads.TryGetValue( a_sSectionName, out parser ) )
		{
			parser.AddPending( a_loadedDelegate );
		}
		else
		{
			parser = new StringParser();
			m_pendingLoads.Add( a_sSectionName, parser );
			parser.StartAsyncLoad( a_sSectionName, a_loadedDelegate );
		}
		// Always true; success or failure arrives only through the callback.
		return true;
	}
	
	public bool ReleaseStringSection( string a_sSectionName )
	{
		StringSection section = null;
		bool ok = false;
		if ( m_stringTable.TryGetValue( a_sSectionName, out section ) )
		{
			// A name that is not loaded returns false and changes nothing.
			if ( section.RemoveRef() )
			{
				m_stringTable.Remove( a_sSectionName );
			}
			ok = true;
		}
		return ok;
	}
	
	public string GetString( STKey a_key )
	{
		bool found;
		return GetString( a_key, out found );
	}
	
	public string GetString( STKey a_key, out bool a_found )
	{
		StringSection section;
		// A missing key in a loaded section gives the name with a leading asterisk, and a section
		// that is not loaded gives the bare name; a_found is false in both cases.
		a_found = m_stringTable.TryGetValue( a_key.Section, out section );
		if ( a_found )
		{
			string result = section.GetString( a_key.Key, out a_found );
			if ( a_found )
			{
				return result;
			}
			else
			{
				return "*" + a_key.Name;
			}
		}
		return a_key.Name;
	}
	
	public string GetStringWithFormat( STKey a_key, L10N.MadlibBlockList a_args )
	{
		return FormatString( GetString(a_key), a_args );
	}
	
	public string GetStringWithFormat( STKey a_key, L10N.MadlibBlock a_args )
	{
		return FormatString( GetString(a_key), a_args );
	}
	
	public string FormatString( string a_formatString, L10N.MadlibBlockList a_args )
	{
		// The grammar is shared by all calls, so earlier parameters are cleared first; each
		// block's token is paired with every argument in its list.
		m_grammar.ClearParams();
		
		if ( a_args != null )
		{
			foreach( L10N.MadlibBlock block in a_args )
			{
				string token = block.GetToken();
				foreach( L10N.MadlibArg arg in block.ArgumentList.Values )
				{
					m_grammar.AddMadlibArg( token, arg );
				}
			}
		}
		return m_grammar.Parse( a_formatString );
	}
	
	public string FormatString( string a_formatString, L10N.MadlibBlock a_args )
	{
		m_grammar.ClearParams();
		
		if ( a_args != null )
		{
			string token = a_args.GetToken();
			foreach( L10N.MadlibArg args in a_args.ArgumentList.Values )
			{
				m_grammar.AddMadlibArg( token, args );
			}
		}
		return m_grammar.Parse( a_formatString );
	}
	
	public string[] GetLoadedStrings()
	{
		List<string> keys = new List<string>(m_stringTable.Keys);
		return keys.ToArray();
	}
	
	private StringSection GetSection( string a_sSectionName )
	{
		StringSection result = null;
		if ( m_stringTable.TryGetValue( a_sSectionName, out result ) )
		{
			return result;
		}
		return null;
	}
	
	private bool AddStringSection( StringSection a_section )
	{
		try
		{
			m_stringTable.Add( a_section.Name, a_section );
		}
		catch ( System.ArgumentException )
		{
			return false;
		}
		return true;
	}
	
	void RemovePending( string a_sSectionName )
	{
		m_pendingLoads.Remove( a_sSectionName );
	}
	
	protected new void Reset()
	{
		Clear();
	}

	public void DumpStringTable()
	{
		int i=0;
		foreach( KeyValuePair<string, StringSection> section in m_stringTable )
		{
			foreach( KeyValuePair<string, string> sss in section.Value.Dict )
			{
				i++;
        	}
    	}
	}	
}
