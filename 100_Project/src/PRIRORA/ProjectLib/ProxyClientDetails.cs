using System;

using PRIRORA.NetworkTypes; //for ComponentType enum

namespace PRIRORA.ProjectLib
{       
    /// <summary>
    /// client details subclass a ClientDetails to add a few extra bits that
    /// we use internally for Proxy Clients 
    /// 
    /// ClientDetails are basically used to hold information about how to instantiate a particular XYZ(Client)Gui
    /// by passing that information along with a XYZCallback interface to the DataAccess service as it prepares to send startup 
    /// information to each GUI client.
    /// 
    /// Proxy clients -- which is what this class is specifically for -- aren't Guis, instead they hold all of the tag values
    /// for all data items that have been assigned to a specific physical unit of hardware (or 'end-point' as we refer to them ).
    /// 
    /// End-points include Audio Servers (AS), Front Panels (FP) and others of what we refer to as 'standard hardware devices' like
    /// heaters, coolers, temperature sensor etc that are all built into the same specifically manufactured pcb that has embedded software and
    /// runs on a specific processor. Standard hardware devices refer to in-house designs and 3rd party vendor standard hardware is termed 'off the shelf' or OTS.
    /// 
    /// </summary>
    [Serializable]
    public class ProxyClientDetails : ClientDetails
    {
        /// <summary>
        /// only used for serialization
        /// </summary>
        private ProxyClientDetails(): base()        
        {
            // Blank strings rather than null keep GetHashCode and AssignedToData usable on a
            // deserialized instance.
            IpAddress = "";
            TagName = "";
        }

        /// <summary>
        /// create details with ClientDetails + IP Address
        /// </summary>
        /// <param name="details"></param>
        /// <param name="ipAddress"></param>
        public ProxyClientDetails(ClientDetails details, string ipAddress, bool isLocal): base(details)
        {
            //messages to audio servers go directly to their associated data
            CommandBehaviour = ClientDataBehaviour.DataOriginator;

            IpAddress = ipAddress;
            // A new endpoint starts with no tag, so AssignedToData is false until a tag name is
            // set.
            TagName = string.Empty;
            IsLocal = isLocal;
        }

        /// <summary>
        /// build directly from component type etc
        /// </summary>
        /// <param name="type"></param>
        /// <param name="machineName"></param>
        /// <param name="ipAddress"></param>
        /// <param name="networkGroup"></param>
        /// <param name="networkIndex"></param>
        /// <param name="isLocal"></param>
        public ProxyClientDetails(ComponentType type, string machineName, string ipAddress, string networkGroup, uint networkIndex, bool isLocal )
            : base ( type, machineName, networkGroup, networkIndex, -1 )
        {
            //messages to audio servers go directly to their associated data
            CommandBehaviour = ClientDataBehaviour.DataOriginator;
            IpAddress = ipAddress;
            TagName = string.Empty;
            IsLocal = isLocal;
        }

        /// <summary>
        /// make a copy of other
        /// </summary>
        /// <param name="other"></param>
        public ProxyClientDetails(ProxyClientDetails other): base ( other )
        {
            CommandBehaviour = other.CommandBehaviour;

            // DataIndex is copied explicitly; the other constructors leave it at its default of 0.
            DataIndex = other.DataIndex;
            IpAddress = other.IpAddress;
            TagName = other.TagName;
            IsLocal = other.IsLocal;
        }

        public int   DataIndex { get; set; }
        public string TagName { get; set; }
        public string IpAddress { get; set; }       
        public ClientDataBehaviour  CommandBehaviour { get; set; }

        public bool AssignedToData()
        {
            // Whitespace-only tag names count as unassigned, the same as empty or null.
            return !string.IsNullOrWhiteSpace(TagName);
        }

        public bool IsLocal { get; set; }

        /// <summary>
        /// Equality compares tag name, machine name and IP address only; type, data index and
        /// locality are ignored.
        /// </summary>
        public bool Equals(ProxyClientDetails other)
        {            
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            return Equals(TagName, other.TagName) && Equals(MachineName, other.MachineName) && Equals(IpAddress, other.IpAddress);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            return Equals(obj as ProxyClientDetails);
        }

        public override int GetHashCode()
        {
            // Hashes on a subset of the fields used by Equals, so equal details always hash alike.
            // A null TagName or MachineName throws here.
            return TagName.GetHashCode() ^ MachineName.GetHashCode();
        }

        public override string ToString()
        {
            return base.ToString() + " "+ 
                string.Format("{0}:{1} {2} PID={3}", IpAddress, TagName, IsLocal ? "LOC" : "REM", ProcessId);
        }
    }

    public static class ProxyClientDetailsEx
    {
        public const string DefaultASName = "LocalAudioServer1";
        public const string DefaultFPName = "LocalFrontPanel1";

        public static bool ClientIsMainASOrFP(this ProxyClientDetails details)
        {
            // Identification relies only on these fixed tag names, not on the component type.
            return Equals(details.TagName, DefaultASName) || Equals(details.TagName, DefaultFPName);
        }

        public static bool IsAudioServerOrFrontPanel(this ProxyClientDetails details)
        {
            // Checks the component type alone, whatever the tag name.
            return details.Type == ComponentType.AudioServer || details.Type == ComponentType.FrontPanel;
        }
    }
}
