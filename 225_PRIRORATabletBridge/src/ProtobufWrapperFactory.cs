/*
 * Picks the protobuf-net wrapper class for a value, either from a wire data-type tag or from a
 * value's runtime type, and can dump the schemas of all wrappers to a .proto file. Two static
 * tables drive it: one maps each ProtobufDataTypes tag to a CLR type, the other maps each CLR type
 * to a constructor for its wrapper. Lookups that miss either table are logged and give null rather
 * than throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using ProtoBuf;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;

namespace PRIRORA.TabletBridge
{
    public class ProtobufWrapperFactory
    {
        /// <summary>
        /// Maps each wire data-type tag to the CLR type of its value; GetWrapperTypeByDataType goes
        /// through this table and then s_wrapperFactories.
        /// </summary>
        private static readonly Dictionary<ProtobufDataTypes, Type> s_dataTypeToValueType = new Dictionary<ProtobufDataTypes, Type>
        {
            { ProtobufDataTypes.UdpBroadcastDetails, typeof(ProtobufWrapperUdpBroadcastDetails)},
            { ProtobufDataTypes.String, typeof(string) },
            { ProtobufDataTypes.Int32, typeof(int) },
            { ProtobufDataTypes.OutputValidity, typeof(OutputValidity) },
            { ProtobufDataTypes.InputValidity, typeof(InputValidity) },
            { ProtobufDataTypes.Visibility, typeof(Visibility) },
            { ProtobufDataTypes.LedColourType, typeof(LedColourType) },
            { ProtobufDataTypes.UInt32, typeof(uint) },
            { ProtobufDataTypes.Float, typeof(float) },
            { ProtobufDataTypes.Double, typeof(double) },
            { ProtobufDataTypes.DoubleArray, typeof(double[]) },
            { ProtobufDataTypes.Bool, typeof(bool) },
            { ProtobufDataTypes.ByteArray, typeof(byte[]) },
            { ProtobufDataTypes.EffectsRackType, typeof(EffectsRackType) },
            { ProtobufDataTypes.UDPRegistrationData, typeof(ProtobufWrapperUdpRegistrationData)},
            { ProtobufDataTypes.TCPRegistrationData, typeof(ProtobufWrapperTcpRegistrationData)},
            { ProtobufDataTypes.TfAnalyserIrDisplayMode, typeof(TfAnalyserIrDisplayMode)},
        };

        /// <summary>
        /// Keyed by exact runtime type; several non-integer types, including Visibility, share
        /// ProtobufWrapperInt32, whose SetValue converts them with Convert.ToInt32.
        /// </summary>
        private static readonly Dictionary<Type, Func<object>> s_wrapperFactories = new Dictionary<Type, Func<object>>
        {
            { typeof(ProtobufWrapperUdpBroadcastDetails), () => new ProtobufWrapperUdpBroadcastDetails() },
            { typeof(string), () => new ProtobufWrapperString() },
            { typeof(int), () => new ProtobufWrapperInt32() },
            { typeof(OutputValidity), () => new ProtobufWrapperInt32() },
            { typeof(InputValidity), () => new ProtobufWrapperInt32() },
            { typeof(Visibility), () => new ProtobufWrapperInt32() },
            { typeof(LedColourType), () => new ProtobufWrapperInt32() },
            { typeof(uint), () => new ProtobufWrapperUInt32() },
            { typeof(float), () => new ProtobufWrapperFloat() },
            { typeof(double), () => new ProtobufWrapperDouble() },
            { typeof(double[]), () => new ProtobufWrapperDoubleArray() },
            { typeof(bool), () => new ProtobufWrapperBoolean() },
            { typeof(byte[]), () => new ProtobufWrapperByteArray() },
            { typeof(EffectsRackType), () => new ProtobufWrapperInt32() },
            { typeof(ProtobufWrapperTcpRegistrationData), () => new ProtobufWrapperTcpRegistrationData() },
            { typeof(ProtobufWrapperUdpRegistrationData), () => new ProtobufWrapperUdpRegistrationData() },
            { typeof(TfAnalyserIrDisplayMode), () => new ProtobufWrapperInt32() },
        };

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ProtobufWrapperFactory", SourceLevels.All);

        public static Type GetWrapperTypeByDataType(ProtobufDataTypes type)
        {
            try
            {
                Type inputDataType = s_dataTypeToValueType[type];
                // A wrapper is built only to read its concrete type; e.g.
                // ProtobufDataTypes.Visibility gives typeof(Visibility), whose factory gives
                // ProtobufWrapperInt32.
                return ((IProtobufWrapper) s_wrapperFactories[inputDataType]()).GetType();
            }
            catch (KeyNotFoundException e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Could not create ProtobufWrapper for type {0} - {1}", type, e);
                return null;
            }
        }

        public static IProtobufWrapper CreateWrapper(object valueObject)
        {
            try
            {
                // valueObject must not be null, since GetType would throw outside the caught
                // exception; a subclass of a listed type has no entry and gets null.
                IProtobufWrapper wrapper = (IProtobufWrapper) s_wrapperFactories[valueObject.GetType()]();
                wrapper?.SetValue(valueObject);
                return wrapper;
            }
            catch (KeyNotFoundException e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Could not create ProtobufWrapper for type {0} - {1}", valueObject.GetType(), e);
                return null;
            }
        }

        public static void GenerateProtoFiles()
        {
            // Overwrites TabletBridge.proto in the log directory on each call.
            StreamWriter file = new StreamWriter($"{SystemFilePaths.BaseLogFileDir}\\TabletBridge.proto");

            bool usedFull = true;
            HashSet<Type> writtenTypes = new HashSet<Type>();
            // The 17 factory entries collapse to 11 distinct wrapper types, tracked by
            // writtenTypes.
            foreach (KeyValuePair<Type, Func<object>> valuePair in s_wrapperFactories.ToArray())
            {
                Type type = s_wrapperFactories[valuePair.Key]().GetType();
                if (!writtenTypes.Add(type))
                {
                    continue;
                }
                // Serializer.GetProto<T> is generic, so reflection builds the call for a type
                // known only at run time.
                string proto = (string)typeof(Serializer).GetMethod("GetProto").MakeGenericMethod(type).Invoke(null, null);
                if (usedFull)
                {
                    usedFull = false;
                }
                else
                {
                    // Every schema after the first loses the text up to and including its first
                    // ';', so that opening statement appears only once in the file.
                    proto = proto.Substring(proto.IndexOf(';') + 1);
                }

                // Wrappers that share a type, such as the Int32 one, are written only once.
                file.Write(proto);
            }

            file.Close();
        }
    }
}
