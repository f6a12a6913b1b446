// Stand-in for the message contracts of the #SNMP library (Lextm.SharpSnmpLib.Messaging), which no
// package registry here serves: what a request logger reads from a message (version, PDU type,
// variables, error status, v3 user name).

using System.Collections.Generic;

namespace Lextm.SharpSnmpLib.Messaging
{
    /// <summary>
    /// The PDU a message carries.
    /// </summary>
    public interface ISnmpPdu
    {
        SnmpType TypeCode { get; }

        Integer32 RequestId { get; }

        Integer32 ErrorStatus { get; }

        Integer32 ErrorIndex { get; }

        IList<Variable> Variables { get; }
    }

    /// <summary>
    /// Security parameters of a message; for v1/v2c the user name is the community.
    /// </summary>
    public sealed class SecurityParameters
    {
        public SecurityParameters(OctetString userName)
        {
            UserName = userName ?? OctetString.Empty;
        }

        public OctetString UserName { get; }
    }

    /// <summary>
    /// An SNMP message.
    /// </summary>
    public interface ISnmpMessage
    {
        VersionCode Version { get; }

        SecurityParameters Parameters { get; }

        ISnmpPdu Pdu { get; }
    }

    public static class SnmpMessageExtension
    {
        /// <summary>
        /// The PDU of the message.
        /// </summary>
        public static ISnmpPdu Pdu(this ISnmpMessage message) => message.Pdu;

        /// <summary>
        /// The type of the message's PDU, or Unknown when it carries none.
        /// </summary>
        public static SnmpType TypeCode(this ISnmpMessage message) => message.Pdu == null ? SnmpType.Unknown : message.Pdu.TypeCode;
    }
}
