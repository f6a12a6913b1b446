/*
 * Keeps the twelve fields of a device whose checks are labelled "reverb", from room size and
 * damping to the read and write groups and the format index. Each setter stores its value under
 * the uriCache lock and sends it with its own code. IncreaseSelection packs the full state into
 * message 1400. InsertDeployment checks each value under a code one above its setter's code, so
 * room size is sent with 1408 and checked with 1409. The constructor calls QuoteServer, which sets
 * the defaults, before anything is sent.
 */
namespace AudioEngine
{
    public sealed class AspectStack : DeviceAttribute, ToolboxDesigner, OutlineContext
    {
        /// <summary>
        /// The "reverb inState" flag. QuoteServer sets it to true and ListNetwork changes it.
        /// </summary>
        private bool cancelCount;
        /// <summary>
        /// Going by the labels in InsertDeployment, the seven doubles are, in order: room size,
        /// damping, dry/wet, input gain, output gain, and the high- and low-pass values. They are
        /// stored as double but always sent and checked as float.
        /// </summary>
        private double firstTimer;
        private double currentSyncObject;
        private double containerInitialized;
        private double generatorInitialized;
        private double keywordsCount;
        private double previousSession;
        private double activePath;
        /// <summary>
        /// Pre-delay, sent and checked as a plain int.
        /// </summary>
        private int managerAvailable;
        /// <summary>
        /// Write group, read group and format index. Both groups default to ExtractTeltanex cast to
        /// uint.
        /// </summary>
        private uint wrapperEnabled;
        private uint filterDisposed;
        private uint reasonPosition;
        public AspectStack(XmlFileFactory queryID, int activeFont)
            : base(queryID, activeFont, 1406, 7104)
        {
            QuoteServer();
        }
        public override void QuoteServer()
        {
            cancelCount = true;
            propStoreSet = 0;
            firstTimer = 50;
            currentSyncObject = 50;
            containerInitialized = 0;
            generatorInitialized = 0;
            keywordsCount = 0;
            previousSession = 1;
            activePath = 1;
            managerAvailable = 0;
            // The cast is unchecked by default, so a negative ExtractTeltanex becomes a large uint
            // instead of throwing.
            wrapperEnabled = (uint) ExtractTeltanex;
            filterDisposed = (uint) ExtractTeltanex;
            reasonPosition = 0;
        }
        public override void IncreaseSelection()
        {
            // Every setter takes the same lock, so no setter can change a field while this message
            // is being built.
            lock(uriCache)
            {
                PageProvider triggerSettings = PageProvider.ReplaceDeployment(1400, 8192);
                // The write order fixes the layout of message 1400: index, route, used flag, on
                // flag, the seven floats, pre-delay, then the three uints.
                triggerSettings.ExtractPackage(ExtractTeltanex);
                triggerSettings.ExtractPackage(propStoreSet);
                triggerSettings.DeployAspect(pathCache);
                triggerSettings.DeployAspect(cancelCount);
                triggerSettings.SearchMenu((float) firstTimer);
                triggerSettings.SearchMenu((float) currentSyncObject);
                triggerSettings.SearchMenu((float) containerInitialized);
                triggerSettings.SearchMenu((float) generatorInitialized);
                triggerSettings.SearchMenu((float) keywordsCount);
                triggerSettings.SearchMenu((float) previousSession);
                triggerSettings.SearchMenu((float) activePath);
                triggerSettings.ExtractPackage(managerAvailable);
                triggerSettings.ResolveFile(wrapperEnabled);
                triggerSettings.ResolveFile(filterDisposed);
                triggerSettings.ResolveFile(reasonPosition);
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
                    OrderTextFile(1404, cancelCount);
                }
            }
        }
        public double AddMenuItem
        {
            set
            {
                lock(uriCache)
                {
                    firstTimer = value;
                    CloseTeltanex(1408, (float) firstTimer);
                }
            }
        }
        public double PublishDisk
        {
            set
            {
                lock(uriCache)
                {
                    currentSyncObject = value;
                    CloseTeltanex(1410, (float) currentSyncObject);
                }
            }
        }
        public double AddForm
        {
            set
            {
                lock(uriCache)
                {
                    containerInitialized = value;
                    CloseTeltanex(1412, (float) containerInitialized);
                }
            }
        }
        /// <summary>
        /// The codes do not follow field order. Input and output gain use 1424 and 1426, which come
        /// after the high- and low-pass codes 1414 and 1416.
        /// </summary>
        public double Rebuild
        {
            set
            {
                lock(uriCache)
                {
                    generatorInitialized = value;
                    CloseTeltanex(1424, (float) generatorInitialized);
                }
            }
        }
        public double SelectVector
        {
            set
            {
                lock(uriCache)
                {
                    keywordsCount = value;
                    CloseTeltanex(1426, (float) keywordsCount);
                }
            }
        }
        public double ExtractMethod
        {
            set
            {
                lock(uriCache)
                {
                    previousSession = value;
                    CloseTeltanex(1414, (float) previousSession);
                }
            }
        }
        public double SaveOutline
        {
            set
            {
                lock(uriCache)
                {
                    activePath = value;
                    CloseTeltanex(1416, (float) activePath);
                }
            }
        }
        public int SearchReference
        {
            set
            {
                lock(uriCache)
                {
                    managerAvailable = value;
                    IncreaseBitmap(1418, managerAvailable);
                }
            }
        }
        public uint UpdateMethod
        {
            set
            {
                lock(uriCache)
                {
                    wrapperEnabled = value;
                    ProcessProcess(1420, wrapperEnabled);
                }
            }
        }
        public uint ChangeCondition
        {
            set
            {
                lock(uriCache)
                {
                    filterDisposed = value;
                    ProcessProcess(1422, filterDisposed);
                }
            }
        }
        public uint CloseImage
        {
            set
            {
                lock(uriCache)
                {
                    reasonPosition = value;
                    ProcessProcess(1428, reasonPosition);
                }
            }
        }
        /// <summary>
        /// The checks run in order and stop at the first failure, because &amp;&amp; skips the
        /// remaining calls once v is false. The result is true only if every check passes.
        /// </summary>
        public override bool InsertDeployment()
        {
            bool v = true;
            // The route and the used flag come from DeviceAttribute. The used flag has no setter
            // in this class.
            v = v && CopyPath(1407, "reverb input route", propStoreSet);
            v = v && OpenPackage(1403, "reverb m_used", pathCache);
            v = v && OpenPackage(1405, "reverb inState", cancelCount);
            v = v && GenerateMethod(1409, "reverb m_roomSize", (float) firstTimer);
            v = v && GenerateMethod(1411, "reverb m_dampLevel", (float) currentSyncObject);
            v = v && GenerateMethod(1413, "reverb m_dryWet", (float) containerInitialized);
            v = v && GenerateMethod(1425, "reverb m_inputGain", (float) generatorInitialized);
            v = v && GenerateMethod(1427, "reverb m_outputGain", (float) keywordsCount);
            v = v && GenerateMethod(1415, "reverb m_HPFFreqW0", (float) previousSession);
            v = v && GenerateMethod(1417, "reverb m_LPFFreqW0", (float) activePath);
            v = v && CopyPath(1419, "reverb m_preDelay", managerAvailable);
            v = v && EditComponent(1421, "reverb m_writeGroup", wrapperEnabled);
            v = v && EditComponent(1423, "reverb m_readGroup", filterDisposed);
            v = v && EditComponent(1429, "reverb m_formatIndex", reasonPosition);
            return v;
        }
    }
}
