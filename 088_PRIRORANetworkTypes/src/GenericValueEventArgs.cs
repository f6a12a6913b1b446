/*
 * Carries an arbitrary object as event data by keeping it as a BinaryFormatter byte array in
 * m_Data, so DataContract and protobuf (member 1) send only bytes. The Value setter serializes at
 * once and caches the object. The getter returns the cache or deserializes m_Data on first read.
 * Errors in either direction are wrapped in InvalidOperationException.
 */
using System;
using System.IO;
using PRIRORA.Severity;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Permissions;

using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
	[DataContract]
	[ProtoContract]
	public class GenericValueEventArgs : ValueEventArgs
	{
		/// <summary>
		/// Returns false because Value can be replaced after construction.
		/// </summary>
		public override bool CanBeConsideredImmutable { get { return false; } }

		//-----------------------------------------------------------------------------------------------------
		// BinaryFormatter cannot serialize/deserialize into/from the inheritance heirarchy, so we DON'T
		// make this a protected member.
		[DataMember]
		[ProtoMember(1)]
		private byte[] m_Data;

		//-----------------------------------------------------------------------------------------------------
		// This is the value from the User view...sits on top of the data member
		private object m_Value = null;
		public object Value
		{
			get
			{
				// Null or empty bytes mean no value, so the default constructor's empty array
				// reads as null.
				if( m_Data == null || m_Data.Length == 0 )
					return null;
				// An instance rebuilt by DataContract or protobuf has only m_Data filled, so the
				// cache stays empty until this first read.
				if( m_Value != null )
					return m_Value;

				try
				{
					IFormatter Formatter = new BinaryFormatter();
					using( MemoryStream SerialStream = new MemoryStream( m_Data, false ) )
					{
						m_Value = Formatter.Deserialize( SerialStream );
					}
					return m_Value;
				}
				catch( Exception Xcptn )
				{
					throw new InvalidOperationException( "GenericValueEventArgs Deserialize error.", Xcptn );
				}
			}

			set
			{
				// Because m_Data is cleared first, a failed Serialize leaves it null, and the
				// getter then returns null even though m_Value holds the object.
				m_Data = null;
				if( value == null )
				{
					m_Value = null;
					return;
				}

				m_Value = value;
				try
				{
					IFormatter Formatter = new BinaryFormatter();
					using( MemoryStream SerialStream = new MemoryStream() )
					{
						Formatter.Serialize( SerialStream, value );
						m_Data = SerialStream.ToArray();
					}
				}
				catch( Exception Xcptn )
				{
					throw new InvalidOperationException( "GenericValueEventArgs Serialize error.", Xcptn );
				}
			}
		}

		//-----------------------------------------------------------------------------------------------------
		public override string ToString()
		{
			return base.ToString() + " " + ToDisplayString();
		}

		public override string ToDisplayString()
		{
			if( Value != null )
				return Value.ToString();
			else
				return "NULL";
		}

		//-----------------------------------------------------------------------------------------------------
		public GenericValueEventArgs() : base()
		{
			// Uses an empty array, not null, so serializers emit an empty payload.
			this.m_Data = Array.Empty<Byte>();
		}

		public GenericValueEventArgs( Object value ) : base()
		{
			Value = value;
		}
	}
}
