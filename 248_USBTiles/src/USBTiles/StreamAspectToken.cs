/*
 * An AssignerControl that turns local control positions into function values through a law built
 * in Prepare and sends them out. It also maps incoming real values back to a position for the
 * RegistrySiteAspectToken it owns. A background thread waits on an AutoResetEvent; each time it is
 * signalled, it redraws every DatabaseEditorAspectToken with the latest value and whether a local
 * move is under way. One timer clears that moving flag 500 ms after the last move. A second timer
 * ends a period, started by a disconnection, during which local moves are ignored, and then
 * replays the last received value.
 */
using System.Collections.Generic;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.DisplayUtils.Laws;
using PRIRORA.NetworkTypes;


namespace USBTiles
{
    public class StreamAspectToken : AssignerControl
    {
        private const int parentUserData = 500;
        /// <summary>
        /// Delay in milliseconds for both one-shot timers.
        /// </summary>
        private const int variableID = 500;

        /// <summary>
        /// Shared arguments sent to the LED resolver on every Prepare.
        /// </summary>
        private static readonly LedValueEventArgs outputAvailable =
            new LedValueEventArgs(LedStatus.Green, LedColourType.None, LedColourType.None);

        private readonly AutoResetEvent filterHandle = new AutoResetEvent(false);
        private readonly RegistrySiteAspectToken queryList;
        private readonly List<DatabaseEditorAspectToken> parentName;
        private readonly ValueDisplayStringGenerator idPosition;

        private readonly object nextCaption = new object();

        private Timer variablePosition;
        private Timer handlerMap;

        private ILaw generatorInitialized;
        /// <summary>
        /// Function value returned for every position when no law exists; set from TravelMin.
        /// </summary>
        private double @lock;

        private RealValueEventArgs wrapperSet;

        private bool lineEnabled;
        private bool keywordsMap;
        private bool currentAddress;
        private bool parentOutput;

        private readonly ProcessResolverAspectToken lineAvailable;

        public StreamAspectToken(string queryID, AssignerRegularity activeFont, int sessionCache,
                                 int uriHandle, RegistrySiteAspectToken pathCache, FormTypeAspectToken uriCache = null,
                                 List<DatabaseEditorAspectToken> previousHandler = null)
            : base(queryID, activeFont, sessionCache, uriHandle)
        {

            // The LED resolver exists only when a FormTypeAspectToken is supplied; Prepare skips
            // it otherwise.
            if (uriCache != null)
            {
                lineAvailable = new ProcessResolverAspectToken(uriCache, ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID);

            }
            queryList = pathCache;
            // Registers this control with the site it drives.
            queryList.ExtractToolbar = this;

            parentName = previousHandler;
            idPosition = new ValueDisplayStringGenerator(this);

            variablePosition = new Timer(SaveWindow);
            handlerMap = new Timer(FreeLine);


            // Runs as a background thread so it does not keep the process alive, at lower priority
            // than input handling.
            Thread thread = new Thread(TestTreeNode)
            {
                IsBackground = true,
                Name = "Fader Position LCD Display Update Thread",
                Priority = ThreadPriority.BelowNormal
            };
            thread.Start();
            Utils.CommandTableAspectToken.ExitXmlFile(thread);
        }


        ~StreamAspectToken()
        {
            if (variablePosition != null)
            {
                variablePosition.Dispose();
                variablePosition = null;
            }

            if (handlerMap != null)
            {
                handlerMap.Dispose();
                handlerMap = null;
            }
        }

        private void TestTreeNode()
        {
            Utils.CommandTableAspectToken.ExitXmlFile();

            while (true)
            {
                // An AutoResetEvent merges several Set calls into one wake-up, so a burst of
                // Display calls gives one redraw with the newest value. Every Set call site checks
                // that the list is non-null, so this loop never iterates a null list.
                filterHandle.WaitOne();
                foreach (DatabaseEditorAspectToken faderLCD in parentName)
                {
                    faderLCD.BatchBuildResource(idPosition, wrapperSet, lineEnabled);
                }
            }
        }

