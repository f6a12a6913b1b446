/*
 * Extends the endpoint record with a server's connection and discovery state, model, software and
 * protocol version, visibility flag and free slot count, each under its own protobuf number. The
 * type-and-name constructor runs the base identity setup and then sets the software version to
 * empty. The copy constructor chains the base copy and then copies the server fields.
 * ServerConnectionDataEx turns status and command values into display text and decides from the
 * status value whether a server counts as connected.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [KnownType(typeof(ServerConnectionData))]
    [ProtoContract]
    public class ServerConnectionData : EndpointConnectionData
    {
        /// <summary>
        /// The base constructor sets identity from the current process, and then InitDefaults makes
        /// ControlSoftwareVersion empty instead of null.
        /// </summary>
        public ServerConnectionData(ComponentType type, string name) : base(type, name)
        {
            InitDefaults();
        }

        /// <summary>
        /// A null version in s becomes empty, so a copy made here has a non-null
        /// ControlSoftwareVersion. The other server fields are copied as they are.
        /// </summary>
        public ServerConnectionData(ServerConnectionData s) : base(s)
        {
            ServerStatus = s.ServerStatus;
            ServerCommand = s.ServerCommand;
            DiscoveryStatus = s.DiscoveryStatus;
            ServerModel = s.ServerModel;
            ControlSoftwareVersion = s.ControlSoftwareVersion ?? "";
            ConnectionProtocolMajorVer = s.ConnectionProtocolMajorVer;
            ConnectionProtocolMinorVer = s.ConnectionProtocolMinorVer;
            HideFromUser = s.HideFromUser;
            FreeSlots = s.FreeSlots;
        }

        /// <summary>
        /// Used by the serializers. Unlike the other two constructors, it leaves
        /// ControlSoftwareVersion null.
        /// </summary>
        public ServerConnectionData()
        {
        }

        private void InitDefaults()
        {
            ControlSoftwareVersion = "";
        }

        [DataMember]
        [ProtoMember(1)]
        public ServerConnectionStatus ServerStatus { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public ServerConnectionCommand ServerCommand { get; set; }

        [DataMember]
        [ProtoMember(3)]
        public ServerDiscoveryStatus DiscoveryStatus { get; set; }

        [DataMember]
        [ProtoMember(4)]
        public Model ServerModel { get; set; }

        [DataMember]
        [ProtoMember(5)]
        public string ControlSoftwareVersion { get; set; }

        [DataMember]
        [ProtoMember(6)]
        public int ConnectionProtocolMajorVer { get; set; }

        [DataMember]
        [ProtoMember(7)]
        public int ConnectionProtocolMinorVer { get; set; }

        [DataMember]
        [ProtoMember(8)]
        public bool HideFromUser { get; set; }

        [DataMember]
        [ProtoMember(9)]
        public int? FreeSlots { get; set; }

        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
        public override string ToString()
        {
            // Builds on the base text and prints Address under the label URI. A null FreeSlots
            // prints NotSupported, and a set value is formatted with the current culture, unlike
            // Index in the base.
            return base.ToString() +
                   string.Format(", Status={0} CMD={1} URI={2} Disc={3} Model={4},",
                       ServerStatus, ServerCommand, Address, DiscoveryStatus, ServerModel) +
                   string.Format(" SW={0} ProtoVer={1}.{2} Hide={3} ",
                       ControlSoftwareVersion, ConnectionProtocolMajorVer, ConnectionProtocolMinorVer, HideFromUser) +
                   "IP=" + EndPointIpAddress + " FreeSlots=" +
                   (FreeSlots.HasValue ? FreeSlots.Value.ToString() : "NotSupported");
        }

        // Just to help diagnose problems with this class.
        public void Show(string preamble)
        {
            // Prints the server fields first, then the base fields with two extra leading spaces.
            // FreeSlots prints Not Supported when null.
            Console.WriteLine("{0}ServerStatus {1}", preamble, ServerStatus);
            Console.WriteLine("{0}ServerCommand {1}", preamble, ServerCommand);
            Console.WriteLine("{0}DiscoveryStatus {1}", preamble, DiscoveryStatus);
            Console.WriteLine("{0}ServerModel {1}", preamble, ServerModel);
            Console.WriteLine("{0}ControlSoftwareVersion \"{1}\"", preamble, ControlSoftwareVersion);
            Console.WriteLine("{0}ConnectionProtocolMajorVer {1}", preamble, ConnectionProtocolMajorVer);
            Console.WriteLine("{0}ConnectionProtocolMinorVer {1}", preamble, ConnectionProtocolMinorVer);
            Console.WriteLine("{0}HideFromUser {1}", preamble, HideFromUser);
            Console.WriteLine("{0}FreeSlots {1}", preamble, FreeSlots.HasValue ? FreeSlots.Value.ToString() : "Not Supported");
            Console.WriteLine("{0}EndpointConnectionData:", preamble);
            base.Show("  " + preamble);
        }

    }

    public static class ServerConnectionDataEx
    {
        public static string ServerStatusDescription(this ServerConnectionStatus status)
        {
            // Maps each listed status to display text. Disconnected shows as Discovered, and any
            // value not listed falls back to its enum name.
            switch (status)
            {
                case ServerConnectionStatus.ConnectedRequiresPassword:
                    return "Password required";
                case ServerConnectionStatus.InvalidOrError:
                    return "Connection error";
                case ServerConnectionStatus.ConnectedNegotiating:
                    return "Waiting to be accepted";
                case ServerConnectionStatus.ConnectedSuccessfully:
                    return "Connected OK";
                case ServerConnectionStatus.RejectedConnection:
                    return "Connection rejected";
                case ServerConnectionStatus.Disconnected:
                    return "Discovered";
                case ServerConnectionStatus.Full:
                    return "All slots full";
                case ServerConnectionStatus.IncompatibleVersions:
                    return "Incompatible versions";
                case ServerConnectionStatus.DoesNotRecogniseUs:
                    return "Waiting for discovery...";
                default:
                    return status.ToString();
            }
        }

        public static string ServerCommandDescription(this ServerConnectionCommand cmd)
        {
            // Returns the enum name unchanged, with no mapping.
            return cmd.ToString();
        }

        /// <summary>
        /// Relies on enum ordering: every value numerically from ConnectedSuccessfully to
        /// ConnectedRequiresPassword counts as connected, so reordering or inserting values in that
        /// enum changes this result.
        /// </summary>
        public static bool IsConnected(this ServerConnectionStatus status)
        {
            return status >= ServerConnectionStatus.ConnectedSuccessfully &&
                   status <= ServerConnectionStatus.ConnectedRequiresPassword;
        }
    }
}
