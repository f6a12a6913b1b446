/*
 * Maps values exchanged with the tablet to protobuf-net contract classes, each carrying one value
 * or one record for serialisation. One table turns a ProtobufDataTypes code into a value type, and
 * a second turns that value type into a factory for its wrapper; the enum types all share the
 * Int32 wrapper. CreateWrapper picks the wrapper from the runtime type of a value and copies the
 * value in. GetWrapperTypeByDataType goes from a type code to a wrapper class. GenerateProtoFiles
 * writes the schema of every distinct wrapper into one .proto file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

using ProtoBuf;

using PRIRORA.NetworkTypes;

using PRIRORA.UtilsLib;

using PRIRORA.Severity;
using System;
using System.Diagnostics;

namespace PRIRORA.TabletBridge
{
    public class ProtobufWrapperFactory
    {
        /// <summary>
        /// Maps a type code to a value type. A code missing here makes GetWrapperTypeByDataType log
        /// an error and return null. For example, ProtobufDataTypes.Visibility gives
        /// typeof(Visibility), which the next table turns into ProtobufWrapperInt32.
        /// </summary>
        private static readonly Dictionary<ProtobufDataTypes, Type> s_protobufSupportedTypes
            = new Dictionary<ProtobufDataTypes, Type>()
              {
                  {ProtobufDataTypes.UdpBroadcastDetails, typeof (ProtobufWrapperUdpBroadcastDetails)},
                  {ProtobufDataTypes.String, typeof (string)},
                  {ProtobufDataTypes.Int32, typeof (int)},
                  {ProtobufDataTypes.OutputValidity, typeof (OutputValidity)},
                  {ProtobufDataTypes.InputValidity, typeof (InputValidity)},
                  {ProtobufDataTypes.Visibility, typeof (Visibility) },
                  {ProtobufDataTypes.LedColourType, typeof (LedColourType)},
                  {ProtobufDataTypes.UInt32, typeof (uint)},
                  {ProtobufDataTypes.Float, typeof (float)},
                  {ProtobufDataTypes.Double, typeof (double)},
                  {ProtobufDataTypes.DoubleArray, typeof (double[])},
                  {ProtobufDataTypes.Bool, typeof (bool)},
                  {ProtobufDataTypes.ByteArray, typeof (byte[])},
                  {ProtobufDataTypes.EffectsRackType, typeof (EffectsRackType)},
                  {ProtobufDataTypes.UDPRegistrationData, typeof (ProtobufWrapperUdpRegistrationData)},
                  {ProtobufDataTypes.TCPRegistrationData, typeof (ProtobufWrapperTcpRegistrationData)},
                  {ProtobufDataTypes.TfAnalyserIrDisplayMode, typeof(TfAnalyserIrDisplayMode)},
              };

        /// <summary>
        /// Maps a value type to its wrapper factory, keyed by exact runtime type, so a subclass or
        /// an unlisted enum has no entry. Every type reached from the first table needs a key here
        /// as well, or GetWrapperTypeByDataType logs an error and returns null.
        /// </summary>
        private static readonly Dictionary<Type, Func<object>> s_protobufClasses
            = new Dictionary<Type, Func<object>>()
              {
                  {typeof(ProtobufWrapperUdpBroadcastDetails), () => {return new ProtobufWrapperUdpBroadcastDetails();}},
                  {typeof(string), () => {return new ProtobufWrapperString();}},
                  {typeof(int), () => {return new ProtobufWrapperInt32();}},
                  {typeof(OutputValidity), () => {return new ProtobufWrapperInt32();}},
                  {typeof(InputValidity), () => {return new ProtobufWrapperInt32();}},
                  {typeof(Visibility),() => {return new ProtobufWrapperInt32();}},
                  {typeof(LedColourType), () => {return new ProtobufWrapperInt32();}},
                  {typeof(uint), () => {return new ProtobufWrapperUInt32();}},
                  {typeof(float), () => {return new ProtobufWrapperFloat();}},
                  {typeof(double), () => {return new ProtobufWrapperDouble();}},
                  {typeof(double[]), () => {return new ProtobufWrapperDoubleArray();}},
                  {typeof(bool), () => {return new ProtobufWrapperBoolean();}},
                  {typeof(byte[]), () => {return new ProtobufWrapperByteArray();}},
                  {typeof(EffectsRackType), () => {return new ProtobufWrapperInt32();}},
                  {typeof(ProtobufWrapperTcpRegistrationData), () => {return new ProtobufWrapperTcpRegistrationData();}},
                  {typeof(ProtobufWrapperUdpRegistrationData), () => {return new ProtobufWrapperUdpRegistrationData();}},
                  {typeof(TfAnalyserIrDisplayMode), () => {return new ProtobufWrapperInt32();}},
              };


        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource("ProtobufWrapperFactory", SourceLevels.All);
        

        public static Type GetWrapperTypeByDataType(ProtobufDataTypes type)
        {
            try
            {
                // Resolves in two steps and builds a throwaway instance only to read its class.
                // OutputValidity, InputValidity, LedColourType and the other enums all resolve to
                // ProtobufWrapperInt32, so the result does not say which enum was meant.
                Type wrapperType = s_protobufSupportedTypes[type];
                object instance = s_protobufClasses[wrapperType]();
                IProtobufWrapper wrapper = instance as IProtobufWrapper;
                return wrapper.GetType();
            }
            catch (KeyNotFoundException exception)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0,
                                   "Could not create ProtobufWrapper for type {0} - {1}", type, exception);
                return null;
            }
        }

        public static IProtobufWrapper CreateWrapper(object valueObject)
        {
            try
            {
                // valueObject must be non-null, since its runtime type selects the factory. An
                // unlisted type is logged and gives null. For example, a boxed LedColourType gives
                // a ProtobufWrapperInt32 holding its integer value.
                IProtobufWrapper wrapper = (IProtobufWrapper)s_protobufClasses[valueObject.GetType()]();
                if (wrapper != null)
                {
                    wrapper.SetValue(valueObject);
                }
                return wrapper;
            }
            catch (KeyNotFoundException exception)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0,
                                   "Could not create ProtobufWrapper for type {0} - {1}", valueObject.GetType(), exception);
                return null;
            }
        }

        public static void GenerateProtoFiles()
        {
            // Writes TabletBridge.proto in the base log directory; this StreamWriter constructor
            // overwrites any earlier file.
            StreamWriter protoFilePointer = new StreamWriter(SystemFilePaths.BaseLogFileDir + @"\TabletBridge.proto");

            bool firstProto = true;
            HashSet<Type> writtenTypes = new HashSet<Type>();
            // Several value types share the Int32 wrapper, so each wrapper type is written only
            // once.
            foreach (KeyValuePair<Type, Func<object>> pair in s_protobufClasses.ToArray())
            {
                // The factory is called only to learn the concrete wrapper class behind each key.
                object obj = s_protobufClasses[pair.Key]();
                Type type = obj.GetType();
                if (!writtenTypes.Add(type))
                {
                    continue;
                }
                // GetProto is generic, so reflection closes it over a wrapper class known only at
                // run time, the same as calling Serializer.GetProto<T>() for that T.
                string proto = typeof (Serializer).GetMethod("GetProto").MakeGenericMethod(type).Invoke(null, null) as string;
                if (firstProto)
                {
                    firstProto = false;
                }
                else
                {
                    // Every schema after the first loses its text up to and including the first
                    // semicolon, so that opening statement is written only once, from the first
                    // schema.
                    proto = proto.Substring(proto.IndexOf(";", StringComparison.Ordinal) + 1);
                }

                protoFilePointer.Write(proto);
            }
            protoFilePointer.Close();
        }
    }

    /// <summary>
    /// Discovery record filled in by the UDP broadcaster. The ProtoMember numbers are the field
    /// tags on the wire, so changing one breaks readers built against the old numbers.
    /// </summary>
    [ProtoContract]
    public class ProtobufWrapperUdpBroadcastDetails : IProtobufWrapper
    {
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
        
        public ProtobufDataTypes ProtobufDataType
        {
            get { return ProtobufDataTypes.UdpBroadcastDetails; }
        }

        /// <summary>
        /// Copies every field from another instance of this class; any other value, including null,
        /// leaves the fields unchanged.
        /// </summary>
        public void SetValue(object value)
        {
            ProtobufWrapperUdpBroadcastDetails obj = value as ProtobufWrapperUdpBroadcastDetails;
            if (obj != null)
            {
                m_appVersionMajor = obj.m_appVersionMajor;
                m_appVersionMinor = obj.m_appVersionMinor;
                m_modelId = obj.m_modelId;
                m_appId = obj.m_appId;
                m_machineName = obj.m_machineName;
                m_ipAddress = obj.m_ipAddress;
                m_port = obj.m_port;
                m_state = obj.m_state;
            }
        }

        /// <summary>
        /// Returns the wrapper itself, since the record is its own value.
        /// </summary>
        public virtual object GetValue()
        {
            return this;
        }
    }
    
    /// <summary>
    /// Registration record with a target and an integer binding. SetValue copies both fields only
    /// from another instance of this class, and GetValue returns the instance.
    /// </summary>
    [ProtoContract]
    public sealed class ProtobufWrapperTcpRegistrationData : IProtobufWrapper
    {
        [ProtoMember(1)]
        public string m_target;

        [ProtoMember(2)]
        public int m_binding;

        public ProtobufDataTypes ProtobufDataType
        {
            get { return ProtobufDataTypes.TCPRegistrationData; }
        }

        public void SetValue(object value)
        {
            ProtobufWrapperTcpRegistrationData obj = value as ProtobufWrapperTcpRegistrationData;
            if (obj != null)
            {
                m_target = obj.m_target;
                m_binding = obj.m_binding;
            }
        }

        public object GetValue()
        {
            return this;
        }
    }

    /// <summary>
    /// Follows the same pattern with only a target; SetValue ignores a value of any other type.
    /// </summary>
    [ProtoContract]
    public sealed class ProtobufWrapperUdpRegistrationData : IProtobufWrapper
    {
        [ProtoMember(1)]
        public string m_target;

        public ProtobufDataTypes ProtobufDataType
        {
            get { return ProtobufDataTypes.UDPRegistrationData; }
        }

        public void SetValue(object value)
        {
            ProtobufWrapperUdpRegistrationData obj = value as ProtobufWrapperUdpRegistrationData;
            if (obj != null)
            {
                m_target = obj.m_target;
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

        public ProtobufDataTypes ProtobufDataType
        {
            get { return ProtobufDataTypes.String; }
        }

        /// <summary>
        /// Uses a direct cast, so a non-string value throws InvalidCastException, while null stores
        /// null.
        /// </summary>
        public void SetValue(object value)
        {
            m_value = (string)value;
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

        public ProtobufDataTypes ProtobufDataType
        {
            get { return ProtobufDataTypes.Int32; }
        }

        /// <summary>
        /// Convert.ToInt32 accepts any IConvertible, which is how the enum types mapped to this
        /// wrapper, such as a boxed LedColourType, are stored as their integer value. A value it
        /// cannot convert, e.g. 3000000000L, is swallowed, and m_value keeps its previous value (0
        /// for a new wrapper).
        /// </summary>
        public void SetValue(object value)
        {
            try
            {
                m_value = Convert.ToInt32(value);
            }
            catch (Exception)
            {
                // Just fail encapsulated for the moment
            }
        }

        public object GetValue()
        {
            return m_value;
        }
    }

    [ProtoContract]
    public sealed class ProtobufWrapperUInt32 : IProtobufWrapper
    {
        [ProtoMember(1)]
        public uint m_value;

        public ProtobufDataTypes ProtobufDataType
        {
            get { return ProtobufDataTypes.UInt32; }
        }

        /// <summary>
        /// Unboxing cast: the value must be exactly a boxed uint, so a boxed int such as 5 throws
        /// InvalidCastException instead of converting.
        /// </summary>
        public void SetValue(object value)
        {
            m_value = (uint)value;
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

        public ProtobufDataTypes ProtobufDataType
        {
            get { return ProtobufDataTypes.Float; }
        }

        public void SetValue(object value)
        {
            // Same unboxing rule: a boxed double, even 1.0, throws; only a boxed float is
            // accepted.
            m_value = (float)value;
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

        public ProtobufDataTypes ProtobufDataType
        {
            get { return ProtobufDataTypes.Double; }
        }

        public void SetValue(object value)
        {
            // Only a boxed double unboxes; a boxed float or int throws InvalidCastException.
            m_value = (double)value;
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

        public ProtobufDataTypes ProtobufDataType
        {
            get { return ProtobufDataTypes.Bool; }
        }

        public void SetValue(object value)
        {
            // Only a boxed bool is accepted; any other type throws InvalidCastException, and null
            // throws NullReferenceException.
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

        public ProtobufDataTypes ProtobufDataType
        {
            get { return ProtobufDataTypes.DoubleArray; }
        }

        public void SetValue(object value)
        {
            // Stores the array reference rather than a copy, so later changes by the caller show
            // up in what is serialised.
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

        public ProtobufDataTypes ProtobufDataType
        {
            get { return ProtobufDataTypes.ByteArray; }
        }

        public void SetValue(object value)
        {
            // As with the double array, the caller's byte array is held by reference.
            m_value = (byte[])value;
        }

        public object GetValue()
        {
            return m_value;
        }
    }
}
