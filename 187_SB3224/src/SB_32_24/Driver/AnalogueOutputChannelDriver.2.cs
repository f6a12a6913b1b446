using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.IODevice.Parameter;
using PRIRORA.WelveZo;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SB_32_24;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
    /// <summary>
    /// This class encapsulates a group of device parameters and behaviours that control and monitor the SB SuperMAD’s eight analogue line 
    /// output channels.
    /// </summary>
    internal sealed class AnalogueOutputChannelDriver : AudioOutputChannel,
        ISnapshottable<AnalogueOutputParameterId>, ISnapshottable
    {
        /// <summary>
        /// One trace source is shared by every analogue output channel.
        /// </summary>
        static readonly SeverityTraceSource s_trace = new SeverityTraceSource("SB_32_24.Driver.AnalogueOutputChannelDriver");
        #region Component creation
        /// <summary>
        /// Creates the analogue output driver <see cref="Island"/> objects.
        /// </summary>
        /// <param name="slot">The <see cref="Slot"/> the ADO component belongs to.</param>
        /// <param name="baseIndex">The zero-based  index of the first ADO object to open.</param>
        /// <param name="count">The number of ADO driver objects to create. </param>
        /// <returns>An array containing the driver objects.</returns>
        public static AnalogueOutputChannelDriver[] Open(Slot slot, ushort baseIndex, ushort count)
        {
            // A null slot is rejected here rather than inside each channel's domains builder.
            PriroraAssert.Assert(slot != null, "slot != null");

            // Enumerable.Range takes an int start and count, so the ushort arguments widen without
            // loss; a count of zero yields an empty array, and indices run from baseIndex to
            // baseIndex + count - 1.
            AnalogueOutputChannelDriver[] returnValue = Enumerable.Range(baseIndex, count).Select(index =>
                                                    new AnalogueOutputChannelDriver(slot, index)).ToArray();

            // The constructor either returns an object or throws, so these checks only catch a
            // later change that filters or drops entries.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, driver => driver != null), "returnValue.All(!null)");

            // Entries appear in ascending channel order starting at baseIndex.
            return returnValue;
        }
        #endregion

        #region Private (hardware facing) parameters
        /// <summary>
        /// Creates an <see cref="AnalogueOutputChannelDriver"/> object.
        /// </summary>
        /// <param name="slot">The <see cref="Slot"/> the ADO block belongs to.</param>
        /// <param name="index">The zero-based index of the ADO block.</param>
        AnalogueOutputChannelDriver(Slot slot, int index)
            : base(new AudioChannelDomainsBuilder(slot, index, 1, IoStyle.Output))
        {
        }
        #endregion

        /// <summary>
        /// Parameter names are built from this prefix, so changing it renames every output
        /// parameter and breaks any stored reference to the old names.
        /// </summary>
        protected override string ParameterNamePrefix { get { return "SB_32_24.AnalogueOutput."; } }

        /// <summary>
        /// Gets the <see cref="IDeviceParameterController"/> associated with the <see cref="BaseObject"/>.
        /// </summary>
        /// <remarks>
        /// This method is provided so Action classes can test for  <see cref="BaseObject"/> type, check the Actions's 
        /// compatibility with the associated object and create the correct kind of device parameter for the Action. 
        /// </remarks>
        /// <returns>An appropriate controller for the object.</returns>
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder() { return deviceParametersBuilder; }

        #region ISnapshottable implementation

        /// <summary>
        /// Gets the parameters that take part in snapshots.
        /// </summary>
        EnumeratedParametersCollection<AnalogueOutputParameterId> ISnapshottable<AnalogueOutputParameterId>.SnapshotParameters { get { return parameters; } }

        /// <inheritdoc cref="TempestDanteIoDeviceSnapshottingExtensions.TakeSnapshot{TId}" />
        Dictionary<object, object> ISnapshottable.TakeSnapshot() { return this.TakeSnapshot(); }

        /// <inheritdoc cref="TempestDanteIoDeviceSnapshottingExtensions.ApplySnapshot{TId}" />
        bool ISnapshottable.ApplySnapshot(Snapshot snapshot) { return this.ApplySnapshot(snapshot); }

        #endregion

        /// <summary>
        /// Gets a <see cref="StringDeviceParameter"/> that can be used to read but not edit the default name of this instance.
        /// </summary>
        public override StringDeviceParameter DefaultNameParameter { get { return deviceNameParameter; } }

        /// <summary>
        /// Gets a <see cref="StringDeviceParameter"/> that can be used to read and edit the name of this instance.
        /// </summary>
        public override StringDeviceParameter NameParameter { get { return nameParameter; } }

        #region Private members

        #region Private device parameters
        /// <summary>
        /// Builder for the device parameters of this object.
        /// </summary>
        IBuildsRenraTroDeviceParameters deviceParametersBuilder;
        /// <summary>
        /// Container for all of the parameters in this component that implement <see cref="EnumeratedIqParameter"/>.
        /// </summary>
        EnumeratedParametersCollection<AnalogueOutputParameterId> parameters;
        /// <summary>
        /// Interface to a individual parameter that can edit and read the DSP friendly name.
        /// </summary>
        StringDeviceParameter deviceNameParameter;
        /// <summary>
        /// Interface to a CoS parameter that can edit and read the DSP friendly name.
        /// </summary>
        StringDeviceParameter nameParameter;
        #endregion

        ///<inheritdoc />
        public override SeverityTraceSource Trace { get { return s_trace; } }
        #endregion
    }
}
