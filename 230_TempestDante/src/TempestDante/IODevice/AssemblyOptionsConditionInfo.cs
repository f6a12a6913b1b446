/*
 * Gathers imported services into one shared MEF part, exported both as ImageConditionInfo and
 * under its own type, and exposes them through read-only properties. After composition it
 * registers the messaging gateway with the environment's service registry. Each client passed to
 * AddDeployment is registered with that registry in the same way. ReplaceDockingPane and
 * PrintDrive read through to the project designer provider on every access, so they reflect its
 * current state rather than a value captured at composition.
 */
using System;
using System.ComponentModel.Composition;

using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.WelveZo.Device;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.Metering;


namespace PRIRORA.TempestDante.IODevice
{
    [PartCreationPolicy (CreationPolicy.Shared)]
    [Export (typeof (ImageConditionInfo))]
    [Export]
    internal sealed class AssemblyOptionsConditionInfo : IPartImportsSatisfiedNotification, ImageConditionInfo
    {
        #region Imports

        [Import] private PackageInfoConditionInfo packageInfo;
        [Import] private MeteringServer meteringServer;
        [Import] private ProjectDesignerConditionInfo clientProvider;
        [Import] private RenraTroMessagingGateway conMonGateway;
        [Import] private IEnvironment environment;
        /// <summary>
        /// AllowDefault lets composition succeed with no matching export; the field then stays null
        /// and ViewBuilder substitutes the default provider.
        /// </summary>
        [Import (AllowDefault = true)] private IProvidesGroupingIds groupingIdsProvider;

        #endregion

        public AssemblyOptionsConditionInfo()
        { }

        public PackageInfoConditionInfo ClearForm
        {
            get { return this.packageInfo; }
        }

        public MeteringServer PrintPane
        {
            get { return this.meteringServer; }
        }

        public Client ReplaceDockingPane
        {
            get { return this.clientProvider.ReplaceDockingPane; }
        }

        public Boolean PrintDrive
        {
            // Inverts the AddToolbar flag of the provider's OpenDatabase, evaluated on each read.
            get { return !this.clientProvider.OpenDatabase.AddToolbar; }
        }

        public RenraTroMessagingGateway CloseDrive
        {
            get { return this.conMonGateway; }
        }

        public IEnvironment DeployActivity
        {
            get { return this.environment; }
        }

        public IProvidesGroupingIds ViewBuilder
        {
            get { return this.groupingIdsProvider ?? DefaultDeviceGroupingIdsProvider.Instance; }
        }

        /// <summary>Called when a part's imports have been satisfied and it is safe to use.</summary>
        public void OnImportsSatisfied()
        {
            // Runs only after MEF has set every import, so environment and conMonGateway are
            // assigned here; at constructor time these fields would still be null.
            this.environment.Services.Register (this.CloseDrive);
        }

        void ImageConditionInfo.AddDeployment (Client client)
        {
            // Explicit implementation, reachable only through an ImageConditionInfo reference; the
            // client is handed to Register without a null check here.
            this.environment.Services.Register (client);
        }
    }
}
