using System.Collections.Generic;
using System.Diagnostics;

using PRIRORA.GraphicsAssignerLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Shared.Helper
{

    /// <summary>
    /// Manages ChannelViewSpill instances.
    /// </summary>
    public class ChannelViewSpillManager : Singleton<ChannelViewSpillManager> // Purpose of singleton here is one public entry point - thread safe setup
    {
        #region Log
        private static readonly SeverityTraceSource log = new SeverityTraceSource("ChannelViewSpillManager");
        #endregion

        #region Initialise
        /// <summary>
        /// Initialises and sets up ChannelViewSpill instances for each ChannelView in the system.
        /// </summary>
        /// <param name="uiBankSize">The size of the UI bank.</param>
        /// <param name="maxChannelViews">The number of ChannelViews in the system.</param>
        public void Initialise(int uiBankSize, int maxChannelViews)
        {
            // Initialise must run only once, because it replaces the dictionary and would create
            // duplicate assigner hookups.
            PriroraAssert.Assert(!this.initialised);

            this.channelViewSpills = new Dictionary<int, ChannelViewSpill>(maxChannelViews);

            // ChannelView numbers are 1-based, which matches the keys passed to
            // CreateReportingFunctionsForBank.
            for (int ii = 1; ii <= maxChannelViews; ++ii)
            {
                this.channelViewSpills[ii] = new ChannelViewSpill();
                this.channelViewSpills[ii].Initialise(ii, uiBankSize);
            }

            this.initialised = true;

            log.TraceEvent(TraceEventType.Information, 0, $"Initialised for {maxChannelViews} ChannelViews.");
        }

        /// <summary>
        /// Method calls through to the ChannelViewSpill to create reporting functions.
        /// </summary>
        /// <param name="bankGroupAssigner">BankGroupAssigner these functions will be assigned to. Used to work out where the cell/strips belong, and to register for bank changed messages</param>
        /// <param name="functionName">The AssignerFunction name.</param>
        /// <param name="bankSize">The size of the UI this BankGroupAssigner is providing data for.</param>
        /// <param name="channelViewNumber">The channelView these reporting function will be registered to</param>
        public void CreateReportingFunctionsForBank(BankGroupAssigner bankGroupAssigner, string functionName, int bankSize, int channelViewNumber)
        {
            // This must be called after Initialise; otherwise the dictionary is null.
            PriroraAssert.Assert(this.initialised);

            if (this.channelViewSpills.TryGetValue(channelViewNumber, out ChannelViewSpill channelViewSpill))
            {
                channelViewSpill.CreateReportingFunctionsForBank(bankGroupAssigner, functionName, bankSize);
                log.TraceEvent(TraceEventType.Verbose, 0, $"CreateReportingFunctionsForBank for ChannelView {channelViewNumber}");
            }
            else
            {
                // An unknown ChannelView number is logged and ignored instead of throwing.
                log.TraceEvent(TraceEventType.Error, 0, $"CreateReportingFunctionsForBank: ChannelView {channelViewNumber} doesn't exist in ChannelViewSpills dictionary.");
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// Dictionary of ChannelViewSpill's indexed on ChannelView number
        /// </summary>
        private Dictionary<int, ChannelViewSpill> channelViewSpills;

        /// <summary>
        /// Boolean flag whether ChannelViewSpillManager has been initialised - used to control control flow.
        /// </summary>
        private bool initialised;
        #endregion
    }
}
