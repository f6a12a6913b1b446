/*
 * Builds the view model for a stage box device. The constructor creates three naming-scheme
 * collections and fills only the device one. It also picks this device's attention-LED clearer
 * from the host by the device's index. Subclasses fill the input and output collections through
 * the two protected helpers, and disposal drops all three collections.
 */
using System.Collections.Generic;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.IODevice.StageBox;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.IO.Device
{
    public abstract class StageBoxViewModel : DeviceViewModelBase
    {
        #region fields
        NamingSchemeCollection mDeviceNamingSchemes;
        NamingSchemeCollection mInputsNamingSchemes;
        NamingSchemeCollection mOutputsNamingSchemes;
        LedSwitchAssignerControlViewModel mClearAttentionLeds;
        #endregion

        #region ctor
        protected StageBoxViewModel (IHostsDevices devicesHost, StageBoxSettingsBase settings, string namesPrefix)
            : base(devicesHost, settings)
        {
            // The collections must exist before DeployMenuAndAddCommand runs, because it adds to
            // DeviceNamingSchemes and would otherwise throw a NullReferenceException.
            DeviceNamingSchemes = new NamingSchemeCollection();
            InputsNamingSchemes = new NamingSchemeCollection();
            OutputsNamingSchemes = new NamingSchemeCollection();

            DeployMenuAndAddCommand(namesPrefix);

            var attentionLedsClearers = devicesHost.AttentionLedsClearers;
            // Index comes from the base class. If the host array is too short, the device gets
            // null: with two clearers, a device at Index 2 has none.
            ClearAttentionLeds = attentionLedsClearers.Length > Index ? attentionLedsClearers[Index] : null;
        }
        #endregion

        #region properties
        public LedSwitchAssignerControlViewModel ClearAttentionLeds
        {
            get { return mClearAttentionLeds; }
            private set { mClearAttentionLeds = value; }
        }

        /// <summary>
        /// A Collection of the NamingSchemes used to display information about this device.
        /// </summary>
        public NamingSchemeCollection DeviceNamingSchemes
        {
            get { return mDeviceNamingSchemes; }
            private set { mDeviceNamingSchemes = value; }
        }

        /// <summary>
        /// A Collection of the NamingSchemes used to display information about this device's inputs.
        /// </summary>
        public NamingSchemeCollection InputsNamingSchemes
        {
            get { return mInputsNamingSchemes; }
            private set { mInputsNamingSchemes = value; }
        }

        /// <summary>
        /// A Collection of the NamingSchemes used to display information about this device's outputs.
        /// </summary>
        public NamingSchemeCollection OutputsNamingSchemes
        {
            get { return mOutputsNamingSchemes; }
            private set { mOutputsNamingSchemes = value; }
        }

        /// <summary>
        /// All of the current stagebox devices extend the daisy chain.
        /// </summary>
        public override bool IsDaisyChainable
        {
            get { return true; }
        }
        #endregion

        #region methods
        /// <summary>
        /// Adds each scheme built for this device under the given prefix to DeviceNamingSchemes.
        /// Because it is called from the constructor, the builder receives an instance whose
        /// subclass constructors have not run yet.
        /// </summary>
        void DeployMenuAndAddCommand (string namesPrefix)
        {
            var namingSchemes = StandardNamingSchemes.BuildAllForDevice(this, namesPrefix);
            foreach (var namingScheme in namingSchemes)
            {
                DeviceNamingSchemes.Add(namingScheme);
            }
        }

        /// <summary>
        /// Nothing here clears InputsNamingSchemes, so each call adds its schemes to whatever
        /// earlier calls left.
        /// </summary>
        protected void AddStandardInputsNamingSchemes (IEnumerable<IIo> inputs)
        {
            var namingSchema = StandardNamingSchemes.BuildAllForInputRange(inputs);

            foreach (var item in namingSchema)
            {
                InputsNamingSchemes.Add(item);
            }
        }

        /// <summary>
        /// Works like the inputs helper, but builds output-range schemes into OutputsNamingSchemes.
        /// </summary>
        protected void AddStandardOutputsNamingSchemes (IEnumerable<IIo> outputs)
        {
            var namingSchema = StandardNamingSchemes.BuildAllForOutputRange(outputs);

            foreach (var item in namingSchema)
            {
                OutputsNamingSchemes.Add(item);
            }
        }

        protected override void Dispose (bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Only the references are dropped, and the schemes themselves are not disposed
                    // here. After disposal the three getters return null.
                    DeviceNamingSchemes = null;
                    InputsNamingSchemes = null;
                    OutputsNamingSchemes = null;
                }
            }
            finally
            {
                // The finally block lets base disposal run even if clearing the collections
                // throws.
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
