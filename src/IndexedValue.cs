/// <summary>
/// A value that the binary serializer writes as an index (a type ID or a property ID) rather
/// than as plain data; converts to and from the value it holds.
/// </summary>
public class IndexedValue<T>
{
	public T m_Value;

	public IndexedValue()
	{
	}

	public IndexedValue(T a_value)
	{
		m_Value = a_value;
	}

	public static explicit operator IndexedValue<T>(T a_value)
	{
		return new IndexedValue<T>(a_value);
	}

	public static explicit operator T(IndexedValue<T> a_indexedValue)
	{
		return a_indexedValue != null ? a_indexedValue.m_Value : default(T);
	}

	public override string ToString()
	{
		return m_Value != null ? m_Value.ToString() : string.Empty;
	}
}
