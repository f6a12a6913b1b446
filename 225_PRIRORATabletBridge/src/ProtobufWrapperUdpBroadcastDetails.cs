/*
 * Protobuf-net contracts that carry single values and small records over the tablet bridge. Each
 * wrapper reports its ProtobufDataTypes tag, takes a value through SetValue and hands it back
 * through GetValue; ProtobufWrapperFactory picks the wrapper by the value's runtime type. Record
 * wrappers copy fields from another instance of their own class and return themselves. Scalar
 * wrappers store one field tagged 1.
 */
using ProtoBuf;

namespace PRIRORA.TabletBridge
{
    [ProtoContract]
    public class ProtobufWrapperUdpBroadcastDetails : IProtobufWrapper
    {
        /// <summary>
        /// ProtoMember numbers are the wire field tags; renumbering or reusing one breaks
        /// compatibility with data and peers using the current numbering.
        /// </summary>
        [ProtoMember(1)]
        public ushort m_appVersionMajor;

        [ProtoMember(2)]
        public ushort m_appVersionMinor;

        [ProtoMember(3)]
        public uint m_modelId;

        [ProtoMember(4)]
        public string m_appId;

        [ProtoMember(5)]
        public string m_machineName;

        [ProtoMember(6)]
        public string m_ipAddress;

        [ProtoMember(7)]
        public uint m_port;

        [ProtoMember(8)]
        public uint m_state;

        public ProtobufDataTypes ProtobufDataType => ProtobufDataTypes.UdpBroadcastDetails;
        
        public void SetValue(object value)
        {
            // Anything that is not this class, including null, is ignored and the fields keep
            // their current values.
            var item = value as ProtobufWrapperUdpBroadcastDetails;

            if (item != null)
            {
                m_appVersionMajor = item.m_appVersionMajor;
                m_appVersionMinor = item.m_appVersionMinor;
                m_modelId = item.m_modelId;
                m_appId = item.m_appId;
                m_machineName = item.m_machineName;
                m_ipAddress = item.m_ipAddress;
                m_port = item.m_port;
                m_state = item.m_state;
            }
        }

        /// <summary>
        /// Returns the wrapper itself rather than a copy; being virtual, a subclass can override
        /// what is handed out.
        /// </summary>
        public virtual object GetValue()
        {
            return this;
        }
    }

    [ProtoContract]
    public sealed class ProtobufWrapperTcpRegistrationData : IProtobufWrapper
    {
        [ProtoMember(1)]
        public string m_target;

        [ProtoMember(2)]
        public int m_binding;

        public ProtobufDataTypes ProtobufDataType => ProtobufDataTypes.TCPRegistrationData;

        public void SetValue(object value)
        {
            ProtobufWrapperTcpRegistrationData item = value as ProtobufWrapperTcpRegistrationData;

            if (item != null)
            {
                m_target = item.m_target;
                m_binding = item.m_binding;
            }
        }

        public object GetValue()
        {
            return this;
        }
    }

    [ProtoContract]
    public sealed class ProtobufWrapperUdpRegistrationData : IProtobufWrapper
    {
        [ProtoMember(1)]
        public string m_target;

        public ProtobufDataTypes ProtobufDataType => ProtobufDataTypes.UDPRegistrationData;

        public void SetValue(object value)
        {
            ProtobufWrapperUdpRegistrationData item = value as ProtobufWrapperUdpRegistrationData;

            if (item != null)
            {
                m_target = item.m_target;
            }
        }

        public object GetValue()
        {
            return this;
        }
    }

    [ProtoContract]
    public sealed class ProtobufWrapperString : IProtobufWrapper
    {
        [ProtoMember(1)]
        public string m_value;

        public ProtobufDataTypes ProtobufDataType => ProtobufDataTypes.String;

        public void SetValue(object value)
        {
            // The cast accepts null, but any non-string value throws InvalidCastException.
            m_value = (string) value;
        }

        public object GetValue()
        {
            return m_value;
        }
    }

    [ProtoContract]
    public sealed class ProtobufWrapperInt32 : IProtobufWrapper
    {
        [ProtoMember(1)]
        public int m_value;

        public ProtobufDataTypes ProtobufDataType => ProtobufDataTypes.Int32;

        public void SetValue(object value)
        {
            // A failed conversion, such as overflow or a non-numeric string, is swallowed and
            // m_value keeps its previous value, 0 for a fresh wrapper.
            try
            {
            // Convert.ToInt32 accepts any convertible value: null gives 0, doubles round to even
            // (2.5 gives 2, 3.5 gives 4), and enum values give their number.
            m_value = System.Convert.ToInt32(value);
            }
            catch (System.Exception)
            {
            }
        }

        public object GetValue()
        {
            // Returns a boxed int even when an enum such as Visibility was set, so readers must
            // convert it back themselves.
            return m_value;
        }
    }

    [ProtoContract]
    public sealed class ProtobufWrapperUInt32 : IProtobufWrapper
    {
        [ProtoMember(1)]
        public uint m_value;

        public ProtobufDataTypes ProtobufDataType => ProtobufDataTypes.UInt32;

        public void SetValue(object value)
        {
            // Unboxing needs exactly a boxed uint: a boxed int, even 5, throws
            // InvalidCastException, and null throws NullReferenceException.
            m_value = (uint) value;
        }

        public object GetValue()
        {
            return m_value;
        }
    }

    [ProtoContract]
    public sealed class ProtobufWrapperFloat : IProtobufWrapper
    {
        [ProtoMember(1)]
        public float m_value;

        public ProtobufDataTypes ProtobufDataType => ProtobufDataTypes.Float;

        public void SetValue(object value)
        {
            // Same unboxing rule: only a boxed float is accepted, so a boxed double throws.
            m_value = (float) value;
        }

        public object GetValue()
        {
            return m_value;
        }
    }

    [ProtoContract]
    public sealed class ProtobufWrapperDouble : IProtobufWrapper
    {
        [ProtoMember(1)]
        public double m_value;

        public ProtobufDataTypes ProtobufDataType => ProtobufDataTypes.Double;

        public void SetValue(object value)
        {
            // Only a boxed double is accepted; a boxed float or int throws.
            m_value = (double) value;
        }

        public object GetValue()
        {
            return m_value;
        }
    }

    [ProtoContract]
    public sealed class ProtobufWrapperBoolean : IProtobufWrapper
    {
        [ProtoMember(1)]
        public bool m_value;

        public ProtobufDataTypes ProtobufDataType => ProtobufDataTypes.Bool;

        public void SetValue(object value)
        {
            // Only a boxed bool unboxes; null throws.
            m_value = (bool)value;
        }

        public object GetValue()
        {
            return m_value;
        }
    }

    [ProtoContract]
    public sealed class ProtobufWrapperDoubleArray : IProtobufWrapper
    {
        [ProtoMember(1)]
        public double[] m_value;

        public ProtobufDataTypes ProtobufDataType => ProtobufDataTypes.DoubleArray;

        public void SetValue(object value)
        {
            // The cast stores the caller's array reference, so later changes to that array show up
            // in the wrapper.
            m_value = (double[])value;
        }

        public object GetValue()
        {
            return m_value;
        }
    }

    [ProtoContract]
    public sealed class ProtobufWrapperByteArray : IProtobufWrapper
    {
        [ProtoMember(1)]
        public byte[] m_value;

        public ProtobufDataTypes ProtobufDataType => ProtobufDataTypes.ByteArray;

        public void SetValue(object value)
        {
            // As with the double array, the reference is kept and the contents are not copied.
            m_value = (byte[])value;
        }

        public object GetValue()
        {
            return m_value;
        }
    }
}
