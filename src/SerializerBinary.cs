/*
 * Converts an object graph to a bit-positioned BinaryBuffer and back, using the property lists and
 * type IDs inherited from Serializer. Save clears the buffer and can write the option word first.
 * SaveObject then writes a type ID followed by each selected field through SaveProperty, which
 * recurses into arrays, lists and nested classes; Load mirrors this through LoadObject,
 * PreLoadObject and LoadProperty. In versionable mode each object and property is framed by
 * back-patched bit sizes and a property ID, so a reader can skip properties it does not know.
 * Otherwise fields follow list order with no framing, so the writer and the reader must use the
 * same versionable flag, options, flags and property lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Platform.Security;


public class SerializerBinary : Serializer
{
	// External Class Enums
	public enum Options
	{
		/// <summary>
		/// When set, Save writes m_nOptions as an int at the start of the buffer, and Load replaces
		/// its own options with that stored word. The reader must have this bit set itself, or it
		/// reads the header as the object's type ID.
		/// </summary>
		BIO_ENCODE_OPTIONS					= 0x1,
		BIO_COMPRESSED_INDEX				= 0x2,
		/// <summary>
		/// When set, enums are stored by name and parsed back by name. Reordering or renumbering
		/// members keeps old data readable, but renaming or removing a stored member makes loading
		/// throw. When clear, the value is stored as an Int32.
		/// </summary>
		BIO_VERSIONED_ENUM					= 0x4,
		BIO_ZLIB_COMPRESS					= 0x8,

		/// <summary>
		/// Presets are bit unions: DEFAULT is 0x2, ROBUST is 0x1|0x4 = 5 and CURRENT is 0x1|0x2|0x4
		/// = 7, so only ROBUST and CURRENT write the options header.
		/// </summary>
		DEFAULT_BIO							= BIO_COMPRESSED_INDEX,
		COMPACT_BIO							= BIO_COMPRESSED_INDEX|BIO_ZLIB_COMPRESS,
		ROBUST_BIO							= BIO_ENCODE_OPTIONS|BIO_VERSIONED_ENUM,
		CURRENT_BIO							= BIO_ENCODE_OPTIONS|BIO_COMPRESSED_INDEX|BIO_VERSIONED_ENUM,

		BIO_DEFAULT							= DEFAULT_BIO,
		BIO_CURRENT							= CURRENT_BIO,
	};
	
	// External Constants
	public static bool LITTLE_ENDIAN		= true;
	/// <summary>
	/// Read only when a constructor creates its own buffer, so changing it affects only serializers
	/// constructed afterwards.
	/// </summary>
	public static uint MAX_BINARY_SIZE		= (32*1024);		// max 32k binaries

	// External Overrides
	public override byte[] GetData()
	{
		// Rewinds before handing out the bytes, so a following Load on this same buffer starts
		// reading at the header.
		m_Buffer.SeekStart();
		return m_Buffer.GetBuffer(false);
	}

	public override void SetData(
		byte[] a_Data
		)
	{
		// Encrypted input is decoded first. The buffer is then replaced by one wrapping these
		// bytes with the current dictionary, while the options and the versionable flag stay
		// unchanged.
		if(SecureFile.IsEncrypted(a_Data))
		{
			a_Data = SecureFile.Decode(a_Data);
		}

		m_Buffer = new BinaryBuffer(a_Data,m_pDictionary);
	}

	public override void Save(
		System.Object a_pObject,
		PropertyFlags a_nFlags
		)
	{
		// Clearing first means each Save produces a single root object rather than appending to
		// earlier output.
		m_Buffer.Clear();

		// write the io options at the top of the buffer
		if( ((int)m_nOptions&(int)Options.BIO_ENCODE_OPTIONS) != 0 )
		{
			m_Buffer.Write(m_nOptions);
		}

		// save the object
		SaveObject(a_pObject,a_nFlags);

		// if ZLIB_COMPRESS

		if( ((int)m_nOptions&(int)Options.BIO_ZLIB_COMPRESS) != 0 )
		{
			throw new Exception("BIO_ZLIB_COMPRESS option not currently supported!");
		}
	}

	public override System.Object Load(
		PropertyFlags a_nFlags
		)
	{
		// if ENCODE_OPTS
		if( ((int)m_nOptions&(int)Options.BIO_ENCODE_OPTIONS) != 0 )
		{
			// The stored word overwrites the current options, so the writer's BIO_VERSIONED_ENUM
			// choice controls how enums are read from here on.
			m_nOptions = m_Buffer.ReadInt32();
		}

		// if ZLIB_COMPRESS

		if( ((int)m_nOptions&(int)Options.BIO_ZLIB_COMPRESS) != 0 )
		{
			throw new Exception("BIO_ZLIB_COMPRESS option not currently supported!");
		}

		return LoadObject(a_nFlags);
	}


	public SerializerBinary()
	{
		// m_pDictionary is still null at this point, and the field initializers leave the
		// serializer non-versionable with DEFAULT_BIO.
		m_Buffer = new BinaryBuffer(LITTLE_ENDIAN,MAX_BINARY_SIZE,m_pDictionary);
	}
	public SerializerBinary(
		BinaryBuffer.IDictionary a_pDictionary	= null
		)
	{
		m_pDictionary = a_pDictionary;
		m_Buffer = new BinaryBuffer(LITTLE_ENDIAN,MAX_BINARY_SIZE,m_pDictionary);
	}

	public SerializerBinary(
		bool a_bVersionable,
		BinaryBuffer.IDictionary a_pDictionary = null
		)
	{
		m_pDictionary = a_pDictionary;
		m_Buffer = new BinaryBuffer(LITTLE_ENDIAN,MAX_BINARY_SIZE,m_pDictionary);

		m_bVersionable = a_bVersionable;
		m_nOptions = (int)Options.DEFAULT_BIO;
	}
	public SerializerBinary(
		bool a_bVersionable,
		int a_nOptions,
		BinaryBuffer.IDictionary a_pDictionary = null
		)
	{
		m_pDictionary = a_pDictionary;
		m_Buffer = new BinaryBuffer(LITTLE_ENDIAN,MAX_BINARY_SIZE,m_pDictionary);

		m_bVersionable = a_bVersionable;
		m_nOptions = a_nOptions;
	}

	public SerializerBinary(
		BinaryBuffer a_Buffer,
		bool a_bVersionable,
		int a_nOptions = (int)Options.BIO_DEFAULT
		)
	{
		// Takes the dictionary from the supplied buffer and sets it back on that buffer, so the
		// serializer and the buffer share one dictionary.
		m_pDictionary = a_Buffer.GetDictionary();
		m_Buffer = a_Buffer;
		m_Buffer.SetDictionary(m_pDictionary);

		m_bVersionable = a_bVersionable;
		m_nOptions = a_nOptions;
	}

	public SerializerBinary(
		BinaryBuffer a_Buffer
		)
	{
		m_pDictionary = a_Buffer.GetDictionary();
		m_Buffer = a_Buffer;
		m_Buffer.SetDictionary(m_pDictionary);

		m_bVersionable = false;
		m_nOptions = (int)Options.DEFAULT_BIO;
	}

	// External Queries
	public bool IsVersionable()
	{
		return m_bVersionable;
	}

	public int GetOptions()
	{
		return m_nOptions;
	}

	public BinaryBuffer.IDictionary GetDictionary()
	{
		return m_pDictionary;
	}

	public void SetDictionary(
		BinaryBuffer.IDictionary a_pDictionary
		)
	{
		m_pDictionary = a_pDictionary;
		// Updates both the field and the buffer, keeping them on the same dictionary.
		m_Buffer.SetDictionary(m_pDictionary);
	}

	public BinaryBuffer GetBuffer()
	{
		return m_Buffer;
	}

	// External Operations
	public void SetVersionable(
		bool a_bVersionable
		)
	{
		m_bVersionable = a_bVersionable;
	}
	
	public void SetOptions(
		int a_nOptions
		)
	{
		m_nOptions = a_nOptions;
	}

	public void SetBuffer(
		BinaryBuffer a_Buffer
		)
	{
		// Only the buffer is swapped; m_pDictionary keeps its previous value.
		m_Buffer = a_Buffer;
	}
	
	public void Clear()
	{
		m_Buffer.Clear();
	}

	// virtual Internal Operations
	virtual protected void PreSaveObject(
		System.Object a_pObject,
		PropertyFlags a_nFlags
		)
	{
		// The type ID is taken from the object's type after ResolveParent. PreLoadObject treats an
		// ID of 0 as a null object.
		if(a_pObject != null)
		{
			IndexedValue<uint> nTypeID = (IndexedValue<uint>)GetTypeID(a_pObject.GetType().ResolveParent());
			m_Buffer.Write( (System.Object)nTypeID );
		}else
		{
			m_Buffer.Write( (uint)0 );
		}
	}

	virtual protected void SaveObject(
		System.Object a_pObject,
		PropertyFlags a_nFlags
		)
	{
		// The type ID is written even for null, so every object slot has at least that header.
		// OnPreSave and OnPostSave are looked up by name and bracket the field writes.
		PreSaveObject(a_pObject,a_nFlags);

		if(a_pObject != null)
		{
			InvokeObjectFunction(a_pObject,"OnPreSave");

			System.Type pType = a_pObject.GetType();

			PropertyList pList = GetPropertyList(pType);

			if(pList == null)
			{
				throw new Exception( String.Format("null PropertyList on type {0}",pType.Name) );
			}

			if(m_bVersionable)
			{
				// Versionable layout: a 4-byte object-size slot is reserved here and filled in
				// once all properties are written. Each property gets its own size slot, then its
				// ID, then its value.
				uint nObjectSize = m_Buffer.GetBitPosition(); // save obj pointer
				m_Buffer.Seek(m_Buffer.GetPosition()+(uint)sizeof(uint));

				foreach(Property pProperty in pList.m_Properties)
				{
					// A property is kept only if it has every bit in a_nFlags, so with a_nFlags of
					// zero every non-deprecated property is written.
					if( ((pProperty.m_eFlags&a_nFlags) != a_nFlags) )
					{
						continue;
					}

					if( ((pProperty.m_eFlags&PropertyFlags.PF_DEPRECATED) != 0) )
					{
						continue;
					}

					// The property-size slot is reserved before the ID, so the size written later
					// covers the slot, the ID and the value.
					uint nPropertySize = m_Buffer.GetBitPosition(); // save prop size pointer
					m_Buffer.Seek(m_Buffer.GetPosition()+(uint)sizeof(uint));

					IndexedValue<uint> nPID = new IndexedValue<uint>(pProperty.m_nID);
					m_Buffer.Write( (System.Object)nPID ); // write the property id

					FieldInfo pField = pProperty.m_pField;

					SaveProperty(a_pObject,pField.Name,pField.FieldType,pField.GetValue(a_pObject),a_nFlags);

					uint nStorage = m_Buffer.GetBitPosition();
					m_Buffer.SeekBit(nPropertySize);
					// Sizes are bit distances from the start of the slot. For example, a slot at
					// bit 96 whose value ends at bit 160 stores 64.
					m_Buffer.Write( nStorage - nPropertySize ); // write the actual property size
					m_Buffer.SeekBit(nStorage);
				}

				// For example, if the object slot began at bit 32 and the properties end at bit
				// 400, the slot gets 368. LoadObject adds that to the same starting bit to find
				// the object's end.
				uint nTotalSize = m_Buffer.GetBitPosition();
				m_Buffer.SeekBit(nObjectSize);
				m_Buffer.Write( nTotalSize - nObjectSize ); // write the actual object size (which includes 4 bytes for object size)
				m_Buffer.SeekBit(nTotalSize);
			}
			else
			{
				// Unframed: each value follows the previous one in list order, with no IDs or
				// sizes, so the reader must filter and order properties identically.
				foreach(Property pProperty in pList.m_Properties)
				{
					if( ((pProperty.m_eFlags&a_nFlags) != a_nFlags) )
					{
						continue;
					}

					if( ((pProperty.m_eFlags&PropertyFlags.PF_DEPRECATED) != 0) )
					{
						continue;
					}

					FieldInfo pField = pProperty.m_pField;

					SaveProperty(a_pObject,pField.Name,pField.FieldType,pField.GetValue(a_pObject),a_nFlags);
				}
			}

			InvokeObjectFunction(a_pObject,"OnPostSave");
		}
	}

	virtual protected void SaveProperty(
		System.Object a_pObject,
		string a_sPropertyName,
		System.Type a_pType,
		System.Object a_pData,
		PropertyFlags a_nFlags
		)
	{
		if(a_pData == null)
		{
			// A null string is written as empty, and null arrays and assets write their own empty
			// markers below. Other null values are replaced with a default instance so something of
			// the field's type is still written. This throws for types without a public
			// parameterless constructor.
			if(a_pType == typeof(string))
			{
				a_pData = String.Empty;
			}
			else if(!a_pType.IsArray && !typeof(UnityEngine.Object).IsAssignableFrom(a_pType))
			{
				a_pData = Activator.CreateInstance(a_pType); // ok, so just create what we can
			}
		}

		// try general BinaryBuffer.Write
		if( a_pData == null || !m_Buffer.Write(a_pData) )
		{
			///////////////////////////////////////////////
			// if its an array
			///////////////////////////////////////////////
			if(a_pType.IsArray)
			{
				// The element count comes first, then each element is recursed into, so nested
				// arrays and lists stay self-delimiting.
				if(a_pData != null)
				{
					Array pData = (Array)a_pData;
					m_Buffer.WriteContainerSize( (uint)pData.Length );
					foreach(System.Object pValue in pData)
					{
						// Elements use their runtime type when non-null, so a subclass instance is
						// saved by its own path. A null element falls back to the declared element
						// type.
						SaveProperty(a_pObject,a_sPropertyName,(pValue != null) ? pValue.GetType() : a_pType.GetElementType(),pValue,a_nFlags);
					}
				}else
				{
					// A null array is saved as count zero, and LoadProperty reads that back as an
					// empty array, not null.
					m_Buffer.WriteContainerSize( 0 );
				}
			}
			
			///////////////////////////////////////////////
			// else if its an IList
			///////////////////////////////////////////////
			else if(a_pData is IList)
			{
				// A null list field arrives here as the empty instance created above, so it is
				// saved with count zero.
				IList pData = (IList)a_pData;
				m_Buffer.WriteContainerSize( (uint)pData.Count );
				foreach(System.Object pValue in pData)
				{
					SaveProperty(a_pObject,a_sPropertyName,(pValue != null) ? pValue.GetType() : GetContainedType(a_pType),pValue,a_nFlags);
				}
			}
			
			///////////////////////////////////////////////
			// else if its an enum
			///////////////////////////////////////////////
			else if(a_pType.IsEnum)
			{
				// if support BIO_VERSIONED_ENUM
				if( ( (m_nOptions&(int)Options.BIO_VERSIONED_ENUM) != 0 ) )
				{
					// The name from ToString is stored as the enum's text.
					m_Buffer.WriteBinaryString(a_pData.ToString());
				}else
				{
					m_Buffer.Write((int)a_pData);
				}
			}
			
			///////////////////////////////////////////////
			// else if its a unity asset
			///////////////////////////////////////////////
			else if(a_pType == typeof(UnityEngine.GameObject) ||
					a_pType == typeof(UnityEngine.AudioClip) ||
					a_pType == typeof(UnityEngine.AnimationClip) ||
					a_pType == typeof(UnityEngine.Font) ||
					a_pType == typeof(UnityEngine.Material) ||
					a_pType == typeof(UnityEngine.Mesh) ||
					a_pType == typeof(UnityEngine.ScriptableObject) ||
					a_pType == typeof(UnityEngine.Shader) ||
					a_pType == typeof(UnityEngine.TerrainData) ||
					a_pType == typeof(UnityEngine.TextAsset) ||
					a_pType == typeof(UnityEngine.Texture)
					)
			{
				// Types are matched exactly, so a field declared as a subclass of these (for
				// example Texture2D) does not take this branch. The null test uses
				// UnityEngine.Object's equality, which also treats destroyed objects as null.
				UnityEngine.Object pObject = (UnityEngine.Object)a_pData;
				if(pObject != null)
				{
					// Stores the AssetFactory ID looked up by the object's name, while 0 marks no
					// asset; LoadProperty reverses this with LoadAssetByID.
					int nID = AssetFactory.Instance().FindIDByObjectName(pObject.name,false);
					m_Buffer.Write(nID);
				}else
				{
					m_Buffer.Write(0);
				}
			}
			
			///////////////////////////////////////////////
			// else if its a well known type
			///////////////////////////////////////////////
			else if(a_pType == typeof(Vector2))
			{
				// Components are written as floats in x, y, z, w order, and LoadProperty reads
				// them back in the same order.
				m_Buffer.Write(((Vector2)a_pData).x);
				m_Buffer.Write(((Vector2)a_pData).y);
			}
			else if(a_pType == typeof(Vector3))
			{
				m_Buffer.Write(((Vector3)a_pData).x);
				m_Buffer.Write(((Vector3)a_pData).y);
				m_Buffer.Write(((Vector3)a_pData).z);
			}
			else if(a_pType == typeof(Vector4))
			{
				m_Buffer.Write(((Vector4)a_pData).x);
				m_Buffer.Write(((Vector4)a_pData).y);
				m_Buffer.Write(((Vector4)a_pData).z);
				m_Buffer.Write(((Vector4)a_pData).w);
			}
			else if(a_pType == typeof(Bounds))
			{
				m_Buffer.Write(((Bounds)a_pData).center.x);
				m_Buffer.Write(((Bounds)a_pData).center.y);
				m_Buffer.Write(((Bounds)a_pData).center.z);
				m_Buffer.Write(((Bounds)a_pData).extents.x);
				m_Buffer.Write(((Bounds)a_pData).extents.y);
				m_Buffer.Write(((Bounds)a_pData).extents.z);
			}
			
			///////////////////////////////////////////////
			// else if its presumed serializable 'class'
			///////////////////////////////////////////////
			else if(a_pType.IsClass)
			{
				// Nested classes get their own type ID and, when versionable, their own size
				// frame.
				SaveObject(a_pData,a_nFlags);
			}else
			{
				// Structs other than the vector types above reach here and are rejected.
				throw new Exception("SerializerBinary -- SaveProperty() - Unsupported type:" + a_pType.Name);
			}
		}
	}

	virtual protected System.Object PreLoadObject()
	{
		// The root, nested objects and class elements all start with this ID, and 0 means the
		// saved value was null.
		IndexedValue<uint> nTypeID = (m_Buffer.Read(typeof(IndexedValue<uint>),false) as IndexedValue<uint>);
		uint nType = (uint)nTypeID;

		if(nType == 0)
		{
			return null;
		}

		System.Type pType = GetTypeFromID(nType);
		if(pType == null)
		{
			throw new Exception("SerializerBinary - Failed to find type by ID:" + nType);
		}

		// The type found for the ID goes through ResolveChild before MakeObject builds it with
		// m_pGameObject.
		pType = pType.ResolveChild();
		System.Object pObject = MakeObject(pType,m_pGameObject);

		if(pObject == null)
		{
			return null;
		}

		// OnPreLoad runs before any field is set. LoadObject calls OnPostLoad after the last
		// field.
		InvokeObjectFunction(pObject,"OnPreLoad");

		return pObject;
	}

	protected virtual System.Object LoadObject(
		PropertyFlags a_nFlags
		)
	{
		System.Object pObject = PreLoadObject();
		if(pObject == null)
		{
			return null;
		}

		System.Type pType = pObject.GetType();
		PropertyList pList = GetPropertyList(pType);

		if(m_bVersionable)
		{
			// The position is taken before the size is read, matching the writer's measurement
			// from the start of the slot.
			uint nObjectEnd = m_Buffer.GetBitPosition();
			uint nObjectSize = m_Buffer.ReadUInt32();
			nObjectEnd += nObjectSize;

			// Rejects a stored size that would run past the buffer before any property is read.
			if(nObjectEnd > m_Buffer.GetBitSize())
			{
				throw new Exception("SerializerBinary - nObjectEnd past the end of the buffer");
			}

			while(m_Buffer.GetBitPosition() < nObjectEnd)
			{
				uint nPropertyEnd = m_Buffer.GetBitPosition();
				uint nPropertySize = m_Buffer.ReadUInt32();
				uint nPID = (uint)(m_Buffer.Read(typeof(IndexedValue<uint>),false) as IndexedValue<uint>);
				nPropertyEnd += nPropertySize;

				// An ID with no matching property, for example from a field that has since been
				// removed, is skipped using its stored size.
				Property pProperty = GetPropertyByID(pList,nPID);

				if(pProperty == null)
				{
					m_Buffer.SeekBit(nPropertyEnd); // skip past
					continue;
				}

				if(nPropertyEnd > nObjectEnd)
				{
					throw new Exception( String.Format("SerializerBinary - nPropertyEnd {0} past the end of nObjectEnd {1}",nPropertyEnd,nObjectEnd) );
				}

				// Properties filtered out by a_nFlags are skipped by size, so loading with
				// narrower flags still stays aligned.
				if(	( (pProperty.m_eFlags&a_nFlags) != a_nFlags) )
				{
					m_Buffer.SeekBit(nPropertyEnd); // skip past
					continue;
				}

				FieldInfo pField = pProperty.m_pField;

				pField.SetValue(pObject,LoadProperty(pField.FieldType,a_nFlags));

				// After each value the reader must sit exactly at the property's end. Any drift
				// means the stored and expected types disagree.
				if(m_Buffer.GetBitPosition() != nPropertyEnd)
				{
					throw new Exception( String.Format("Size mismatch on property {0} ({1})",pField.Name,pType.Name) );
				}
			}

			if(m_Buffer.GetBitPosition() != nObjectEnd)
			{
				throw new Exception( String.Format("Object size mismatch on {0}",pType.Name) );
			}
		}else
		{
			// Applies the same flag and deprecated filters as SaveObject's unframed branch, so
			// fields are read in the order they were written.
			foreach(Property pProperty in pList.m_Properties)
			{
				///////////////////////////////////////////////
				// all we can do with this result is skip it...
				///////////////////////////////////////////////
				if(	( (pProperty.m_eFlags&a_nFlags) != a_nFlags) )
				{
					continue;
				}
				if( ((pProperty.m_eFlags&PropertyFlags.PF_DEPRECATED) != 0) )
				{
					continue;
				}
				FieldInfo pField = pProperty.m_pField;
				pField.SetValue(pObject,LoadProperty(pField.FieldType,a_nFlags));
			}
		}

		InvokeObjectFunction(pObject,"OnPostLoad");

		return pObject;
	}

	virtual protected System.Object LoadProperty(
		System.Type a_pType,
		PropertyFlags a_nFlags
		)
	{
		System.Object pObject = null;

		/////////////////////////////////////////////
		// try general BinaryBuffer.Read
		/////////////////////////////////////////////
		if( (pObject = m_Buffer.Read(a_pType,((a_nFlags&PropertyFlags.PF_WIDESTRING)!=0) )) == null)
		{
			///////////////////////////////////////////////
			// if its an array
			///////////////////////////////////////////////
			if(a_pType.IsArray)
			{
				// The stored count is checked against the bits left before allocating, so a
				// corrupt count cannot request a huge array.
				uint nSize = m_Buffer.ReadContainerSize();
				CheckContainerSize(nSize);
				// The array is built from the declared element type, and each element is read as
				// that type.
				pObject = Array.CreateInstance(a_pType.GetElementType(),new long[]{nSize});
				Array pArray = (Array)pObject;
				for(uint n=0;n<nSize;++n)
				{
					pArray.SetValue(LoadProperty(a_pType.GetElementType(),a_nFlags),(long)n);
				}
			}
			
			///////////////////////////////////////////////
			// else if its an IList
			///////////////////////////////////////////////
			else if(typeof(IList).IsAssignableFrom(a_pType))
			{
				// Requires a public parameterless constructor on the list type. Elements are read
				// as the type GetContainedType returns.
				pObject = Activator.CreateInstance(a_pType);
				IList pList = (IList)pObject;
				System.Type pContType = GetContainedType(a_pType);
				uint nSize = m_Buffer.ReadContainerSize();
				CheckContainerSize(nSize);
				for(uint n=0;n<nSize;++n)
				{
					pList.Add(LoadProperty(pContType,a_nFlags));
				}
			}

			///////////////////////////////////////////////
			// else if its an enum
			///////////////////////////////////////////////
			else if(a_pType.IsEnum)
			{
				// if support BIO_VERSIONED_ENUM
				if( ( (m_nOptions&(int)Options.BIO_VERSIONED_ENUM) != 0 ) )
				{
					string sTmp = m_Buffer.ReadBinaryString();
					// Throws if the stored name is no longer a member of the enum.
					pObject = Enum.Parse(a_pType,sTmp);
				}else
				{
					pObject = Enum.ToObject( a_pType, m_Buffer.ReadInt32() );
				}
			}
			
			///////////////////////////////////////////////
			// else if its a unity asset
			///////////////////////////////////////////////
			else if(a_pType == typeof(UnityEngine.GameObject) ||
					a_pType == typeof(UnityEngine.AudioClip) ||
					a_pType == typeof(UnityEngine.AnimationClip) ||
					a_pType == typeof(UnityEngine.Font) ||
					a_pType == typeof(UnityEngine.Material) ||
					a_pType == typeof(UnityEngine.Mesh) ||
					a_pType == typeof(UnityEngine.ScriptableObject) ||
					a_pType == typeof(UnityEngine.Shader) ||
					a_pType == typeof(UnityEngine.TerrainData) ||
					a_pType == typeof(UnityEngine.TextAsset) ||
					a_pType == typeof(UnityEngine.Texture)
					)
			{
				// An ID of 0 leaves the result null without asking AssetFactory.
				int nID = m_Buffer.ReadInt32();
				if(nID != 0)
				{
					pObject = AssetFactory.Instance().LoadAssetByID(nID);
				}
			}

			///////////////////////////////////////////////
			// else if its a well known type
			///////////////////////////////////////////////
			else if(a_pType == typeof(Vector2))
			{
				// Returns the struct directly, skipping the shared return at the end.
				return new Vector2(	m_Buffer.ReadFloat(),
									m_Buffer.ReadFloat());
			}
			else if(a_pType == typeof(Vector3))
			{
				return new Vector3(	m_Buffer.ReadFloat(),
									m_Buffer.ReadFloat(),
									m_Buffer.ReadFloat());
			}
			else if(a_pType == typeof(Vector4))
			{
				return new Vector4(	m_Buffer.ReadFloat(),
									m_Buffer.ReadFloat(),
									m_Buffer.ReadFloat(),
									m_Buffer.ReadFloat());
			}
			else if(a_pType == typeof(Bounds))
			{
				return new Bounds(	new Vector3(m_Buffer.ReadFloat(),
												m_Buffer.ReadFloat(),
												m_Buffer.ReadFloat()),
									new Vector3(m_Buffer.ReadFloat(),
												m_Buffer.ReadFloat(),
												m_Buffer.ReadFloat())
									);
			}
			
			///////////////////////////////////////////////
			// else if its presumed serializable 'class'
			///////////////////////////////////////////////
			else if(a_pType.IsClass)
			{
				// Reads a full nested object, including its type ID and any version frame.
				pObject = LoadObject(a_nFlags);
			}else
			{
				throw new Exception("SerializerBinary -- LoadProperty() - Unsupported type:" + a_pType.Name);
			}
		}

		return pObject;
	}

	// every stored element takes at least one bit, so a count can never exceed the bits left
	private void CheckContainerSize(
		uint a_nSize
		)
	{
		// For example, with 1024 bits and the position at 1000, 24 bits remain, so a count of 30
		// throws. A position at or past the end leaves 0, so only a count of 0 passes.
		uint nBitSize = m_Buffer.GetBitSize();
		uint nBitPosition = m_Buffer.GetBitPosition();
		uint nRemaining = (nBitPosition < nBitSize) ? (nBitSize - nBitPosition) : 0;

		if(a_nSize > nRemaining)
		{
			throw new Exception( String.Format("SerializerBinary - container size {0} past the end of the buffer",a_nSize) );
		}
	}

	// Internal Variables
	private bool m_bVersionable;
	private BinaryBuffer.IDictionary m_pDictionary;
	private BinaryBuffer m_Buffer;
	/// <summary>
	/// DEFAULT_BIO is 0x2, so an unconfigured serializer writes no options header and stores enums
	/// as Int32 values.
	/// </summary>
	private int m_nOptions = (int)Options.DEFAULT_BIO;
}
