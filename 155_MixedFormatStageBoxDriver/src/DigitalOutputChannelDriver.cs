using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace PRIRORA.MixedFormatStageBox.Driver
{
	/// <summary>
	/// The driver for an audio channel containing digital outputs on a Mixed Format stagebox.
	/// </summary>
	/// <remarks>Output channels do not require ownership.</remarks>
	internal sealed class DigitalOutputChannelDriver : AudioOutputChannel, ISnapshottable<DigitalOutputParameterId>
	{
		private IBuildsRenraTroDeviceParameters m_currentCategory;
		private EnumeratedParametersCollection<DigitalOutputParameterId> m_enumeratedParameters;
		private readonly ushort m_number;
		private StringDeviceParameter m_defaultNameParameter;
		private StringDeviceParameter m_nameParameter;
		private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MixedFormatStageBox.Driver.DigitalOutputChannelDriver");

		/// <summary>
		/// Private, so Build is the only way to create one. The base constructor has already bound
		/// the domains that the channel number is derived from.
		/// </summary>
		private DigitalOutputChannelDriver( IProvidesChannelDomains domainsProvider ) : base( domainsProvider )
		{
			// First() throws InvalidOperationException if the domains provider supplies no
			// components.
			m_number = RensaviaAudioHelpers.GetMonoChannelNumber( NetIO.Index, NetComponents.First().Index );
		}

		/// <summary>
		/// Create new instances of each <see cref="DigitalOutputChannelDriver"/> for a stagebox.
		/// </summary>
		/// <param name="slot">The parent <see cref="Slot"/> of the stagebox.</param>
		/// <param name="numberOfChannels">The number of channels which are on the stagebox.</param>
		/// <returns>An array of <see cref="DigitalOutputChannelDriver"/> which group constituent domains of the stagebox into pairs.</returns>
		public static DigitalOutputChannelDriver[] Build( Slot slot, ushort numberOfChannels )
		{
			// Checked before the query runs. The lambdas below capture slot and only execute at
			// ToArray.
			PriroraAssert.Assert( slot != null, "slot != null" );
			// Integer division: 8 channels give pairs 1 to 4 with two drivers each, 8 in total. An
			// odd count such as 7 gives 3 pairs and 6 drivers, and the length assert below fails.
			// Zero channels give an empty array.
			DigitalOutputChannelDriver[] pairs = Enumerable.Range( 1, numberOfChannels / 2 ).SelectMany( pairNumber =>
			{
				// One provider per pair, numbered from 1 and shared by both channels of that pair.
				var channelDomainsProvider = new RensaviaAudioChannelDomainsProvider( slot, (uint)pairNumber, RoutingAssignerArgs.IoStyle.Output, 1 );
				return RensaviaAudioHelpers.NumbersInPair.Select( numberInPair => new DigitalOutputChannelDriver( channelDomainsProvider.GetDomainsProvider( numberInPair ) ) );
			} ).ToArray();
			// For an even count this holds only when NumbersInPair has exactly two entries.
			PriroraAssert.Assert( pairs.Length == numberOfChannels );
			PriroraAssert.Assert( PriroraAssert.ForAll( pairs, driver => driver != null ) );
			return pairs;
		}

		/// <summary>
		/// Gets the prefix for parameter names.
		/// </summary>
		protected override string ParameterNamePrefix => "MixedFormatStageBox.DigitalOutput.";

		public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
		{
			return m_currentCategory;
		}

		EnumeratedParametersCollection<DigitalOutputParameterId> ISnapshottable<DigitalOutputParameterId>.SnapshotParameters => m_enumeratedParameters;

		/// <summary>
		/// The cast selects the typed helper for DigitalOutputParameterId, as in the other
		/// snapshottable drivers.
		/// </summary>
		Dictionary<object, object> ISnapshottable.TakeSnapshot()
		{
			return TempestDanteIoDeviceSnapshottingExtensions.TakeSnapshot( (ISnapshottable<DigitalOutputParameterId>)this );
		}

		bool ISnapshottable.ApplySnapshot( Snapshot snapshot )
		{
			return TempestDanteIoDeviceSnapshottingExtensions.ApplySnapshot( (ISnapshottable<DigitalOutputParameterId>)this, snapshot );
		}

		/// <inheritdoc />
		public override ushort Number => m_number;

		/// <inheritdoc />
		public override StringDeviceParameter DefaultNameParameter => m_defaultNameParameter;

		/// <inheritdoc />
		public override StringDeviceParameter NameParameter => m_nameParameter;

		/// <summary>
		/// Gets the Trace for the connection monitor log.
		/// </summary>
		public override SeverityTraceSource Trace => s_trace;
	}
}
