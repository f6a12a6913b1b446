using System;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.ModalDialogLib
{
    [DataContract]
    public class ClientIdentification
    {
        private const int CurrentClientVersion = 1;

        public ClientIdentification(ComponentType type, string netGpName)
        {
            CompType = type;
            // Starts at the loopback address until UpdateIpAddr supplies the real one.
            IpAddr = s_defaultIpAddress;
            // Each new instance gets a fresh id; the copy constructor keeps the existing one.
            ClientGuid = Guid.NewGuid();
            ClientVersion = CurrentClientVersion;
            NetworkGroupName = netGpName;
        }

        public ClientIdentification(ClientIdentification other)
        {
            CompType = other.CompType;
            IpAddr = other.IpAddr;
            ClientGuid = other.ClientGuid;
            ClientVersion = other.ClientVersion;
            NetworkGroupName = other.NetworkGroupName;
        }

        private static readonly string s_defaultIpAddress = System.Net.IPAddress.Loopback.ToString();

        [DataMember] public ComponentType CompType { get; private set; }
        [DataMember] public string IpAddr { get; private set; }
        [DataMember] public Guid ClientGuid { get; private set; }
        [DataMember] public int ClientVersion { get; private set; }
        [DataMember] public string NetworkGroupName { get; private set; }

        public void UpdateIpAddr(string newIpAddr)
        {
            // Null falls back to loopback, so IpAddr is never null after this call.
            IpAddr = newIpAddr ?? s_defaultIpAddress;
        }

        public string LocationStr()
        {
            return CompType.ToString() + " " + IpAddr;
        }

        public override string ToString()
        {
            return $"{CompType} {IpAddr} {ClientGuid} Ver={ClientVersion}";
        }
    }

    /// <summary>
    /// Use this class to create a modal dialog on top of your application.
    /// Windows Modal dialogs interact with the main application by calling this class to create a dialog.
    /// 
    /// A simple example of a client would look something like this:
    /// 
    ///     // initialize the singleton object
    ///     ModalDialog.Instance.InitStandAloneClient(yourDialogDisplay);
    ///     ModalDialog.Instance.DialogManager.ShowDialog(new RequestData(DialogType.TimedMessage, "My Message Title", "Fixed Message"));
    /// </summary>
    public class ModalDialog : Singleton<ModalDialog>
    {
        private ModalDialogManager m_modalDialogMgr;

        public ModalDialogManager DialogManager => m_modalDialogMgr;

        public void InitStandAloneClient(IModalDialogDisplay dialogDisplay)
        {
            AddManager(new StandAloneModalDialogManager(new[] { dialogDisplay }));
        }

        // Add a modal dialog manager. For typical use cases this function is called from the DialogManagerBase
        // constructor which allows us to reference the modal dialog in the rest of the system.
        public void AddManager(ModalDialogManager manager)
        {
            // Replaces any manager added earlier; the last call wins.
            m_modalDialogMgr = manager;
            // The result is not stored; the constructor is called only for its side effects.
            new ModalDialogManagerDiags(m_modalDialogMgr);
        }
    }
}
