using System;
using System.Text;

/// <summary>
/// Growable byte buffer with a read/write position, little- or big-endian numbers, compressed
/// (7-bit) container sizes, and length-prefixed UTF-8 strings. Indices (IndexedValue) are plain
/// 32-bit values, the same as the (uint)0 a serializer writes for a null object.
/// </summary>
/// <remarks>
/// Everything is written on byte boundaries; bit positions are byte positions times 8.
/// </remarks>
public class BinaryBuffer
{
	/// <summary>
	/// Shared table a serializer and its buffer agree on.
	/// </summary>
	public interface IDictionary
	{
	}

	private byte[]		m_data;
	private uint		m_nSize;
	private uint		m_nPosition;
	private uint		m_nCapacity;
	private bool		m_bLittleEndian = true;
	private IDictionary	m_pDictionary;

	/* constructors ***************************************************************************************************/

	public BinaryBuffer() : this(true, 256, null)
	{
	}

	public BinaryBuffer(byte[] a_Data) : this(a_Data, null)
	{
	}

	public BinaryBuffer(byte[] a_Data, IDictionary a_pDictionary)
	{
		m_data = a_Data != null ? (byte[])a_Data.Clone() : new byte[0];
		m_nSize = (uint)m_data.Length;
		m_nCapacity = m_nSize;
		m_pDictionary = a_pDictionary;
	}

	public BinaryBuffer(bool a_bLittleEndian, uint a_nSize, IDictionary a_pDictionary = null)
	{
		m_bLittleEndian = a_bLittleEndian;
		m_nCapacity = a_nSize;
		m_data = new byte[Math.Max(a_nSize, 16u)];
		m_pDictionary = a_pDictionary;
	}

	/* state **********************************************************************************************************/

	public IDictionary GetDictionary()						{ return m_pDictionary; }
	public void SetDictionary(IDictionary a_pDictionary)	{ m_pDictionary = a_pDictionary; }

	public uint GetSize()			{ return m_nSize; }
	public uint GetPosition()		{ return m_nPosition; }
	public uint GetBitPosition()	{ return m_nPosition * 8; }
	public uint GetBitSize()		{ return m_nSize * 8; }
	public byte[] GetInternalBuffer()	{ return m_data; }

	/// <summary>
	/// Room left before the size the buffer was made for.
	/// </summary>
	public uint GetAvailable()		{ return m_nCapacity > m_nSize ? m_nCapacity - m_nSize : 0; }

	public bool CanRead(uint a_nBytes)	{ return m_nPosition + a_nBytes <= m_nSize; }

	public void Clear()				{ m_nSize = 0; m_nPosition = 0; }
	public void SeekStart()			{ m_nPosition = 0; }
	public void SeekEnd()			{ m_nPosition = m_nSize; }
	public void Seek(uint a_nPosition)		{ m_nPosition = a_nPosition; }
	public void SeekBit(uint a_nBitPosition)	{ m_nPosition = a_nBitPosition / 8; }

	/// <summary>
	/// The bytes from the start (false) or from the current position (true) to the end of the data.
	/// </summary>
	public byte[] GetBuffer(bool a_bFromPosition)
	{
		uint nStart = a_bFromPosition ? Math.Min(m_nPosition, m_nSize) : 0;
		byte[] aResult = new byte[m_nSize - nStart];
		Array.Copy(m_data, nStart, aResult, 0, aResult.Length);
		return aResult;
	}

	/// <summary>
	/// Drops the bytes before the position, which becomes 0.
	/// </summary>
	public void Trim()
	{
		uint nStart = Math.Min(m_nPosition, m_nSize);
		Array.Copy(m_data, nStart, m_data, 0, m_nSize - nStart);
		m_nSize -= nStart;
		m_nPosition = 0;
	}

	/* raw bytes ******************************************************************************************************/

	private void Reserve(uint a_nBytes)
	{
		uint nNeeded = m_nPosition + a_nBytes;
		if (nNeeded > m_data.Length)
		{
			byte[] aData = new byte[Math.Max(nNeeded, (uint)m_data.Length * 2)];
			Array.Copy(m_data, aData, m_nSize);
			m_data = aData;
		}
	}

	private void Advance(uint a_nBytes)
	{
		m_nPosition += a_nBytes;
		if (m_nPosition > m_nSize) { m_nSize = m_nPosition; }
	}

