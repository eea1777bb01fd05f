/// <summary>
/// Two values kept together.
/// </summary>
public class Pair<T1, T2>
{
	public T1 First;
	public T2 Second;

	public Pair()
	{
	}

	public Pair(T1 a_first, T2 a_second)
	{
		First = a_first;
		Second = a_second;
	}
}
