/*
 * Holds the shared platform services used by device driver integration: the imported IEnvironment,
 * two messaging gateways created at construction, and the conmon Client handed in later. MEF first
 * injects the environment field, and then OnImportsSatisfied registers both gateways in the
 * environment's service registry. When a Client arrives through the interface method, it is
 * stored, passed on to the dependent object and registered as well. BookmarkListOutlineAttribute
 * reads CopyControl and SelectAddin from this object while integrating a driver.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System.ComponentModel.Composition;
    using PRIRORA.WelveZo.Device;
    using PRIRORA.DanteBrineLinVendor.Device;
    using PRIRORA.DanteDotNet;
    using PRIRORA.DanteDotNet.ConMon;
    using PRIRORA.IODevice;
    using Device = IODevice.Device;
    using PRIRORA.IODevice.Diagnostics;
    using PRIRORA.UtilsLib;

    [Export(typeof(ConditionListOutlineAttribute))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class PartitionListOutlineAttribute
        : IPartImportsSatisfiedNotification, ConditionListOutlineAttribute
    {
        #region Fields

        [Import]
        private IEnvironment environment;

        /// <summary>
        /// Gateway to send and receive messages from Prirora conmon.
        /// </summary>
        private readonly RenraTroMessagingGateway renraTroMessagingGateway;
        
        private readonly BrineLinConMonMessagingGateway brineLinConMonMessagingGateway;
        
        private readonly DialogInfoOutlineAttribute conMonClientDependent;

        #endregion
        
        private PartitionListOutlineAttribute()
        {
            renraTroMessagingGateway = new RenraTroMessagingGateway();
            brineLinConMonMessagingGateway = new BrineLinConMonMessagingGateway();
            conMonClientDependent = new DialogInfoOutlineAttribute();
        }
        
        public Client ConMonClient { get; private set; }

        public bool SelectAddin
        {
            get
            {
                // True when the dependent object's ReduceOptions is false; the integrator
                // subscribes a device's receiver channels only in that case.
                return !conMonClientDependent.ReduceOptions;
            }
        }

        public IEnvironment CopyControl
        {
            get
            {
                // The field is set by MEF import after construction, so callers must wait until
                // composition has run.
                var currentSetting = environment;

                PriroraAssert.Assert(currentSetting != null);

                return currentSetting;
            }
        }

        public void OnImportsSatisfied()
        {
            // Service registry initialization
            CopyControl.Services.Register<RenraTroMessagingGateway>(renraTroMessagingGateway);
            CopyControl.Services.Register<BrineLinConMonMessagingGateway>(brineLinConMonMessagingGateway);
        }
        
        void ConditionListOutlineAttribute.EditTextFile(Client client)
        {
            // ConMonClient stays null until this runs; the conditional forward below is skipped
            // when the dependent object does not implement the interface.
            ConMonClient = client;
            (conMonClientDependent as ConditionListOutlineAttribute)?.EditTextFile(ConMonClient);

            CopyControl.Services.Register<Client>(client);
        }
    }
}
