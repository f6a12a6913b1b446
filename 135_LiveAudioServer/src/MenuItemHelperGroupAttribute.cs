/*
 * Forces redundancy on for every primary MADI port of a BulkIO controller while the console runs
 * at 96 kHz, and turns it off at any other rate. The rate is read once from
 * ConsoleSampleRateStatus at construction and then kept current through the controller's
 * SampleRateChanged event. Each new value of ReplacePathAndClearServer is pushed onto all
 * RedundancyEnabledStateFunction objects through SplitClientAndClearServer.
 */
using System.Collections.Generic;
using System.Linq;

using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    public class MenuItemHelperGroupAttribute
    {
        // injection
        private readonly BulkIOFamilyController filterSetAndpropStoreLength;

        // members
        private bool handlerTokenAndpropStoreLength;

        private SampleRate childQueryAndgeneratorList;

        /// <summary>
        /// Both asserts must hold: a null controller or an unset console sample rate is rejected
        /// before the rate's Value is read.
        /// </summary>
        public MenuItemHelperGroupAttribute(BulkIOFamilyController handlerCount)
        {
            PriroraAssert.Assert(handlerCount != null);
            PriroraAssert.Assert( ConsoleSampleRateStatus.Instance.SampleRate != null );
            filterSetAndpropStoreLength = handlerCount;
            childQueryAndgeneratorList = ConsoleSampleRateStatus.Instance.SampleRate.Value;
            // Setting the property here already loads the initial forcing state onto all ports,
            // before any event has fired.
            ReplacePathAndClearServer = QuoteSelectionAndClearServer();
            filterSetAndpropStoreLength.SampleRateChanged += ReplaceMenuAndClearServer;
            filterSetAndpropStoreLength.ClearedSnapshotData += ListAndClearServer;
        }

        private bool QuoteSelectionAndClearServer()
        {
            // Sr96Khz gives true; any other stored rate gives false.
            return childQueryAndgeneratorList == SampleRate.Sr96Khz;
        }

        public BulkIOFamilyController OpenStoreAndClearServer
        {
            get { return filterSetAndpropStoreLength; }
        }

        private IEnumerable< RedundancyEnabledStateFunction > UnregisterMenuItemAndClearServer
        {
            get
            {
                // Evaluated lazily on each enumeration, so only the ports present in the
                // controller at the moment of a set are updated.
                return filterSetAndpropStoreLength.MadiPortRangeControllers.SelectMany( 
                    portRange => portRange.PrimaryMadiPortControllers.Select( port => port.RedundancyEnabledStateFunction ) );
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether redundancy is forced on. When set, the new value is loaded onto all redundancy functions.
        /// </summary>
        public bool ReplacePathAndClearServer
        {
            get { return handlerTokenAndpropStoreLength; }

            protected set { handlerTokenAndpropStoreLength = value; SplitClientAndClearServer(); }
        }

        public virtual void CheckMenuItemAndClearServer()
        {
            ReplacePathAndClearServer = QuoteSelectionAndClearServer();
        }

        /// <summary>
        /// Re-loads the forced redundancy state onto all functions.
        /// </summary>
        protected void SplitClientAndClearServer()
        {
            foreach ( RedundancyEnabledStateFunction function in UnregisterMenuItemAndClearServer )
            {   function.ForcingRedundancyOn = ReplacePathAndClearServer; }
        }

        private void ReplaceMenuAndClearServer(object handlerCount, SampleRateEventArgs generatorList)
        {
            childQueryAndgeneratorList = generatorList.SampleRate;
            CheckMenuItemAndClearServer();
        }

        /// <summary>
        /// After snapshot data is cleared, the forcing state is reapplied from the stored rate,
        /// which is not re-read here.
        /// </summary>
        private void ListAndClearServer(object handlerCount, System.EventArgs generatorList)
        {
            ReplacePathAndClearServer = QuoteSelectionAndClearServer();
        }
    }
}