	public void WriteBytes(byte[] a_Data)
	{
		WriteBytes(a_Data, a_Data != null ? a_Data.Length : 0);
	}

	public void WriteBytes(byte[] a_Data, int a_nCount)
	{
		if (a_Data == null || a_nCount <= 0) { return; }
		Reserve((uint)a_nCount);
		Array.Copy(a_Data, 0, m_data, m_nPosition, a_nCount);
		Advance((uint)a_nCount);
	}

	/// <summary>
	/// Appends all the data of another buffer.
	/// </summary>
	public void WriteBinary(BinaryBuffer a_Buffer)
	{
		WriteBytes(a_Buffer.m_data, (int)a_Buffer.m_nSize);
	}

	public byte[] ReadBytes(uint a_nCount)
	{
		if (!CanRead(a_nCount)) { throw new Exception("BinaryBuffer - read past the end of the buffer"); }
		byte[] aResult = new byte[a_nCount];
		Array.Copy(m_data, m_nPosition, aResult, 0, a_nCount);
		m_nPosition += a_nCount;
		return aResult;
	}

	private void WriteOrdered(byte[] a_aBytes)
	{
		// BitConverter gives the machine's order; it is flipped when it differs from the buffer's.
		if (BitConverter.IsLittleEndian != m_bLittleEndian) { Array.Reverse(a_aBytes); }
		WriteBytes(a_aBytes);
	}

	private byte[] ReadOrdered(uint a_nCount)
	{
		byte[] aBytes = ReadBytes(a_nCount);
		if (BitConverter.IsLittleEndian != m_bLittleEndian) { Array.Reverse(aBytes); }
		return aBytes;
	}

	/* typed writes ***************************************************************************************************/

	public void Write(byte a_nValue)	{ WriteBytes(new byte[] { a_nValue }); }
	public void Write(sbyte a_nValue)	{ Write((byte)a_nValue); }
	public void Write(bool a_bValue)	{ Write((byte)(a_bValue ? 1 : 0)); }
	public void Write(short a_nValue)	{ WriteOrdered(BitConverter.GetBytes(a_nValue)); }
	public void Write(ushort a_nValue)	{ WriteOrdered(BitConverter.GetBytes(a_nValue)); }
	public void Write(int a_nValue)		{ WriteOrdered(BitConverter.GetBytes(a_nValue)); }
	public void Write(uint a_nValue)	{ WriteOrdered(BitConverter.GetBytes(a_nValue)); }
	public void Write(long a_nValue)	{ WriteOrdered(BitConverter.GetBytes(a_nValue)); }
	public void Write(ulong a_nValue)	{ WriteOrdered(BitConverter.GetBytes(a_nValue)); }
	public void Write(float a_fValue)	{ WriteOrdered(BitConverter.GetBytes(a_fValue)); }
	public void Write(double a_fValue)	{ WriteOrdered(BitConverter.GetBytes(a_fValue)); }

	/// <summary>
	/// Writes a value of a type the buffer knows (numbers, bool, char, string, decimal, DateTime, compressed
	/// indices, IBinarySaveLoad); false for anything else, which the caller then writes itself.
	/// </summary>
	public bool Write(object a_pData)
	{
		switch (a_pData)
		{
			case null:			return false;
			case byte v:		Write(v); return true;
			case sbyte v:		Write(v); return true;
			case bool v:		Write(v); return true;
			case short v:		Write(v); return true;
			case ushort v:		Write(v); return true;
			case int v:			Write(v); return true;
			case uint v:		Write(v); return true;
			case long v:		Write(v); return true;
			case ulong v:		Write(v); return true;
			case float v:		Write(v); return true;
			case double v:		Write(v); return true;
			case char v:		Write((ushort)v); return true;
			case string v:		WriteBinaryString(v); return true;
			case DateTime v:	Write(v.Ticks); return true;
			case decimal v:
				foreach (int nPart in decimal.GetBits(v)) { Write(nPart); }
				return true;
			case IndexedValue<uint> v:	Write((uint)v); return true;
		}
		IBinarySaveLoad pSaveLoad = a_pData as IBinarySaveLoad;
		if (pSaveLoad != null)
		{
			pSaveLoad.Save(this);
			return true;
		}
		return false;
	}

