/*
 * Declares the kinds of payload a protobuf message can carry, and the interface that wraps one
 * value of such a kind for sending and receiving.
 */
using System;
using PRIRORA.Severity;


namespace PRIRORA.TabletBridge
{
    public enum ProtobufDataTypes
    {
        Int32,
        UInt32,
        Bool,
        Float,
        Double,
        DoubleArray,
        String,
        OutputValidity,
        InputValidity,
        Visibility,
        LedColourType,
        UdpBroadcastDetails,
        ByteArray,
        EffectsRackType,
        UDPRegistrationData,
        TCPRegistrationData,
        TfAnalyserIrDisplayMode,
    }

    public interface IProtobufWrapper
    {
        /// <summary>
        /// The bridge reads an incoming value through GetValue after deserializing the wrapper.
        /// </summary>
        void SetValue(object value);
        object GetValue();

        ProtobufDataTypes ProtobufDataType { get; }
    }
}
