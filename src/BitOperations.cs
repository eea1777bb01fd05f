using System;

public static class BitOperations
{
	/// <summary>
	/// True when a bit of a_flag is set in a_value; callers pass single-bit flags of [BitEnum]
	/// enums.
	/// </summary>
	public static bool IsSet<T>(T a_value, T a_flag) where T : struct, Enum
	{
		return (Convert.ToInt64(a_value) & Convert.ToInt64(a_flag)) != 0;
	}
}