	public void WriteContainerSize(uint a_nSize)	{ WriteCompressed(a_nSize); }

	public void WriteBinaryString(string a_sValue)
	{
		byte[] aBytes = Encoding.UTF8.GetBytes(a_sValue ?? string.Empty);
		WriteCompressed((uint)aBytes.Length);
		WriteBytes(aBytes);
	}

	private void WriteCompressed(uint a_nValue)
	{
		while (a_nValue >= 0x80)
		{
			Write((byte)(a_nValue | 0x80));
			a_nValue >>= 7;
		}
		Write((byte)a_nValue);
	}

	/* typed reads ****************************************************************************************************/

	public byte ReadByte()			{ return ReadBytes(1)[0]; }
	public bool ReadBool()			{ return ReadByte() != 0; }
	public short ReadInt16()		{ return BitConverter.ToInt16(ReadOrdered(2), 0); }
	public ushort ReadUInt16()		{ return BitConverter.ToUInt16(ReadOrdered(2), 0); }
	public int ReadInt32()			{ return BitConverter.ToInt32(ReadOrdered(4), 0); }
	public uint ReadUInt32()		{ return BitConverter.ToUInt32(ReadOrdered(4), 0); }
	public long ReadInt64()			{ return BitConverter.ToInt64(ReadOrdered(8), 0); }
	public ulong ReadUInt64()		{ return BitConverter.ToUInt64(ReadOrdered(8), 0); }
	public float ReadFloat()		{ return BitConverter.ToSingle(ReadOrdered(4), 0); }
	public double ReadDouble()		{ return BitConverter.ToDouble(ReadOrdered(8), 0); }

	public uint ReadContainerSize()	{ return ReadCompressed(); }

	public string ReadBinaryString()
	{
		return Encoding.UTF8.GetString(ReadBytes(ReadCompressed()));
	}

	private uint ReadCompressed()
	{
		uint nValue = 0;
		for (int nShift = 0; nShift < 35; nShift += 7)
		{
			byte nByte = ReadByte();
			nValue |= (uint)(nByte & 0x7f) << nShift;
			if ((nByte & 0x80) == 0) { return nValue; }
		}
		throw new Exception("BinaryBuffer - bad compressed value");
	}

	public object Read(Type a_pType)
	{
		return Read(a_pType, false);
	}

	/// <summary>
	/// Reads a value written by Write(object); null for a type the buffer does not know. Strings are UTF-8
	/// whether or not they are flagged wide.
	/// </summary>
	public object Read(Type a_pType, bool a_bWideString)
	{
		if (a_pType == typeof(byte))		{ return ReadByte(); }
		if (a_pType == typeof(sbyte))		{ return (sbyte)ReadByte(); }
		if (a_pType == typeof(bool))		{ return ReadBool(); }
		if (a_pType == typeof(short))		{ return ReadInt16(); }
		if (a_pType == typeof(ushort))		{ return ReadUInt16(); }
		if (a_pType == typeof(int))			{ return ReadInt32(); }
		if (a_pType == typeof(uint))		{ return ReadUInt32(); }
		if (a_pType == typeof(long))		{ return ReadInt64(); }
		if (a_pType == typeof(ulong))		{ return ReadUInt64(); }
		if (a_pType == typeof(float))		{ return ReadFloat(); }
		if (a_pType == typeof(double))		{ return ReadDouble(); }
		if (a_pType == typeof(char))		{ return (char)ReadUInt16(); }
		if (a_pType == typeof(string))		{ return ReadBinaryString(); }
		if (a_pType == typeof(DateTime))	{ return new DateTime(ReadInt64()); }
		if (a_pType == typeof(decimal))
		{
			return new decimal(new int[] { ReadInt32(), ReadInt32(), ReadInt32(), ReadInt32() });
		}
		if (a_pType == typeof(IndexedValue<uint>))	{ return new IndexedValue<uint>(ReadUInt32()); }
		if (typeof(IBinarySaveLoad).IsAssignableFrom(a_pType) && !a_pType.IsAbstract)
		{
			IBinarySaveLoad pObject = (IBinarySaveLoad)Activator.CreateInstance(a_pType, true);
			return pObject.Load(this);
		}
		return null;
	}
}
