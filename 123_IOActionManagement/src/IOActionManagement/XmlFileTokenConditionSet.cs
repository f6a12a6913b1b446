using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.IOActionManagement;

namespace IOActionManagement
{
    // We dont really need this class, but as time goes by it may prove usefull

    // Sometimes you have a xaml to declare a host that doesnt really do anything.
    // This allows the programmer to put in a place holder in the xaml without
    // needing to enable a real action host which may cause unintended results.
    // This host resolves to the initial event data settings type.

    // primary class=EventInputAction
    internal class XmlFileTokenConditionSet : InputActionHost
    {
        #region Constructors

        public XmlFileTokenConditionSet(InputAction.FireHandler eventHandler)
            : base(eventHandler)
        {
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets a flag indication whether this host will route in data
        /// </summary>
        public override bool IsRoutable
        {
            // Reports that the host is not routable, which matches ResolveSymbol returning null.
            // No signal destination is ever created for this host.
            get { return false; }
        }

        #endregion

        #region Methods

        public override bool ProcessesSettings(InputActionEventArgs actionSettings)
        {
            // Claims only event input settings, so declaring this host does not take over MIDI or
            // GPI actions.
            return (actionSettings as EventInputActionEventArgs) != null;
        }

        #endregion

        #region Protected Properties

        // We dont route anywhere for an event, yet
        internal override ITriggerSignalDest ResolveSymbol
        {
            // Callers must be ready for a null destination from this host.
            get { return null; }
        }

        #endregion

    }
}
