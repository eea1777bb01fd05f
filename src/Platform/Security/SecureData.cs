/*
 * Keeps a value only in encoded form. The value is written to a BinaryBuffer and encoded with the
 * CID key, and every read decodes it again as the type reported by GetDataType. SecureDataT binds
 * that type to its generic argument and exposes it through Data. The concrete Serializable classes
 * give Unity fixed types to serialize, storing only the encoded bytes. SecureRangeAttribute just
 * records a minimum, a maximum and which of them apply.
 */
using System;
using UnityEngine;


namespace Platform.Security {
	[Serializable]
	public abstract class SecureData
	{
		[PropertyFlagsAttribute(PropertyFlags.PF_DEFAULT)]
		[SerializeField]
		protected byte[] m_EncodedData;

		public abstract Type GetDataType();

		protected SecureData()
		{
		}

		public object GetData()
		{
			return Decode(m_EncodedData, GetDataType());
		}

		public void SetData(object a_Data)
		{
			m_EncodedData = Encode(a_Data);
		}

		public static object Decode(byte[] a_EncodedData, Type a_DataType)
		{
			if(a_EncodedData != null && a_EncodedData.Length > 0)
			{
				// Tries the CID key first and falls back to the LOCKBOX key when that gives null,
				// so data encoded under either key decodes.
				byte[] data = Encryption.Decode(a_EncodedData, Encryption.KeyType.CID);
				if(data == null)
				{//fallback
					data = Encryption.Decode(a_EncodedData, Encryption.KeyType.LOCKBOX);
				}
				if(data != null && data.Length > 0)
				{
					BinaryBuffer buffer = new BinaryBuffer(data);
					return buffer.Read(a_DataType);
				}
			}
			// Null or empty input, or failure under both keys, gives null.
			return null;
		}

		public static byte[] Encode(object a_Data)
		{
			if(a_Data != null)
			{
				BinaryBuffer buffer = new BinaryBuffer();	//could pool this
				buffer.Write(a_Data);
				// Rewinds the buffer after writing, before its bytes are taken for encoding.
				buffer.SeekStart();
				return Encryption.Encode(buffer.GetBuffer(false), Encryption.KeyType.CID);
			}
			return null;
		}
	}

	public class SecureDataT<T> : SecureData
	{
		/// <summary>
		/// Starts with default(T) encoded, for example 0 for SecureInt. For SecureString the
		/// default is null, so nothing is stored.
		/// </summary>
		public SecureDataT() : this(default(T))
		{
		}

		public SecureDataT(T a_Data) : base()
		{
			SetData(a_Data);
		}

		public T Data
		{
			// Decodes on every read and encodes on every write; the value is never kept in plain
			// form.
			get { return (T)GetData(); }
			set { SetData(value); }
		}

		public override Type GetDataType()
		{
			return typeof(T);
		}
	}

	[Serializable]
	public class SecureFloat : SecureDataT<float>
	{
		public SecureFloat() : base()
		{
		}

		public SecureFloat(float a_Value) : base(a_Value)
		{
		}
	}

	[Serializable]
	public class SecureInt : SecureDataT<int>
	{
		public SecureInt() : base()
		{
		}

		public SecureInt(int a_Value) : base(a_Value)
		{
		}
	}

	[Serializable]
	public class SecureDecimal : SecureDataT<decimal>
	{ 
		public SecureDecimal() : base()
		{
		}

		public SecureDecimal(decimal a_Value) : base(a_Value)
		{
		}
	}

	[Serializable]
	public class SecureString : SecureDataT<string>
	{
		public SecureString() : base()
		{
		}

		public SecureString(string a_Value) : base(a_Value)
		{
		}
	}


//////////////////////////////////////////////////////////////////////////////////////////////////
//THIS is more for the price tag
// it's in Utility because it's only something that was put in here for convenience.
//I needed a place to put a SecureRange attribute (like the SecureString) bleh
// there's no 'correct' place really... so I put it in a file in Utility that seems like the closest thing to a fit
//
// I could have put this into its own file... but meh
//
//////////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Simple attribute for a range of secure ints or floats
	/// </summary>
	/// <param name="a_min">minimum value of range, inclusive</param>
	/// <param name="a_max">maximum value of range, inclusive</param>
	public class SecureRangeAttribute : PropertyAttribute {
		/// <summary>
		/// Indicate range type
		/// </summary>
		public enum Constraints {
			Both,
			Minimum,
			Maximum,
		};

		/// <summary>
		/// Constraint says which of Min and Max apply. Both bounds are floats, whether the field is
		/// an int or a float.
		/// </summary>
		public SecureRangeAttribute(float a_min, float a_max, Constraints a_constraint=Constraints.Both) {
			Constraint = a_constraint;
			Min = a_min;
			Max = a_max;
		}

		public Constraints Constraint { get; protected set; }
		public float Min { get; protected set; }
		public float Max { get; protected set; }
	}
}
