/*
 * Wraps a TinyPG scanner and parser around a Data object: Parse resets the data, evaluates the
 * parse tree against this grammar and returns the trimmed final text. SubParse runs a nested
 * Grammar sharing the parameter collections, only when the text holds a special character and
 * depth is below MaxDepth. Depth 1 can nest to 2 and 3, and at depth 3 the text is just trimmed.
 */
using System;

namespace L10N
{
	public class Grammar
	{
		private TinyPG.Scanner m_scanner = new TinyPG.Scanner();
		private Data m_data;
		private TinyPG.Parser m_parser;
		private readonly int m_depth;

		public Grammar()
		{
			m_data = new Data();
			m_parser = new TinyPG.Parser( m_scanner );
			m_depth = 1;
		}

		private Grammar( Grammar a_copy )
		{
			m_parser = new TinyPG.Parser( m_scanner );
			m_data = new Data( a_copy.m_data );
			m_depth = a_copy.m_depth + 1;
		}

		public Data ParseData
		{
			get
			{
				return this.m_data;
			}
		}

		public string Parse( string a_str )
		{
			m_data.Reset();

			TinyPG.ParseTree parseTree = m_parser.Parse(a_str);
			if (parseTree != null)
			{
				parseTree.Eval(this);
			}

			return m_data.FinalString.Trim();
		}

		public string SubParse( string a_str )
		{
		   string result = a_str;

		   if ((result.IndexOfAny("#$&{}\\%".ToCharArray()) != -1) && (this.Depth < MaxDepth))
		   {
			   Grammar i_grammar = new Grammar( this );
			   result = i_grammar.Parse( result );
		   }
		   else
		   {
			   result = result.Trim();
		   }
	   
		   return result;
		}

		public void ClearParams()
		{
			m_data.ClearParams();
		}

		public void AddMadlibArg( string a_preKey, MadlibArg a_argument )
		{
			// E.g. prefix "item" and token "name" give the key "item_name".
			string i_key = string.IsNullOrEmpty( a_preKey ) ? a_argument.Token : a_preKey + "_" + a_argument.Token;
			this.m_data.AddParameter( i_key, a_argument );
		}

		public int Depth
		{
			get
			{
				return m_depth;
			}
		}

		public static int MaxDepth
		{
			get
			{
				return 3;
			}
		}
	}
}
