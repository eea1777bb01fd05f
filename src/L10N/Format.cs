/*
 * Holds format flags, width and precision; Reset restores the initial empty, -1 and 2.
 */
namespace L10N
{
	public class Format
	{
		public string flags = string.Empty;
		public int width = -1;
		public int precision = 2;

		public Format()
		{
		}

		public void Reset()
		{
			flags = string.Empty;
			width = -1;
			precision = 2;
		}
	}
}
