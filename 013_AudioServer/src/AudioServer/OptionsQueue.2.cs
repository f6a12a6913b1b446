using System;
using System.Collections.Generic;
using PRIRORA.AudioServer.Settings;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    /// <summary>
    /// Implementation of an EnumGenericFunction to display a settings block that snapshots can be stored and recalled into.
    /// </summary>
    /// <typeparam name="T">The enum used to select options</typeparam>
    internal class OptionsQueue<T> : EnumGenericFunction<T>, PackageConverter where T : struct
    {
        public event EventHandler nodeLength;

        private void ClearToolbox()
        {
            // Copying the delegate first keeps a handler removed after the null check from causing
            // a null call.
            EventHandler handler = nodeLength;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public T SelectClient { get { return CurrentEnumValue.EnumValue; } }

        /// <summary>
        /// An explicit interface call always raises nodeLength, without the ResolveServer check
        /// that UpdateHardware applies.
        /// </summary>
        void PackageConverter.GenerateActivator()
        {
            ClearToolbox();
        }

        protected override void UpdateHardware()
        {
            // A value change only notifies subscribers while the owning serializer reports
            // ResolveServer. Otherwise the change is stored but nothing downstream reacts.
            if (logMap.ResolveServer)
                ClearToolbox();
        }

        protected readonly NetworkSerializer logMap;

        /// <summary>
        /// A constructor with "standard" setting space.
        /// </summary>
        /// <param name="name">The setting name.</param>
        /// <param name="regularity">The regularity value assigned to this setting.</param>
        /// <param name="device">The device ID for this setting.</param>
        /// <param name="base1Index">The index of the function to be created.</param>
        /// <param name="legends">The function legends - see the Function class for more information on the use of legends.</param>
        /// <param name="storageBuffer">The owner whose bookmark is used for snapshot storage.</param>
        /// <param name="defaultOption">The initial value of this setting.</param>
        /// <param name="controllerBus">The set of valid options for this function.  If null, all enum values are used.</param>
        public OptionsQueue(string name, AssignerRegularity regularity, int device, int base1Index, string[] legends, NetworkSerializer storageBuffer, EnumValueEventArgs<T> defaultOption, IEnumerable<T> controllerBus = null)
            :
            base(defaultOption, controllerBus, false)
        {
            // Must be assigned before SetFunctions, since UpdateHardware reads logMap and would
            // throw on null if called during setup.
            logMap = storageBuffer;

            // Snapshot storage is keyed to the owner's bookmark, so storageBuffer must not be
            // null.
            SetFunctions(new EnumGenericAssignerFunction<T>(name, regularity, device, base1Index, legends, this, PRIRORA.NetworkTypes.DisplayAs.Indexed),
                new SnapshotStorageGenericStorage(this, storageBuffer.ListBookmark), new NoGenericGrouping(this));
        }
    }
}
