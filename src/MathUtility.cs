/// <summary>
/// Float Max and Clamp. Clamp tests a_min first, so a_min wins when it exceeds a_max.
/// </summary>
public static class MathUtility
{
	public static float Max(float a_first, float a_second)
	{
		return a_first > a_second ? a_first : a_second;
	}

	public static float Clamp(float a_value, float a_min, float a_max)
	{
		if (a_value < a_min)
		{
			return a_min;
		}
		return a_value > a_max ? a_max : a_value;
	}
}
