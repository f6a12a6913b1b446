using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Linq;

namespace LiveAudioServer
{
    /// <summary>
    /// Specifies the path to follow according to the address when routing the rehearsal signal.  This class 
    /// combines the Live Console IO and the <see cref="RehearseModeClient" />.
    /// </summary>
    public class AssistantStackActivityQueue : RehearseModeClient
    {
        /// <summary>
        /// The <see cref="ISpecifiesRehearsalPaths"/> instance. 
        /// </summary>
        private readonly MenuQueueDriveConverter rehearsalPathsSpecifier;

        /// <summary>
        /// Constructor.
        /// </summary>
        public AssistantStackActivityQueue()
        {
            // The handler is subscribed before the initial read, so a change after construction
            // still updates SampleRate.
            ConsoleSampleRateStatus.Instance.SampleRateChanged += OnSampleRateChanged;
            // Value is read directly, so the current sample rate must already be set when this is
            // constructed.
            SampleRate = ConsoleSampleRateStatus.Instance.SampleRate.Value;
            rehearsalPathsSpecifier = new MenuQueueDriveConverter( );
        }

        /// <summary>
        /// A map of subhost ID with its regularity.
        /// </summary>
        private static readonly Dictionary<SubHostID, AssignerRegularity> subHostRegularities = MenuQueueDriveConverter.CleanAspect.ToDictionary(t => t.ToSubHostId(), t => t);

        /// <summary>
        /// Gets the <see cref="ISpecifiesRehearsalPaths"/> instance. 
        /// </summary>
        public override ISpecifiesRehearsalPaths RehearsalPathsSpecifier
        {
            get { return rehearsalPathsSpecifier; }
        }

        /// <summary>
        /// Gets the regularity for the map.
        /// </summary>
        /// <param name="address">The address to map.</param>
        /// <returns>The regularity, returns <see cref="AssignerRegularity.None"/> if address subhost doesn't exist.</returns>
        public override AssignerRegularity GetRegularityFromAddress(Address address)
        {
            // The address subhost is cast straight to SubHostID; an unmapped value returns None
            // rather than throwing.
            var subhost = (SubHostID) address.SubHost;
            if (!subHostRegularities.ContainsKey(subhost))
            {
                return AssignerRegularity.NotSet;
            }
            return subHostRegularities[subhost];
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public override AssignerControlLocation AssignerControlLocation
        {
            get { return AssignerControlLocation.Here; }
        }

        /// <summary>
        /// <inheritdoc/>.
        /// </summary>
        public override AssignerFunctionLocation AssignerFunctionLocation
        {
            get { return AssignerFunctionLocation.Here; }
        }

        /// <summary>
        /// Connects to <see cref="ConsoleSampleRateStatus.SampleRateChanged"/> and updates <see cref="Client.SampleRate"/> accordingly.
        /// </summary>
        /// <param name="sender">The sample rate status instance.</param>
        /// <param name="e">Sample rate event args.</param>
        private void OnSampleRateChanged( object sender, SampleRateEventArgs e )
        {
            // The sender is cast to SampleRateStatus, so the event must only be raised by that
            // type.
            SampleRate = ((SampleRateStatus)sender).SampleRate.Value;
        }
    }
}
