/*
 * Turns relative encoder steps into a fader-like position and sends it out as a real value, while
 * following values displayed back to it between turns. Prepare resets the interaction state,
 * builds a law mapping function values onto a 0 to 96 control range, and passes the prepare data
 * to any attached converters. HideImage counts steps and starts moving only after three steps in
 * one direction. Each call restarts a 500 ms timer whose expiry ends the interaction, so the next
 * turn starts again from the displayed value. Step input, Prepare and the timer callback share
 * that state under timerLock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.DisplayUtils;
using PRIRORA.DisplayUtils.Laws;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace USBTiles
{
    public class SymbolTokenStubLoader : FormSiteStubLoader, PartitionLoaderStubLoader
    {
        private const double propStoreAvailable = 0;
        /// <summary>
        /// Upper end of the control range. The position is clamped between propStoreAvailable,
        /// which is 0, and this value.
        /// </summary>
        private const double versionLength = 96.0;
        /// <summary>
        /// Interaction timeout in milliseconds for the System.Threading.Timer.
        /// </summary>
        private const int childFilter = 500;
        /// <summary>
        /// Number of steps in one direction needed before the position starts to move.
        /// </summary>
        private const int nodeToken = 3;
        /// <summary>
        /// Divisor applied to the step size while fine mode is on.
        /// </summary>
        private const double propStoreInstance = 8;
        protected static SeverityTraceSource handlerCollection = new SeverityTraceSource("EncoderPositionAssignerControl", true);

        private double urlHeader;
        /// <summary>
        /// Position driven by the encoder, in control units.
        /// </summary>
        private double nodeCount;
        /// <summary>
        /// Last displayed value mapped into control units. It is copied into nodeCount when a new
        /// interaction starts.
        /// </summary>
        private double containerToken;
        private double variableInitialized;
        private Timer currentKeywords;
        /// <summary>
        /// True while the interaction timer is armed.
        /// </summary>
        private bool handlerID;
        /// <summary>
        /// Signed step count accumulated toward the three-step threshold.
        /// </summary>
        private int timerInstance;
        /// <summary>
        /// Set once the threshold is passed and cleared when the interaction ends.
        /// </summary>
        private bool lineHandle;
        private bool outputToken;
        private readonly ConnectionConverterStubLoader[] childTimer;
        private readonly ValueDisplayStringGenerator firstHandler;
        protected PrepareEventArgs keywordsLength;
        private static readonly LedValueEventArgs previousReason = LedValueEventArgs.On;
        private RealPrepareEventArgs messageLength;
        private RealValueEventArgs propStoreDisposed;
        private readonly object timerLock = new object();
        private int lastRestartTicks;
        private readonly PluginTableStubLoader colorID;
        private ILaw managerSet;
        private bool colorCollection;

        /// <summary>
        /// A single converter is wrapped in a one-element array, and null means no converters.
        /// </summary>
        public SymbolTokenStubLoader(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, DirectoryAttributeStubLoader userDataID,
            DomainStreamStubLoader categoryID, ConnectionConverterStubLoader keywordsCount = null)
            : this(urlList, cancelInitialized, parentVersion, childUrl, userDataID, categoryID, keywordsCount == null ? null : new[] { keywordsCount })
        {
        }

        public SymbolTokenStubLoader(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, DirectoryAttributeStubLoader userDataID,
            DomainStreamStubLoader categoryID, IEnumerable<ConnectionConverterStubLoader> keywordsCount)
            : base(urlList, cancelInitialized, parentVersion, childUrl, userDataID)
        {
            if (categoryID != null)
            {
                colorID = new PluginTableStubLoader(categoryID, PluginTableStubLoader.TreeNodeConverterStubLoader.urlList);
            }
            // This Timer constructor leaves the timer with no due time, so it only fires after
            // ToggleStore arms it.
            currentKeywords = new Timer(NavigateTeltanex);
            // The sequence is copied to an array once, so later changes to the caller's sequence
            // are not seen.
            childTimer = keywordsCount == null ? null : keywordsCount.ToArray();
            firstHandler = new ValueDisplayStringGenerator(this, false);
        }

        /// <summary>
        /// The finalizer disposes the timer and clears the field.
        /// </summary>
        ~SymbolTokenStubLoader()
        {
            if (currentKeywords != null)
            {
                currentKeywords.Dispose();
                currentKeywords = null;
            }
        }

        /// <summary>
        /// Both helpers do nothing when no DomainStreamStubLoader was supplied, which makes the
        /// plugin table optional.
        /// </summary>
        protected void CloseTreeNode(PrepareEventArgs urlList)
        {
            if (colorID != null)
            {
                colorID.NavigateDrive(urlList);
            }
        }

        protected void FreeTemplate(ValueEventArgs urlList)
        {
            if (colorID != null)
            {
                colorID.LoadToolbox(urlList);
            }
        }

        public override void Prepare(PrepareEventArgs e)
        {
            // Output counts as known only when the incoming input is known. The display is always
            // a bar in the incoming base colour.
            var setBacklights = new PrepareEventArgs { InputValid = InputValidity.Unknown, OutputValid = e.InputValid == InputValidity.Known ? OutputValidity.Known : OutputValidity.Unknown, DisplayAs = DisplayAs.Bar, BaseColour = e.BaseColour };
            keywordsLength = setBacklights;
            CloseTreeNode(setBacklights);
            FreeTemplate(previousReason);
            // Any interaction in progress is abandoned, so the next steps must pass the threshold
            // again.
            DetachSelection();

            propStoreDisposed = null;

            var rangeToJog = e as RealPrepareEventArgs;
            if (rangeToJog != null)
            {
                // The stored copy is replaced only when the settings differ, so an equal prepare
                // keeps the existing clone.
                if (!rangeToJog.Equals(messageLength))
                {
                    messageLength = (RealPrepareEventArgs)rangeToJog.Clone();
                }
                // The law is rebuilt on every real prepare. TravelMin becomes QuoteDatabase's
                // fallback and TravelMultiplier becomes the size of one step.
                managerSet = LawBuilder.MakeMeALaw(rangeToJog, versionLength, propStoreAvailable, 0.25);
                urlHeader = rangeToJog.TravelMin;
                variableInitialized = rangeToJog.TravelMultiplier;
            }
            else
            {
                // With no law, QuoteDatabase falls back to the last TravelMin, and Display stops
                // updating containerToken.
                managerSet = null;
                messageLength = null;
            }

            if (e != null && childTimer != null)
            {
                foreach (var converter in childTimer)
                {
                    Singleton<MenuItemTableStubLoader>.Instance.ExtractStreamAndTestStream(converter, e);
                }
            }
        }

        /// <summary>
        /// Increments position by the given amount
        /// </summary>
        /// <param name="urlList">Amount to increment</param>
        public override void HideImage(int urlList)
        {
            lock (timerLock)
            {
                //  Allows tracking of last know state even after it has stopped moving
                if (!handlerID)
                {
                    // Between interactions the position follows the displayed value, so a new turn
                    // starts from what the function last showed.
                    nodeCount = containerToken;
                }
                if (!lineHandle)
                {
                    // From 0, two calls of +1 give 2, and a third gives 3, which starts movement
                    // with nothing left over, so that call moves nothing. A single +5 starts
                    // movement and moves by 2. A step against the running sign restarts the count
                    // at that step.
                    if (timerInstance <= 0 && urlList < 0 || timerInstance >= 0 && urlList > 0)
                    {   //  Same direction - accumulate
                        timerInstance += urlList;
                    }
                    else
                    {   //  New direction
                        timerInstance = urlList;
                    }
                    var steps = Math.Abs(timerInstance);
                    if (steps >= nodeToken)
                    {
                        lineHandle = true;
                        // Only the steps past the threshold are kept, with their sign, so an
                        // accumulated -5 becomes -2.
                        urlList = timerInstance < 0 ? nodeToken - steps : steps - nodeToken;
                        timerInstance = 0;
                    }
                }
                if (lineHandle && urlList != 0)
                {
                    // In fine mode each step moves an eighth of the travel multiplier, so a
                    // multiplier of 4 gives 0.5 per step.
                    var cardAvailable = colorCollection ? variableInitialized / propStoreInstance : variableInitialized;

                    //  Update fader position
                    nodeCount += urlList * cardAvailable;
                    // Clamped to the 0 to 96 range that the law maps.
                    if (nodeCount < propStoreAvailable)
                    {
                        nodeCount = propStoreAvailable;
                    }
                    else if (nodeCount > versionLength)
                    {
                        nodeCount = versionLength;
                    }

                    // The position goes out converted back into function units.
                    Send(new RealValueEventArgs(QuoteDatabase(nodeCount)));
                }
                // Every call, including one still inside the threshold, restarts the timeout.
                ToggleStore();
            }
        }

        public void GenerateActivity(bool urlList)
        {
            // The touch state is kept so that ProcessDisconnection can release a held touch and
            // converters receive it with each value.
            outputToken = urlList;
            if (outputToken)
            {
                Send(TouchValueEventArgs.TouchOn);
            }
            else
            {
                Send(TouchValueEventArgs.TouchOff);
            }
        }

        public void AllocateAssembly(int urlList)
        {
            // Any non-zero value turns fine mode on.
            colorCollection = urlList != 0;
        }

        public override void Display(ValueEventArgs e)
        {
            var realValue = e as RealValueEventArgs;
            if (realValue == null)
            {
                // LED values are still forwarded to the plugin table but logged as a warning,
                // while other types are only logged.
                if (e is LedValueEventArgs)
                {
                    handlerCollection.TraceEvent(TraceEventType.Warning, 0, "EncoderPositionAssignerControl displaying {0} on LED. Should only receive Real values", e.GetType());
                    FreeTemplate(e);
                }
                else
                {
                    handlerCollection.TraceEvent(TraceEventType.Error, 0, "EncoderPositionAssignerControl received unsupported type {0} to display.", e.GetType());
                }
                return;
            }

            propStoreDisposed = realValue;
            if (managerSet != null)
            {
                // Only the mapped value is stored here, and nodeCount takes it up at the start of
                // the next interaction.
                containerToken = managerSet.FunctionToControl(realValue.RealValue);
            }

            if (childTimer != null)
            {
                var prepareEvent = messageLength;
                var dataEvent = propStoreDisposed;
                // Converters are fed only once a real prepare has been stored, because
                // messageLength stays null otherwise.
                if (prepareEvent != null && dataEvent != null)
                {
                    foreach (var converter in childTimer)
                    {
                        Singleton<MenuItemTableStubLoader>.Instance.BuildBitmapAndTestStream(converter, firstHandler, dataEvent, prepareEvent, outputToken);
                    }
                }
            }
        }

        protected override void ProcessDisconnection()
        {
            // A touch still held when the connection drops is released by sending TouchOff.
            if (outputToken)
            {
                Send(TouchValueEventArgs.TouchOff);
            }
        }

        /// <summary>
        /// Converts control values into function values
        /// </summary>
        /// <param name="urlList">Current value from I/O system</param>
        /// <returns>Corresponding value for use in function set</returns>
        private double QuoteDatabase(double urlList)
        {
            double value;
            // Without a law every control position maps to TravelMin.
            if (managerSet != null)
            {
                value = managerSet.ControlToFunction(urlList);
            }
            else
            {
                value = urlHeader;
            }
            return value;
        }

        /// <summary>
        /// Called when the user interaction timeout expires
        /// </summary>
        private void NavigateTeltanex(object urlList)
        {
            lock (timerLock)
            {
                // unchecked keeps the difference correct when Environment.TickCount wraps.
                var elapsed = unchecked(Environment.TickCount - lastRestartTicks);
                // A callback arriving less than 500 ms after the last restart re-arms for the
                // remainder and leaves the interaction running. At 120 ms it re-arms for 380 ms.
                if (handlerID && elapsed >= 0 && elapsed < childFilter)
                {
                    currentKeywords.Change(childFilter - elapsed, -1);
                    return;
                }
                DetachSelection();
            }
        }

        /// <summary>
        /// Restarts the user interaction timeout
        /// </summary>
        private void ToggleStore()
        {
            lock (timerLock)
            {
                lastRestartTicks = Environment.TickCount;
                // A period of -1 makes this a one-shot timer.
                currentKeywords.Change(childFilter, -1);
                handlerID = true;
            }
        }

        private void DetachSelection()
        {
            lock (timerLock)
            {
                lineHandle = false;
                handlerID = false;
                // A due time of -1 stops the timer.
                currentKeywords.Change(-1, -1);
            }
        }
    }
}
