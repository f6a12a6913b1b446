using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    /// <summary>Builds the input and output device io objects of the stage box.</summary>
    internal sealed class ContextTypeMemoryResolver : DeviceIOBuilder
    {
        #region Private Fields
        /// <summary>The resource importer that supplies the parameter range builder for the channels.</summary>
        private ResourceImporter resourceImporter;

        /// <summary>The number of inputs to build.</summary>
        private ushort inputCount;

        /// <summary>The number of outputs to build.</summary>
        private ushort outputCount;
        #endregion Private Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ContextTypeMemoryResolver"/> class.
        /// </summary>
        /// <param name="resourceImporter">
        /// The <see cref="ResourceImporter"/>.
        /// </param>
        public ContextTypeMemoryResolver(ResourceImporter resourceImporter)
        {
            // Every channel built later takes its parameter range builder from this importer.
            this.resourceImporter = resourceImporter;
        }

        #endregion Constructors

        #region Public Properties
        /// <summary>Gets or sets the input count.</summary>
        public ushort InputCount
        {
            get
            {
                return inputCount;
            }
            set
            {
                inputCount = value;
            }
        }

        /// <summary>Gets or sets the output count.</summary>
        public ushort OutputCount
        {
            get
            {
                return outputCount;
            }
            set
            {
                outputCount = value;
            }
        }
        #endregion Public Properties

        #region Public Methods and Operators
        /// <summary>
        /// Build the <see cref="DeviceIO"/> for the <see cref="ContextTypeMemoryResolver"/>.
        /// </summary>
        /// <param name="ioFamilyProfile">
        /// The <see cref="IoFamilyProfile"/> for the new <see cref="DeviceIO"/>.
        /// </param>
        /// <returns>
        /// The <see cref="DeviceIO"/>.
        /// </returns>
        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            // InputCount and OutputCount must be set before this call, since each style reads its
            // count at build time.
            switch (ioFamilyProfile.IoStyle)
            {
                // Only Macro and Accumulator styles map to channel objects here; Editor is
                // rejected outright instead of falling to the default case.
                case IoStyle.Editor:
                    throw new System.ArgumentException();
                case IoStyle.Macro:
                    // Inputs are numbered from 1, so InputCount 3 builds channels 1, 2 and 3; a
                    // count of 0 yields an empty array rather than an error.
                    return Enumerable.Range(1, (int)InputCount)
                        .Select(index => new EditorSerializerMemoryResolver(ioFamilyProfile.Slot, index, resourceImporter.ParameterRangeBuilder))
                        .ToArray<DeviceIO>();
                case IoStyle.Accumulator:
                    // Outputs follow the same 1-based numbering as inputs, with OutputCount
                    // setting how many are built.
                    return Enumerable.Range(1, (int)OutputCount)
                        .Select(index => new ActivityInvokerMemoryResolver(ioFamilyProfile.Slot, index, resourceImporter.ParameterRangeBuilder))
                        .ToArray<DeviceIO>();
                default:
                    // Any style beyond the three listed is treated as out of range.
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Disposes this object and the managed resources it holds.
        /// </summary>
        /// <param name="canDisposeManagedResources">indicates that we should dispose managed resources</param>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    // The importer is only released, not disposed, because this class never
                    // created it.
                    this.resourceImporter = null;
                }
            }
            finally
            {
                // The base class is always disposed, even if releasing the fields throws.
                base.Dispose(canDisposeManagedResources);
            }
        }
        #endregion Public Methods and Operators
    }
}
