/*
 * Holds two output-only functions and a sync source availability export for blacklight ports.
 * DeploymentConverter shows the driver's configured device type, or marks itself not fitted while
 * none is configured. TreeNodeCollection always shows the detected device type. Both compute their
 * output once in the constructor and again on every change event from the driver. PageHelper is a
 * shared MEF export that reports the Madi sync source, with availability supplied by a monitor
 * built from every primary port driver.
 */
using System;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.ConsoleIO;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using AudioEngine = PRIRORA.AudioEngineLib.AudioEngine;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.BulkIO.Functions;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.IODevice.GenericControl.Reporting;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.Blacklight.GenericControl.Functions;

namespace Blacklight.GenericControl
{
    /// <summary>
    /// DeploymentConverter reports the blacklight port's configured device type.
    /// </summary>
    internal class DeploymentConverter : OutputOnlyAssignerFunction
    {
        /// <summary>
        /// Kept so that the change handler can read the current configured device type.
        /// </summary>
        private readonly PrimaryBlacklightPortDriver _blacklightPortDriver;

        /// <summary>
        /// Reports the blacklight port's configured device type, or not fitted
        /// whilst no device type is configured.
        /// </summary>
        /// <param name="functionId">The functionId.</param>
        /// <param name="blacklightPortDriver">The blacklightPortDriver.</param>
        public DeploymentConverter(
            FunctionId functionId,
            PrimaryBlacklightPortDriver blacklightPortDriver)
            : base(functionId, DisplayAs.LabelledEnumView, null)
        {
            PriroraAssert.Assert(functionId!= null, "functionId != null");
            PriroraAssert.Assert(blacklightPortDriver != null, "blacklightPortDriver != null");

            _blacklightPortDriver = blacklightPortDriver;

            // Subscribing adds a reference from the driver's event to this instance, so the
            // function stays reachable for as long as the driver is.
            _blacklightPortDriver.ConfiguredDeviceTypeChanged +=
                OnConfiguredDeviceTypeChanged;

            // Pushes the current state at once, so the display is correct before the first change
            // event arrives.
            ClearDialog();
        }

        private void OnConfiguredDeviceTypeChanged(object sender, EventArgs valueEventArgs)
        {
            ClearDialog();
        }

        /// <summary>
        /// With a configured type, the output is marked valid and the enum is sent as its integer
        /// value. With a null type, the output is marked NotFitted and no value is sent.
        /// </summary>
        private void ClearDialog()
        {
            BlacklightDeviceType? configuredDeviceType = _blacklightPortDriver.ConfiguredDeviceType;
            if (configuredDeviceType != null)
            {
                SetOutputValidity(OutputValidity.Valid, true);
                // The device type is sent as an int; the LabelledEnumView display passed to the
                // base constructor presents it as a labelled enum.
                SendToDisplays(new IntValueEventArgs((int)configuredDeviceType.Value));
            }
            else
            {
                SetOutputValidity(OutputValidity.NotFitted, true);
            }
        }
    }

    /// <summary>
    /// TreeNodeCollection reports the blacklight port's detected device type.
    /// </summary>
    internal class TreeNodeCollection : OutputOnlyAssignerFunction
    {
        /// <summary>
        /// Kept so that each refresh reads the driver's current detected device type.
        /// </summary>
        private readonly PrimaryBlacklightPortDriver _blacklightPortDriver;

        /// <summary>
        /// Reports the blacklight port's detected device type.
        /// </summary>
        /// <param name="functionId">The functionId.</param>
        /// <param name="blacklightPortDriver">The blacklightPortDriver.</param>
        public TreeNodeCollection(
            FunctionId functionId,
            PrimaryBlacklightPortDriver blacklightPortDriver)
            : base(functionId, DisplayAs.LabelledEnumView, null)
        {
            PriroraAssert.Assert(functionId != null, "functionId != null");
            PriroraAssert.Assert(blacklightPortDriver != null, "blacklightPortDriver != null");

            _blacklightPortDriver = blacklightPortDriver;

            _blacklightPortDriver.DetectedDeviceTypeChanged +=
                OnDetectedDeviceTypeChanged;

            // Sends the initial detected type so that the display has a value from construction
            // onwards.
            ClearDialog();
        }

        private void OnDetectedDeviceTypeChanged(object sender, EventArgs valueEventArgs)
        {
            ClearDialog();
        }

        private void ClearDialog()
        {
            // DetectedDeviceType is not nullable, so a value is always sent and the output
            // validity is never changed here.
            SendToDisplays(
                    new IntValueEventArgs(
                        (int)_blacklightPortDriver.DetectedDeviceType));
        }
    }

    /// <summary>
    /// Shared creation policy gives one PageHelper per MEF container, however many parts import
    /// IProvidesSyncSourceAvailability.
    /// </summary>
    [Export(typeof(IProvidesSyncSourceAvailability))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PageHelper
        : IProvidesSyncSourceAvailability
    {
        #region Private Member Data

        private readonly BlacklightSyncSourcesMonitor syncSourcesMonitor;

        #endregion

        #region Construction

        /// <summary>
        /// MEF calls this private constructor and supplies both arguments from the container.
        /// </summary>
        [ImportingConstructor]
        private PageHelper(
            BlacklightPortDriversManager blacklightManager,
            GlobalBlacklightController blacklightController)
        {
            // Only primary drivers are monitored; OfType drops secondary drivers and any other
            // driver type from AllBlacklightPortDrivers.
            PrimaryBlacklightPortDriver[] blacklightPortControllerArray = blacklightManager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>().ToArray();
            syncSourcesMonitor = new BlacklightSyncSourcesMonitor(blacklightPortControllerArray);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Always Madi, whatever the state of the ports.
        /// </summary>
        public SyncSource SyncSource
        {
            get { return SyncSource.Madi; }
        }

        /// <summary>
        /// The monitor built in the constructor serves as the resource availability for the Madi
        /// source.
        /// </summary>
        public IProvidesResourceAvailability<int> ResourceAvailability
        {
            get { return syncSourcesMonitor; }
        }

        #endregion
    }
}
