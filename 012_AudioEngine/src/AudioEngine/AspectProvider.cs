/*
 * Keeps the state of a device whose checks are labelled "long delay": an on flag, an input route
 * and a sample length. Each setter stores its value under the uriCache lock and sends it at once
 * with its own code. IncreaseSelection packs the whole state into one message with code 900, and
 * InsertDeployment checks each value against its label. QuoteServer resets the route and length to
 * zero but leaves the flag alone.
 */
namespace AudioEngine
{
    public class AspectProvider : DeviceAttribute, ToolboxDesigner
    {
        private const int versionPosition = 0;
        /// <summary>
        /// Upper bound for the sample length. SortPartition rejects anything above it, and
        /// CloseSymbol reports it.
        /// </summary>
        private const int propStorePosition = 192000;
        private bool cancelCount;
        private int previousContainer;
        public AspectProvider(XmlFileFactory queryID, int activeFont)
            : base(queryID, activeFont, 904, 6080)
        {
            QuoteServer();
        }
        public override void QuoteServer()
        {
            // cancelCount is not touched here, so it starts false and keeps whatever ListNetwork
            // last set.
            propStoreSet = 0;
            previousContainer = 0;
        }
        public override void IncreaseSelection()
        {
            lock(uriCache)
            {
                PageProvider triggerSettings = PageProvider.ReplaceDeployment(900, 8192);
                triggerSettings.ExtractPackage(ExtractTeltanex);
                triggerSettings.DeployAspect(cancelCount);
                triggerSettings.ExtractPackage(propStoreSet);
                triggerSettings.ExtractPackage(previousContainer);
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
                    OrderTextFile(902, cancelCount);
                }
            }
        }
        public int SortPartition
        {
            set
            {
                // The range 0 to 192000 inclusive is checked before the lock is taken, so a
                // rejected value changes nothing and sends nothing.
                if(value < 0)
                    throw new System.Exception();
                if(value > propStorePosition)
                    throw new System.Exception();
                lock(uriCache)
                {
                    previousContainer = value;
                    IncreaseBitmap(906, previousContainer);
                }
            }
        }
        public int CloseSymbol()
        {
            return propStorePosition;
        }
        public override bool InsertDeployment()
        {
            bool v = true;
            v = v && OpenPackage(903, "long delay inState", cancelCount);
            v = v && CopyPath(905, "long delay input route", propStoreSet);
            v = v && CopyPath(907, "long delay sample length", previousContainer);
            return v;
        }
    }
}
