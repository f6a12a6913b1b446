/*
 * Base driver for a primary MADI port that is tied to a hardware MADI connector. Its indices and
 * sample rate come from that connector, and the sample rate stays in sync through the connector's
 * SampleRateChanged event. The redundancy rank is derived from the scheme and the connector index.
 * The port's display name comes from the environment when one is present, and from the connected
 * I/O range otherwise.
 */
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib;

using System;
using System.Text;

namespace PRIRORA.BulkIO
{
    // Primary MADI port driver intended to coordinate port pairs, M.2.1 and M.2.2 \see Jira-ENP-453
    public abstract class PrimaryMadiPortDriver : MadiPortDriver
    {
        /// <summary>
        /// Optional; when null, NameWithinHost falls back to the built-in naming.
        /// </summary>
        private readonly IMadiPortEnvironment madiPortEnvironment;

        /// <summary>
        /// Enables a secondary MADI port (used for either main or backup MADI port) to access the ~DSP-Core MADI
        /// connector it is connected to.
        /// </summary>
        public MadiConnector MadiConnector { get { return this.madiConnector; } }

        private readonly MadiConnector madiConnector;

        protected PrimaryMadiPortDriver(MadiConnector madiConnector, IMadiPortEnvironment madiPortEnvironment = null) :
            base(madiConnector.Index, madiConnector.LockStatusIndex, madiConnector.RedundancyStatusIndex)
        {
            PriroraAssert.Assert(madiConnector != null);
            this.madiConnector = madiConnector;
            this.madiPortEnvironment = madiPortEnvironment;

            // The constructor subscribes before reading the current rate and expects that rate to
            // be known already. Later changes arrive through HandleSampleRateChanged.
            SampleRateStatus sampleRateStatus = MadiConnector.SampleRateStatus;
            sampleRateStatus.SampleRateChanged += HandleSampleRateChanged;
            SampleRate? sampleRate = sampleRateStatus.SampleRate;
            PriroraAssert.Assert(sampleRate != null);
            SampleRate = (SampleRate)sampleRate;
        }

        public sealed override void ConfigureRedundancy(RedundancyScheme redundancyScheme, bool isReadOnly = false, bool? enable = default(bool?))
        {
            RedundancyRank redundancyRank = GetRedundancyRank(redundancyScheme);
            ConfigureRedundancy(redundancyScheme, redundancyRank, isReadOnly, enable);
        }
        
        private RedundancyRank GetRedundancyRank(RedundancyScheme redundancyScheme)
        {
            switch(redundancyScheme)
            {
                case (RedundancyScheme.OddEvenAdjacent):
                {
                    // Under OddEvenAdjacent, odd connector indices are backups and even ones are
                    // mains. For example, index 3 is Backup and index 2 is Main.
                    return (MadiConnector.Index % 2) != 0 ? RedundancyRank.Backup : RedundancyRank.Main;
                }
                case (RedundancyScheme.Parallel):
                case (RedundancyScheme.None):
                {
                    return RedundancyRank.Main;
                }
                default:
                {
                    // Any scheme other than OddEvenAdjacent, Parallel or None throws.
                    throw new ArgumentOutOfRangeException("scheme");
                }
            }
        }
        public override string NameWithinHost
        {
            get
            {
                // Environment naming is used only when both an environment and a host are present.
                if (this.madiPortEnvironment != null && Host != null)
                    return this.madiPortEnvironment.GetPortName(IndexOnHost, Host.Name, AssociateWithGroup, Host.Index);

                // Fallback to default naming convention when operating outside the context of an environment.

                StringBuilder name = new StringBuilder();

                if (Host != null)
                {
                    if (LabelWithinHost != null)
                        name.Append(LabelWithinHost).Append(" ");

                    name.Append(Host.Name).Append(" ");
                }

                ushort connectedIOCount = this.MadiConnector.ConnectedIOCount;

                // Each port covers a block of ConnectedIOCount I/Os. For example, IndexOnHost 1
                // with 8 I/Os gives "9-16", preceded by the label and host name when a host
                // exists.
                int firstIOOneBased = this.IndexOnHost * connectedIOCount + 1;
                int lastIOOneBased = firstIOOneBased + connectedIOCount - 1;

                name.Append(firstIOOneBased).Append("-").Append(lastIOOneBased);

                return name.ToString();
            }
        }
        private void HandleSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            // The new rate is read from the sender's status rather than from the event arguments.
            SampleRate? sampleRate = ((SampleRateStatus)sender).SampleRate;
            PriroraAssert.Assert(sampleRate != null);
            this.SampleRate = (SampleRate)sampleRate;
        }
    }
}
