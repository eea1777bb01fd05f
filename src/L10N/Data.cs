/*
 * Collects the state of one localization parse: named parameters, option strings keyed by an
 * index, and blocks of alternative texts, while the text itself is built in FinalString with $n$
 * placeholders. AddOptionData records each block against the current index and returns its
 * placeholder number. AssembleFinalString scores each block's alternatives against that index's
 * options, writes the winner through Replace, then converts escaped newlines. Reset clears
 * options, blocks and text but keeps parameters, format and CurrentIndex.
 */
using System;
using System.Collections.Generic;

namespace L10N
{
	public class Data
	{
		private Dictionary<string, Parameter> m_paramList = new Dictionary<string, Parameter>();
		private Dictionary<int, string> m_paramOptions = new Dictionary<int, string>();
		private List<OptionBlock> m_allOptions = new List<OptionBlock>();
		private string m_finalString = string.Empty;

		private Format m_formatData = new Format();

		// Strings start at 1, by preference.
		private int m_currentIndex = 1;

		public Data()
		{}

		public Data( Data a_copy )
		{
			// The copy shares the same parameter, option and block collections with a_copy, so
			// changes through either object are seen by both; text, format and CurrentIndex start
			// from defaults.
			m_paramList = a_copy.m_paramList;
			m_paramOptions = a_copy.m_paramOptions;
			m_allOptions = a_copy.m_allOptions;
		}

		public string FormatFlags
		{
			get
			{
				return m_formatData.flags;
			}
			set
			{
				m_formatData.flags = value;
			}
		}

		public int FormatWidth
		{
			get
			{
				return m_formatData.width;
			}
			set
			{
				m_formatData.width = value;
			}
		}

		public int FormatPrecision
		{
			get
			{
				return m_formatData.precision;
			}
			set
			{
				m_formatData.precision = value;
			}
		}

		public void ClearFormat()
		{
			m_formatData.Reset();
		}

		public string FinalString
		{
			get
			{
				return this.m_finalString;
			}
		}

		//a_arg cannot  be null
		public void AddParameter( string a_key, MadlibArg a_argument )
		{
			Parameter param = new Parameter();
			param.Options = a_argument.GetOptionBlock();
			param.Value = a_argument.Clone();

			if ( m_paramList.ContainsKey( a_key ) )
			{
				m_paramList[ a_key ] = param;
			}
			else
			{
				m_paramList.Add( a_key, param );
			}
		}

		public int AddOptionData( List<OptionData> a_optionList )
		{
			// The block's position in m_allOptions doubles as its placeholder number: the first
			// block returns 0 and fills "$0$".
			int result = m_allOptions.Count;
			OptionBlock option = new OptionBlock(this.CurrentIndex, result, a_optionList);
			m_allOptions.Add(option);
			return result;
		}

		public string GetParameterOptions(int a_key)
		{
			string result = null;
			m_paramOptions.TryGetValue( a_key, out result );
			// Missing or null entries become empty, so the matching in AssembleFinalString can
			// call IndexOf without a null check.
			if ( result == null )
			{
				result = string.Empty;
			}
			return result;
		}

		public void AddParameterOptions( string a_paramOptions )
		{
			// Only the last options string per index is kept.
			if ( m_paramOptions.ContainsKey( this.CurrentIndex ))
			{
				m_paramOptions[ this.CurrentIndex ] = a_paramOptions;
			}
			else
			{
				m_paramOptions.Add( this.CurrentIndex, a_paramOptions );
			}
		}

		public Parameter GetParameter( string a_paramName )
		{
		   Parameter result = null;
		   m_paramList.TryGetValue( a_paramName, out result );
		   return result;
		}

		public void AppendString( string a_text )
		{
			this.m_finalString += a_text;
		}

