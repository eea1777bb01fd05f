using System.Collections.Generic;
using System.Globalization;
using System.Text;
using L10N;

namespace TinyPG
{
	/// <summary>
	/// A node of the madlib parse tree; the token's type names the production, its text the value.
	/// </summary>
	public class ParseNode
	{
		public Token Token;
		public string Text;
		public List<ParseNode> Nodes = new List<ParseNode>();

		public ParseNode(Token a_token, string a_text)
		{
			Token = a_token;
			Text = a_text;
		}

		/// <summary>
		/// Writes this node into the grammar's data: text is appended, a parameter appends its formatted value
		/// and records its options at the current index, an option block appends the "$n$" placeholder its
		/// chosen option replaces when the final string is assembled.
		/// </summary>
		public void EvalNode(Grammar a_grammar)
		{
			Data pData = a_grammar.ParseData;
			switch (Token.Type)
			{
				case TokenType.Start:
					foreach (ParseNode pNode in Nodes) { pNode.EvalNode(a_grammar); }
					pData.AssembleFinalString();
					break;
				case TokenType.Index:
					pData.CurrentIndex = int.Parse(Token.Text, CultureInfo.InvariantCulture);
					break;
				case TokenType.FormatNumber:
					SetFormat(pData, Token.Text);
					break;
				case TokenType.ParamBlock:
				{
					Parameter pParameter = pData.GetParameter(Token.Text);
					if (pParameter != null && pParameter.HasOptions) { pData.AddParameterOptions(pParameter.Options); }
					pData.AppendString(pParameter == null ? "#" + Token.Text + "#" : a_grammar.SubParse(FormatParameter(pData, pParameter)));
					break;
				}
				case TokenType.OptionBlock:
				{
					List<OptionData> aOptions = new List<OptionData>();
					foreach (ParseNode pOption in Nodes)
					{
						aOptions.Add(new OptionData(pOption.EvalText(pData), pOption.Token.Text ?? string.Empty));
					}
					pData.AppendString("$" + pData.AddOptionData(aOptions) + "$");
					break;
				}
				default:
					pData.AppendString(EvalText(pData));
					break;
			}
		}

		/// <summary>
		/// The text of a text node, or of an option's nodes (parameters inside an option are filled in as text).
		/// </summary>
		public string EvalText(Data a_data)
		{
			switch (Token.Type)
			{
				case TokenType.Option:
					StringBuilder pText = new StringBuilder();
					foreach (ParseNode pNode in Nodes) { pText.Append(pNode.EvalText(a_data)); }
					return pText.ToString();
				case TokenType.EscapeTags:
					return Token.Text.Length < 2 ? string.Empty : (Token.Text[1] == 'n' ? "\\n" : Token.Text.Substring(1));
				case TokenType.FormatNumber:
					SetFormat(a_data, Token.Text);
					return string.Empty;
				case TokenType.ParamBlock:
					Parameter pParameter = a_data.GetParameter(Token.Text);
					return pParameter == null ? "#" + Token.Text + "#" : FormatParameter(a_data, pParameter);
				case TokenType.Index:
					return string.Empty;
				default:
					return Token.Text;
			}
		}

		private static string FormatParameter(Data a_data, Parameter a_parameter)
		{
			string sText = a_parameter.Value.Format(a_data.FormatFlags, a_data.FormatWidth, a_data.FormatPrecision);
			a_data.ClearFormat();
			return sText;
		}

		/// <summary>
		/// "%N0%" sets .NET format flags; "%5.1%" sets width 5 and precision 1; "%.0%" the precision only.
		/// </summary>
		private static void SetFormat(Data a_data, string a_format)
		{
			a_data.ClearFormat();
			int nDot = a_format.IndexOf('.');
			string sWidth = nDot >= 0 ? a_format.Substring(0, nDot) : a_format;
			string sPrecision = nDot >= 0 ? a_format.Substring(nDot + 1) : string.Empty;
			int nWidth, nPrecision;
			bool bWidth = sWidth.Length == 0 || int.TryParse(sWidth, NumberStyles.None, CultureInfo.InvariantCulture, out nWidth);
			bool bPrecision = sPrecision.Length == 0 || int.TryParse(sPrecision, NumberStyles.None, CultureInfo.InvariantCulture, out nPrecision);
			if (!bWidth || !bPrecision || a_format.Length == 0)
			{
				a_data.FormatFlags = a_format;
				return;
			}
			if (sWidth.Length > 0) { a_data.FormatWidth = int.Parse(sWidth, CultureInfo.InvariantCulture); }
			if (sPrecision.Length > 0) { a_data.FormatPrecision = int.Parse(sPrecision, CultureInfo.InvariantCulture); }
		}
	}

	/// <summary>
	/// The parse tree of one madlib string; Eval(grammar) writes it into the grammar's data.
	/// </summary>
	public class ParseTree : ParseNode
	{
		public ParseTree() : base(new Token(TokenType._NONE_, string.Empty, 0), "ParseTree")
		{
		}

		public ParseNode CreateNode(Token a_token, string a_text)
		{
			return new ParseNode(a_token, a_text);
		}

		public object Eval(params object[] a_params)
		{
			Grammar pGrammar = a_params.Length > 0 ? a_params[0] as Grammar : null;
			if (pGrammar == null) { return null; }
			foreach (ParseNode pNode in Nodes) { pNode.EvalNode(pGrammar); }
			return pGrammar.ParseData.FinalString;
		}
	}
}
