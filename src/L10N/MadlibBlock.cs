using System;
using System.Collections.Generic;
using System.Globalization;

namespace L10N
{
	/// <summary>
	/// The named arguments of one formatted string. A string names an argument "#TOKEN#", or
	/// "#BLOCKTOKEN_TOKEN#" when the block has a token of its own.
	/// </summary>
	public class MadlibBlock
	{
		private string m_token;
		private Dictionary<string, MadlibArg> m_arguments = new Dictionary<string, MadlibArg>();

		public MadlibBlock()
		{
		}

		public MadlibBlock(string a_token)
		{
			m_token = a_token;
		}

		public string GetToken()
		{
			return m_token;
		}

		public Dictionary<string, MadlibArg> ArgumentList
		{
			get { return m_arguments; }
		}

		/// <summary>
		/// Adds (or replaces) the argument of that token.
		/// </summary>
		public MadlibBlock AddArg<T>(string a_token, T a_value)
		{
			m_arguments[a_token] = new Arg<T>(a_token, a_value);
			return this;
		}

		/// <summary>
		/// A value formatted for a string: numbers take a .NET format ("N0", "F1"...) from the flags, or
		/// the precision when they have a fraction; options "s" (the value is one) or "p" (any other number).
		/// </summary>
		private class Arg<T> : MadlibArg
		{
			private readonly string m_token;
			private readonly T m_value;

			public Arg(string a_token, T a_value)
			{
				m_token = a_token;
				m_value = a_value;
			}

			public string Token { get { return m_token; } }

			public string Format(string a_flags, int a_width = -1, int a_precision = 2)
			{
				object pValue = m_value;
				string sText;
				if (pValue == null)
				{
					sText = string.Empty;
				}
				else if (pValue is IFormattable && !(pValue is Enum))
				{
					IFormattable pNumber = (IFormattable)pValue;
					string sFormat = a_flags;
					if (string.IsNullOrEmpty(sFormat))
					{
						bool bFraction = (pValue is float || pValue is double || pValue is decimal) && Convert.ToDouble(pValue) % 1 != 0;
						sFormat = bFraction ? "F" + Math.Max(a_precision, 0) : null;
					}
					sText = pNumber.ToString(sFormat, CultureInfo.CurrentCulture);
				}
				else
				{
					sText = pValue.ToString();
				}
				return a_width > 0 ? sText.PadLeft(a_width) : sText;
			}

			public MadlibArg Clone()
			{
				return new Arg<T>(m_token, m_value);
			}

			public string GetOptionBlock()
			{
				object pValue = m_value;
				if (pValue == null || pValue is string || pValue is Enum || !(pValue is IConvertible)) { return string.Empty; }
				try { return Convert.ToDouble(pValue, CultureInfo.InvariantCulture) == 1.0 ? "s" : "p"; }
				catch (Exception) { return string.Empty; }
			}
		}
	}
}