		public void AssembleFinalString()
		{
			foreach ( OptionBlock block in this.m_allOptions )
			{
				string i_currentOptions = this.GetParameterOptions( block.AssociatedIndex );
				int bestMatchLevel = -1;
				OptionData bestMatchOption = null;
				foreach ( OptionData option in block.Options )
				{
					string optionTags = option.Params;
					int matchLevel = 0;

					// An option with no tags is a fallback, taken only while nothing has scored
					// above zero.
					if ( string.IsNullOrEmpty( optionTags ) && bestMatchLevel <= 0)
					{
						bestMatchLevel = 0;
						bestMatchOption = option;
					}

					for ( int tagIraterator = 0; tagIraterator < optionTags.Length; tagIraterator++ )
					{
						// A '!' negates the next letter: +1 when that letter is absent from the
						// current options and -1 when present; a plain letter scores the reverse.
						bool i_optionModeFlag = (optionTags[tagIraterator] == '!');

						if ( i_optionModeFlag )
						{
							tagIraterator++;
							matchLevel += ( i_currentOptions.IndexOf( optionTags[ tagIraterator ] ) == -1 ) ? 1 : -1;
						}
						else
						{
							matchLevel += ( i_currentOptions.IndexOf( optionTags[ tagIraterator ] ) == -1 ) ? -1 : 1;
						}

						// Checked after every letter, so an option is ranked by its best running
						// total and ties go to the later option; e.g. options "p" and tags "pm"
						// score 1 after 'p', which is kept.
						if ( matchLevel >= 0 && bestMatchLevel <= matchLevel )
						{
							bestMatchLevel = matchLevel;
							bestMatchOption = option;
						}
					}
				}
				// A block with no option reaching zero or more empties its placeholder.
				this.Replace( block.TagIndex, ( bestMatchOption == null ) ? string.Empty : bestMatchOption.Text );
			}

			// Turns escaped "\n" sequences into real newlines, once after all blocks are filled.
			m_finalString = m_finalString.Replace("\\n", "\n");
		}

		public void Replace( int a_optionNumber, string a_optionText )
		{
			string i_tagBuilder = "$" + a_optionNumber.ToString() + "$";
			int finalStringIndex = m_finalString.IndexOf(i_tagBuilder);
			// When empty text would leave two equal whitespace characters around the tag, one is
			// dropped: "a $0$ b" becomes "a b". Only the first occurrence is checked, though every
			// occurrence is replaced.
			if ( finalStringIndex > 0
				&& string.IsNullOrEmpty( a_optionText )
				&& finalStringIndex + i_tagBuilder.Length < m_finalString.Length
				&& char.IsWhiteSpace( m_finalString[ finalStringIndex - 1 ] )
				&& m_finalString[ finalStringIndex - 1 ] == m_finalString[ finalStringIndex + i_tagBuilder.Length ]
				)
			{
				m_finalString = m_finalString.Remove( finalStringIndex + i_tagBuilder.Length, 1 );
			}
			m_finalString = m_finalString.Replace(i_tagBuilder, a_optionText);
		}

		public void ClearParams()
		{
			m_paramList.Clear();
		}

		public void Reset()
		{
			m_paramOptions.Clear();
			m_allOptions.Clear();
			m_finalString = string.Empty;
		}
		public int CurrentIndex
		{
			get
			{
				return this.m_currentIndex;
			}
			set
			{
				this.m_currentIndex = value;
			}
		}
	}

	class OptionBlock
	{
		private List< OptionData > m_optionList;
		/// <summary>
		/// The associated index selects which options string is matched; the tag index is the
		/// placeholder number filled.
		/// </summary>
		private int m_associatedIndex = 1;
		private int m_tagIndex = 1;

		public OptionBlock( int a_index, int a_tag, List< OptionData > a_optionList )
		{
			this.m_optionList = a_optionList;
			this.m_associatedIndex = a_index;
			this.m_tagIndex = a_tag;
		}

		public int TagIndex
		{
			get
			{
				return m_tagIndex;
			}
		}

		public int AssociatedIndex
		{
			get
			{
				return this.m_associatedIndex;
			}
		}

		public List< OptionData > Options
		{
			get
			{
				return this.m_optionList;
			}
		}
	}

	public class OptionData
	{
		private string m_optionText;
		private string m_optionParams;

		public OptionData( string a_optionText, string a_optionParams )
		{
			this.m_optionText = a_optionText;
			this.m_optionParams = a_optionParams;
		}

		public string Text
		{
			get
			{
				return this.m_optionText;
			}
		}

		public string Params
		{
			get
			{
				return this.m_optionParams;
			}
		}
	}
}
