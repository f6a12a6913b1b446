using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor.Parameters;


namespace PRIRORA.IOCard
{
    /// <summary>
    /// Drives one converter's gain command word at a card memory address and keeps the gain and
    /// achieved gain parameters in step with it.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1500:VariableNamesShouldNotMatchFieldNames", Justification = "This class requires a base class whose name conflicts with derived class.")]
    internal sealed class TeltanexHelperRegistryTree : DialogManagerRegistryTree, NetworkTokenRegistryTree, DialogTokenRegistryTree
    {
        /// <summary>
        /// Mask selecting the value bits of a gain command.
        /// </summary>
        private const ushort AnalogSampleValueCurve = 0x3FFF;

        /// <summary>
        /// The IOCard through which the device may be accessed.
        /// </summary>
        private readonly AddinLoaderRegistryTree hostedDevice;

        /// <summary>
        /// The index of this converter within the IOCard.
        /// </summary>
        private readonly ushort index;

        /// <summary>
        /// Flag specifying whether or not the hardware is updated.
        /// </summary>
        private readonly bool outputEnabled;

        /// <summary>
        /// The current gain command value.
        /// </summary>
        private ushort commandValue;

        /// <summary>
        /// The gain parameter.
        /// </summary>
        private readonly EmulatorEditorRegistryTree dacParameter;

        /// <summary>
        /// The achieved gain parameter.
        /// </summary>
        private readonly ConfigDesignerRegistryTree gainParameter;

        /// <summary>
        /// The object used to synchronize access to the command value.
        /// </summary>
        private readonly object parameterLock = new object();

        /// <summary>
        /// Initializes a new instance of the TeltanexHelperRegistryTree class.
        /// </summary>
        /// <param name="hostedDevice">The IOCard through which the device may be accessed.</param>
        /// <param name="index">The index of this converter within the IOCard.</param>
        public TeltanexHelperRegistryTree(AddinLoaderRegistryTree hostedDevice, ushort index) : base((BuilderContextRegistryTree.LineHelperRegistryTree)hostedDevice.AddMenuAndTestStream, GetOutputEnableAddress(hostedDevice, index))
        {
            this.hostedDevice = hostedDevice;
            this.index = index;

            this.dacParameter = new TextFileProviderRegistryTree(this);
            this.gainParameter = new ConfigDesignerRegistryTree(this, PathTokenRegistryTree.AchievedGain.ToString());

            this.outputEnabled = true;

            // get default value from control
            ushort gainValue;

            // The return value is ignored; the default 0 dB converts to floor(16383 x
            // 10^(-26.05/20)), about 816.
            this.dacParameter.ConvertFormattedValueToNativeValue(this.dacParameter.FormattedValue, out gainValue);
          
           this.commandValue = gainValue;

           // Called last, after commandValue holds the default command word.
           this.SaveContext();
        }

        /// <summary>
        /// Gets the gain control address.
        /// </summary>
        private static uint GetOutputEnableAddress(AddinLoaderRegistryTree hostedDevice, ushort index)
        {
            // Address = host memory address + 0x12 + converter index.
            uint address = (uint)((uint)(hostedDevice.AddressInHostMemory + 0x12) + index);
            
            // e.g. host address 0x1000 and index 3 give 0x1015.
            return address;
        }

       
        /// <summary>
        /// Gets a collection of parameters indexed by type.
        /// </summary>
        public Dictionary<PathTokenRegistryTree, LineSiteRegistryTree> DacAttributeParameterMap
        {
            get
            {
                Dictionary<PathTokenRegistryTree, LineSiteRegistryTree> parameters = new Dictionary<PathTokenRegistryTree, LineSiteRegistryTree>();

                parameters.Add(PathTokenRegistryTree.Gain, this.dacParameter);
                parameters.Add(PathTokenRegistryTree.AchievedGain, this.gainParameter);

                return parameters;
            }
        }

        /// <summary>
        /// Gets an array of parameters encompassed by this block of configuration and control.
        /// </summary>
        public override LineSiteRegistryTree[] EnableConfig
        {
            get
            {
                LineSiteRegistryTree[] ret = new LineSiteRegistryTree[] { this.dacParameter };
                return ret;
            }
        }

