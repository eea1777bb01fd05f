using System.Collections.Generic;

namespace L10N
{
	/// <summary>
	/// Several argument blocks for one formatted string; give each block its own token.
	/// </summary>
	public class MadlibBlockList : List<MadlibBlock>
	{
	}
}
