/*
 * Keeps the state of a device whose checks are labelled "Pitch Shifter": on flag, sample rate,
 * pitch, delay, feedback and mix. Each setter stores its value under the uriCache lock and sends
 * it with its own code. IncreaseSelection packs the full state into message 3200. InsertDeployment
 * checks each value under its setter's code plus one, so pitch is sent with 3208 and checked with
 * 3209. Doubles are sent and checked as doubles, and floats as floats.
 */
namespace AudioEngine
{
    public class ProjectStack : DeviceAttribute, ToolboxDesigner, DialogInvoker
    {
        /// <summary>
        /// Default for the sample-rate field, set by QuoteServer.
        /// </summary>
        public const double activePropStore = 99999;
        private bool cancelCount;
        private double reasonEnabled;
        private double firstKeywords;
        private float reasonHeader;
        private float fontPosition;
        private float filterID;
        public ProjectStack(XmlFileFactory queryID, int activeFont)
            : base(queryID, activeFont, 3206, 9104)
        {
            QuoteServer();
        }
        public override void QuoteServer()
        {
            propStoreSet = 0;
            cancelCount = false;
            // The sample rate defaults to 99999 and the mix to 1. Every other value starts at 0 or
            // false.
            reasonEnabled = activePropStore;
            firstKeywords = 0;
            reasonHeader = 0;
            fontPosition = 0;
            filterID = 1;
        }
        public override void IncreaseSelection()
        {
            lock(uriCache)
            {
                PageProvider triggerSettings = PageProvider.ReplaceDeployment(3200, 8192);
                // The write order fixes message 3200: index, used flag, route, on flag, sample
                // rate, pitch, delay, feedback, mix. Here the used flag comes before the route.
                triggerSettings.ExtractPackage(ExtractTeltanex);
                triggerSettings.DeployAspect(pathCache);
                triggerSettings.ExtractPackage(propStoreSet);
                triggerSettings.DeployAspect(cancelCount);
                triggerSettings.SplitProject(reasonEnabled);
                triggerSettings.SearchMenu(reasonHeader);
                triggerSettings.SplitProject(firstKeywords);
                triggerSettings.SearchMenu(fontPosition);
                triggerSettings.SearchMenu(filterID);
                triggerSettings.CloseEmulator();
                sessionCache.QuoteDeployment(triggerSettings, false);
            }
        }
        public bool ListNetwork
        {
            set
            {
                lock(uriCache)
                {
                    cancelCount = value;
                    OrderTextFile(3204, cancelCount);
                }
            }
        }
        /// <summary>
        /// This is an explicit interface member, so the sample rate can only be set through a
        /// DialogInvoker reference, not through a ProjectStack variable.
        /// </summary>
        double DialogInvoker.AllocateMenu
        {
            set
            {
                lock(uriCache)
                {
                    reasonEnabled = value;
                    IncreaseControl(3216, reasonEnabled);
                }
            }
        }
        public float SortNetwork
        {
            set
            {
                lock(uriCache)
                {
                    reasonHeader = value;
                    CloseTeltanex(3208, reasonHeader);
                }
            }
        }
        /// <summary>
        /// Delay is a double, so it goes out through IncreaseControl and not CloseTeltanex.
        /// </summary>
        public double DisableDatabase
        {
            set
            {
                lock(uriCache)
                {
                    firstKeywords = value;
                    IncreaseControl(3210, firstKeywords);
                }
            }
        }
        public float ExtractWindow
        {
            set
            {
                lock(uriCache)
                {
                    fontPosition = value;
                    CloseTeltanex(3212, fontPosition);
                }
            }
        }
        public float RegisterMenu
        {
            set
            {
                lock(uriCache)
                {
                    filterID = value;
                    CloseTeltanex(3214, filterID);
                }
            }
        }
        /// <summary>
        /// Stops at the first failed check, since &amp;&amp; skips the rest once v is false.
        /// </summary>
        public override bool InsertDeployment()
        {
            bool v = true;
            v = v && OpenPackage(3203, "Pitch Shifter used", pathCache);
            v = v && CopyPath(3207, "Pitch Shifter input route", propStoreSet);
            v = v && OpenPackage(3205, "Pitch Shifter inState", cancelCount);
            v = v && CleanAspect(3217, "Pitch Shifter sample rate", reasonEnabled);
            v = v && CleanAspect(3211, "Pitch Shifter delay", firstKeywords);
            v = v && GenerateMethod(3209, "Pitch Shifter pitch", reasonHeader);
            v = v && GenerateMethod(3213, "Pitch Shifter feedback", fontPosition);
            v = v && GenerateMethod(3215, "Pitch Shifter mix", filterID);
            return v;
        }
    }
}