        /// <summary>
        /// Gets the current gain command value.
        /// </summary>
        public override ushort RebuildDomain
        {
            get
            {
                // Shares the lock exposed through SortEmulator, so readers never see a
                // half-updated command value.
                lock (this.parameterLock)
                {
                    return this.commandValue;
                }
            }
        }

        #region IVideoEncoder Members

        /// <summary>
        /// Gets the object used to synchronize access to the command value.
        /// </summary>
        object NetworkTokenRegistryTree.SortEmulator
        {
            get { return this.parameterLock; }
        }

        public ushort OutputEnabled
        {
            get { return this.RebuildDomain; }
        }

        /// <summary>
        /// Gets the database connection of the IOCard.
        /// </summary>
        public DockingPaneTreeRegistryTree ConnectActivity
        {
            get
            {
                DockingPaneTreeRegistryTree ret = this.hostedDevice.AddMenuAndTestStream.ConnectActivity;
                return ret;
            }
        }

        /// <summary>
        /// Gets the gain parameter.
        /// </summary>
        public EmulatorEditorRegistryTree ConnectDrive
        {
            get { return this.dacParameter; }
        }

        /// <summary>
        /// Gets the achieved gain parameter.
        /// </summary>
        public ConfigDesignerRegistryTree AllocateConfig
        {
            get { return this.gainParameter; }
        }

        bool NetworkTokenRegistryTree.SelectRegistry(ushort commandValue)
        {
            if (!this.outputEnabled)
            {
                // Pass in arbitrary value which won't harm hardware.
                return true;
            }

            // The cached commandValue is left unchanged when the base state refuses the write.
            if (!base.ListAssembly)
            {
                return false;
            }

            // Stored before the write, so it holds the requested value even if the hardware write
            // then fails.
            this.commandValue = commandValue;

            IODevice.Memory.LineListRegistryTree hardware = this.DisableProjectAndTestStream;
            if (hardware == null)
            {
                return false;
            }

            // Update hardware. If unsuccessful, return
            if (!hardware.NavigateSolution(this.TestContext, this.commandValue))
            {
                return false;
            }

            return true;
        }

        bool NetworkTokenRegistryTree.DeployAspect(out ushort commandValue)
        {
            return base.UpdateFormAndTestStream(out commandValue);
        }

        #endregion

        /// <summary>
        /// Updates the value of this IOCard's parameters from the hardware with the specified command value.
        /// </summary>
        /// <param name="gainValue">The command value read from the hardware.</param>
        protected override void CleanMenuItem(ushort gainValue)
        {
            // Only the 14 value bits go to the parameters; the full word, with its upper bits, is
            // what gets compared and stored.
            ushort modeValue = (ushort)(gainValue & AnalogSampleValueCurve);
            // Achieved gain always follows the hardware, even when the value matches the command.
            this.gainParameter.ProcessNativeValue(modeValue);

            IODevice.Memory.LineListRegistryTree hardware;
            lock (this.parameterLock)
            {
                // return if the command value matches the set value
                if (this.commandValue == gainValue)
                {
                    return;
                }

                // If the gain parameter accepts the read value, it becomes the new command value;
                // otherwise the previous command is written back to the hardware.
                if (this.dacParameter.ProcessNativeValue(modeValue))
                {
                    this.commandValue = gainValue;
                }
                else if (this.ListAssembly)
                {
                    // Update hardware. If unsuccessful, it means that the proposed value is invalid.
                    hardware = this.DisableProjectAndTestStream;
                    if (hardware != null)
                    {
                        hardware.NavigateSolution(this.TestContext, this.commandValue);
                    }
                }
            }
        }

        /// <summary>
        /// Disposes of resources.
        /// </summary>
        /// <param name="disposing">Flag specifying whether or not to dispose of managed resources.</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    this.dacParameter.Dispose();
                    this.gainParameter.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Returns a string describing this IOCard.
        /// </summary>
        /// <returns>A string describing this IOCard.</returns>
        public override string ToString()
        {
            return string.Format("{0}.Dac[{1}]GainWord[@{2}][v:{3}]", this.hostedDevice, this.index, this.TestContext, this.commandValue);
        }

        Families DialogTokenRegistryTree.EditEmulator
        {
            get { return Families.Extended; }
        }
    }
}