        public override void Prepare(PrepareEventArgs e)
        {
            if (lineAvailable != null)
            {
                lineAvailable.ConnectOutline(e);

                lineAvailable.SearchTreeNode(outputAvailable);
            }

            RealPrepareEventArgs prepareEventArgs = e as RealPrepareEventArgs;
            if (prepareEventArgs != null)
            {
                // A law is built only from real-valued prepare arguments; otherwise both mapping
                // methods fall back to fixed values.
                generatorInitialized = LawBuilder.MakeMeALaw(prepareEventArgs, RegistrySiteAspectToken.uriCache,
                                                       RegistrySiteAspectToken.pathCache, 0.25, false, null);
                @lock = prepareEventArgs.TravelMin;

                // The display objects are not prepared when a firmware upgrade is required.
                if (parentName != null && e.InputValid != InputValidity.FirmwareUpgradeRequired)
                {
                    foreach (DatabaseEditorAspectToken faderLCD in parentName)
                    {
                        faderLCD.ViewXmlFile(prepareEventArgs);
                    }
                }
            }
            else
            {
                generatorInitialized = null;
            }

            // Unless a firmware upgrade is required, the site is reset to position 0, and non-real
            // prepare arguments are passed on to the display objects.
            if (e.InputValid != InputValidity.FirmwareUpgradeRequired)
            {
                queryList.CheckForm(0);

                if (parentName != null && prepareEventArgs == null)
                {
                    foreach (DatabaseEditorAspectToken faderLCD in parentName)
                    {
                        faderLCD.ViewXmlFile(e);
                    }
                }

            }
        }

        /// <summary>
        /// Maps position to function value; without a law, every position yields the stored
        /// TravelMin.
        /// </summary>
        private double GeneratePath(double queryID)
        {
            double functionToControl;
            if (generatorInitialized != null)
            {
                functionToControl = generatorInitialized.ControlToFunction(queryID);
            }
            else
            {
                functionToControl = @lock;
            }
            return functionToControl;
        }

        public void SelectBookmark(int queryID)
        {
            // Local moves are ignored while a disconnection is being held, until FreeLine clears
            // it.
            if (keywordsMap)
            {
                return;
            }

            Send(new RealValueEventArgs(GeneratePath(queryID)));

            if (variablePosition != null)
            {
                lineEnabled = true;
                // One-shot and restarted on each move, so the moving flag stays true while moves
                // arrive less than 500 ms apart.
                variablePosition.Change(variableID, Timeout.Infinite);
            }
        }

        private void SaveWindow(object queryID)
        {
            if (variablePosition != null)
            {
                // Clears the moving flag and triggers one redraw, but only once a value has been
                // received.
                lineEnabled = false;
                if (parentName != null && wrapperSet != null)
                {
                    filterHandle.Set();
                }

            }
        }

        /// <summary>
        /// Maps function value to position; without a law, the fixed
        /// RegistrySiteAspectToken.pathCache is used.
        /// </summary>
        private double EditTreeNode(double queryID)
        {
            double controlToFunction;
            if (generatorInitialized != null)
            {
                controlToFunction = generatorInitialized.FunctionToControl(queryID);
            }
            else
            {
                controlToFunction = RegistrySiteAspectToken.pathCache;
            }
            return controlToFunction;
        }

        public override void Display(ValueEventArgs e)
        {
            lock (nextCaption)
            {
                RealValueEventArgs realValue = e as RealValueEventArgs;
                if (realValue == null)
                {
                    return;
                }
                // The clone is kept as the latest value for the display thread and for the replay
                // in FreeLine.
                wrapperSet = (RealValueEventArgs)realValue.Clone();
                // The cast truncates toward zero; for example, a mapped 12.9 sets position 12.
                queryList.CheckForm((int)EditTreeNode(wrapperSet.RealValue));
                if (parentName != null)
                {
                    filterHandle.Set();
                }
            }
        }

        protected override void ProcessDisconnection()
        {
            // A disconnection while the flag set by InsertComponent is true starts ignoring local
            // moves.
            if (currentAddress)
            {
                keywordsMap = true;
            }
        }

        public void InsertComponent(bool queryID)
        {
            currentAddress = queryID;

            // Setting the flag true redraws at once when there is a value to show.
            if (queryID && parentName != null && wrapperSet != null)
            {
                filterHandle.Set();
            }

            if (!keywordsMap)
            {
                return;
            }

            // True cancels any pending release; false arms the 500 ms timer, and FreeLine acts
            // only if the flag is still false when it fires.
            if (queryID)
            {
                parentOutput = false;
                handlerMap.Change(Timeout.Infinite, Timeout.Infinite);
            }
            else
            {
                parentOutput = true;
                handlerMap.Change(variableID, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Ends the period of ignored moves and replays the last value through Display; with no
        /// value yet, Display returns without doing anything.
        /// </summary>
        private void FreeLine(object queryID)
        {
            if (parentOutput)
            {
                parentOutput = false;
                keywordsMap = false;
                Display(wrapperSet);
            }
        }
    }
}
