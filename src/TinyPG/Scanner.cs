using System.Text;

namespace TinyPG
{
	/// <summary>
	/// A token of the madlib grammar: its type, its text and where it starts.
	/// </summary>
	public class Token
	{
		public TokenType Type;
		public string Text;
		public int StartPos;

		public Token(TokenType a_type, string a_text, int a_startPos)
		{
			Type = a_type;
			Text = a_text;
			StartPos = a_startPos;
		}

		public override string ToString()
		{
			return Type + " '" + Text + "'";
		}
	}

	/// <summary>
	/// Splits a madlib string into tokens:
	/// <code>
	/// #NAME#          PARAMETER            the argument NAME (or BLOCK_NAME)
	/// %N0%  %5.1%     FORMAT               .NET format flags, or width.precision, for the next parameter
	/// &amp;2&amp;             INDEX                the parameter index the next options and option blocks refer to
	/// {  |  }         OPTION_BLOCK_START / OPTION_SET / OPTION_BLOCK_END
	/// [p]  [!s]       OPTION_PARAM_BLOCK TAGS OPTION_PARAM_SEP   the tags an option matches (inside a block)
	/// \x              ESCAPE               the character x as text (\n stays a line break marker)
	/// anything else   NOT_TAGS             text
	/// </code>
	/// Inside an option block '|', ']' and '[' are special too; a control character that starts no
	/// complete token is text (TAGS).
	/// </summary>
	public class Scanner
	{
		public string Input;
		public int Position;

		private const string CONTROL = "#%&{}\\";
		private const string OPTION_CONTROL = "#%&{}\\|[]";

		public Scanner()
		{
		}

		public void Init(string a_input)
		{
			Input = a_input ?? string.Empty;
			Position = 0;
		}

		public Token Peek(bool a_inOption)
		{
			int nSaved = Position;
			Token pToken = Scan(a_inOption);
			Position = nSaved;
			return pToken;
		}

		/// <summary>
		/// The next token; a_inOption when reading the options of a block.
		/// </summary>
		public Token Scan(bool a_inOption)
		{
			int nStart = Position;
			if (Position >= Input.Length) { return new Token(TokenType.EOF, string.Empty, nStart); }
			char c = Input[Position];
			switch (c)
			{
				case '#': return Enclosed('#', TokenType.PARAMETER, IsNameChar);
				case '%': return Enclosed('%', TokenType.FORMAT, ch => ch != '%' && ch != '#' && ch != '{' && ch != '}');
				case '&': return Enclosed('&', TokenType.INDEX, char.IsDigit);
				case '{': Position++; return new Token(TokenType.OPTION_BLOCK_START, "{", nStart);
				case '}': Position++; return new Token(TokenType.OPTION_BLOCK_END, "}", nStart);
				case '\\':
					if (Position + 1 < Input.Length)
					{
						Position += 2;
						return new Token(TokenType.ESCAPE, Input.Substring(nStart, 2), nStart);
					}
					break;
			}
			if (a_inOption)
			{
				if (c == '|') { Position++; return new Token(TokenType.OPTION_SET, "|", nStart); }
				if (c == '[')
				{
					int nEnd = Input.IndexOf(']', Position);
					if (nEnd > Position) { Position++; return new Token(TokenType.OPTION_PARAM_BLOCK, "[", nStart); }
				}
				if (c == ']') { Position++; return new Token(TokenType.OPTION_PARAM_SEP, "]", nStart); }
			}
			if ((a_inOption ? OPTION_CONTROL : CONTROL).IndexOf(c) >= 0)
			{
				Position++;
				return new Token(TokenType.TAGS, c.ToString(), nStart);
			}
			StringBuilder pText = new StringBuilder();
			while (Position < Input.Length && (a_inOption ? OPTION_CONTROL : CONTROL).IndexOf(Input[Position]) < 0)
			{
				pText.Append(Input[Position++]);
			}
			return new Token(TokenType.NOT_TAGS, pText.ToString(), nStart);
		}

		/// <summary>
		/// The tags of an option up to ']' (letters, '!' for "not").
		/// </summary>
		public Token ScanTags()
		{
			int nStart = Position;
			while (Position < Input.Length && Input[Position] != ']') { Position++; }
			return new Token(TokenType.TAGS, Input.Substring(nStart, Position - nStart), nStart);
		}

		private Token Enclosed(char a_close, TokenType a_type, System.Func<char, bool> a_allowed)
		{
			int nStart = Position;
			int i = Position + 1;
			while (i < Input.Length && Input[i] != a_close && a_allowed(Input[i])) { i++; }
			if (i < Input.Length && Input[i] == a_close && (i > nStart + 1 || a_type == TokenType.FORMAT))
			{
				Position = i + 1;
				return new Token(a_type, Input.Substring(nStart + 1, i - nStart - 1), nStart);
			}
			Position++;
			return new Token(TokenType.TAGS, Input[nStart].ToString(), nStart);
		}

		private static bool IsNameChar(char a_char)
		{
			return char.IsLetterOrDigit(a_char) || a_char == '_' || a_char == '.';
		}
	}
}
