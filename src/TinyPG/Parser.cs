/*
 * Turns the scanner's token stream into a ParseTree whose Start node holds one node per top-level
 * token or option block. Parse reads tokens outside blocks, and on a '{' it hands over to
 * ParseOptionBlock, which reads up to the closing '}'. A block that never closes yields null, so
 * Parse rewinds the scanner and keeps the brace as text. TextNode maps each scanner token type to
 * the node type the tree uses.
 */
using System.Collections.Generic;

namespace TinyPG
{
	/// <summary>
	/// Builds the parse tree of a madlib string:
	/// <code>
	/// Start        -> Top* EOF
	/// Top          -> Index | OptionBlock | ParamBlock | FormatNumber | EscapeTags | BasicText | TagsAsText
	/// OptionBlock  -> '{' Option ('|' Option)* '}'
	/// Option       -> ('[' TAGS ']')? (ParamBlock | FormatNumber | EscapeTags | BasicText | TagsAsText)*
	/// </code>
	/// A '{' without its '}' is read as text, so any string parses.
	/// </summary>
	public class Parser
	{
		private Scanner m_scanner;

		public Parser(Scanner a_scanner)
		{
			m_scanner = a_scanner;
		}

		public ParseTree Parse(string a_input)
		{
			m_scanner.Init(a_input);
			ParseTree pTree = new ParseTree();
			ParseNode pStart = pTree.CreateNode(new Token(TokenType.Start, "Start", 0), "Start");
			pTree.Nodes.Add(pStart);
			while (true)
			{
				Token pToken = m_scanner.Scan(false);
				if (pToken.Type == TokenType.EOF) { break; }
				if (pToken.Type == TokenType.OPTION_BLOCK_START)
				{
					// This is remembered so that a failed block can be scanned again from just
					// after the brace. Its contents then come back as ordinary top-level tokens.
					int nAfterBrace = m_scanner.Position;
					ParseNode pBlock = ParseOptionBlock(pTree, pToken);
					if (pBlock != null)
					{
						pStart.Nodes.Add(pBlock);
						continue;
					}
					m_scanner.Position = nAfterBrace;
					// The lone '{' becomes a TagsAsText node, because TAGS falls to TextNode's
					// default case.
					pToken = new Token(TokenType.TAGS, "{", pToken.StartPos);
				}
				pStart.Nodes.Add(TextNode(pTree, pToken));
			}
			return pTree;
		}

		private ParseNode ParseOptionBlock(ParseTree a_tree, Token a_start)
		{
			ParseNode pBlock = a_tree.CreateNode(new Token(TokenType.OptionBlock, "{", a_start.StartPos), "OptionBlock");
			ParseNode pOption = NewOption(a_tree);
			pBlock.Nodes.Add(pOption);
			bool bOptionStart = true;
			while (true)
			{
				Token pToken = m_scanner.Scan(true);
				switch (pToken.Type)
				{
					// Reaching the end, or a nested '{', abandons the whole block. For example,
					// '{a{b}' turns the first brace into text, then 'a' is read at the top level,
					// and '{b}' parses as a block.
					case TokenType.EOF:
					case TokenType.OPTION_BLOCK_START:
						return null;
					case TokenType.OPTION_BLOCK_END:
						return pBlock;
					case TokenType.OPTION_SET:
						pOption = NewOption(a_tree);
						pBlock.Nodes.Add(pOption);
						bOptionStart = true;
						continue;
					case TokenType.OPTION_PARAM_BLOCK:
						// Only a '[' in an option's first position is its tag list. ScanTags
						// stores the tags as the Option node's token text, and the next Scan(true)
						// discards the following token, which the grammar makes the ']'.
						if (bOptionStart)
						{
							pOption.Token.Text = m_scanner.ScanTags().Text;
							m_scanner.Scan(true);
							bOptionStart = false;
							continue;
						}
						// A '[' anywhere later in an option stays as text, through TextNode's
						// TagsAsText default.
						pToken.Type = TokenType.TAGS;
						break;
				}
				// Any content closes the option's leading position, so a later '[' is no longer
				// read as tags.
				bOptionStart = false;
				pOption.Nodes.Add(TextNode(a_tree, pToken));
			}
		}

		private static ParseNode NewOption(ParseTree a_tree)
		{
			return a_tree.CreateNode(new Token(TokenType.Option, string.Empty, 0), "Option");
		}

		private static ParseNode TextNode(ParseTree a_tree, Token a_token)
		{
			switch (a_token.Type)
			{
				case TokenType.INDEX:		return a_tree.CreateNode(new Token(TokenType.Index, a_token.Text, a_token.StartPos), "Index");
				case TokenType.PARAMETER:	return a_tree.CreateNode(new Token(TokenType.ParamBlock, a_token.Text, a_token.StartPos), "ParamBlock");
				case TokenType.FORMAT:		return a_tree.CreateNode(new Token(TokenType.FormatNumber, a_token.Text, a_token.StartPos), "FormatNumber");
				case TokenType.ESCAPE:		return a_tree.CreateNode(new Token(TokenType.EscapeTags, a_token.Text, a_token.StartPos), "EscapeTags");
				case TokenType.NOT_TAGS:	return a_tree.CreateNode(new Token(TokenType.BasicText, a_token.Text, a_token.StartPos), "BasicText");
				default:					return a_tree.CreateNode(new Token(TokenType.TagsAsText, a_token.Text, a_token.StartPos), "TagsAsText");
			}
		}
	}
}
