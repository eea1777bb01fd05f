/*
 * Pairs a stored MadlibArg with its option string; HasOptions is true only when that string is
 * neither null nor empty.
 */
namespace L10N
{
	public class Parameter
	{
		private string m_options;
		private MadlibArg m_value;

		public Parameter()
		{
		}

		public string Options
		{
			get
			{
				return this.m_options;
			}

			set
			{
				this.m_options = value;
			}
		}

		public bool HasOptions
		{
			get
			{
				return !string.IsNullOrEmpty( this.m_options );
			}
		}

		public MadlibArg Value
		{
			get
			{
				return this.m_value;
			}

			set
			{
				this.m_value = value;
			}
		}
	}
}
