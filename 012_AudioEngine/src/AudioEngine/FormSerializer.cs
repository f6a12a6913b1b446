/*
 * Holds one processing instance's settings: three flags, threshold, ratio, attack, release, hold
 * samples, gain, two sidechain groups and maxRelease, plus several values kept in the base class.
 * The base constructor receives a list of codes whose use is not shown here. QuoteServer puts
 * every value back to its default without sending. IncreaseSelection sends the full set in one
 * message (code 700). Each setter updates one field under uriCache and sends only that value with
 * its own code. InsertDeployment checks each value against the device in a fixed order and stops
 * at the first failure. The setters are write-only, so the stored values leave this class only
 * through these messages.
 */
using System;

namespace AudioEngine
{
    /// <summary>
    /// Takes care of serialisation and deserialisation of limiter objects
    /// </summary>
    public class FormSerializer : TemplateEventArgs, ToolboxDesigner, OutlineContext
    {
        #region max release helpers

        /// <summary>
        /// indicates that compressor coefficients are being written directly to DSP.
        /// Use maxreleasevalue for manual control by specifying max len in us.
        /// </summary>
        public const double activePropStore = 99999.0;

        #endregion

        #region Private members

        /// <summary>
        /// Each field has a write-only property below that also sends the new value to the device.
        /// </summary>
        private bool inputEnabled;
        private bool peakMode;
        private bool warmthEnabled;
        private double threshold;
        private double ratio;
        private double attack;
        private double release;
        private int holdSamples;
        private double gain;
        /// <summary>
        /// Both sidechain groups default to ExtractTeltanex cast to uint.
        /// </summary>
        private UInt32 sidechainWriteGroup;
        private UInt32 sidechainReadGroup;
        private double maxRelease;

        #endregion

        #region Constructor

        /// <summary>
        /// Limiter constructor
        /// </summary>
        /// <param name="factory">The XmlFileFactory object</param>
        /// <param name="instance">Our zero indexed instance number</param>
        public FormSerializer(XmlFileFactory factory, int instance)
            : base(factory, instance, 704, 706, 726, 728, 730, 742, 4864, 5088, 1)
        {
            // Sets the defaults so a new instance starts from the same state as a reset.
            QuoteServer();
        }

        /// <summary>
        /// Initialise Limiter object to default values
        /// </summary>
        public override void QuoteServer()
        {
            // propStoreSet and syncObjectSet belong to the base class and are cleared along with
            // the local fields.
            propStoreSet = 0;
            syncObjectSet = 0;
            inputEnabled = false;
            peakMode = false;
            warmthEnabled = false;
            // The constant is used only as this base-class default. It is the value
            // IncreaseSelection sends with SplitProject and InsertDeployment checks with code 743.
            reasonEnabled = activePropStore;
            threshold = 0;
            ratio = 0;
            attack = 0;
            release = 0;
            holdSamples = 0;
            gain = 0;
            logToken = false;
            // valuesInitialized and reasonInstance both default to 1.0; InsertDeployment checks
            // them with codes 729 and 731.
            valuesInitialized = 1.0;
            reasonInstance = 1.0;
            sidechainWriteGroup = (uint)ExtractTeltanex;
            sidechainReadGroup = (uint)ExtractTeltanex;
            maxRelease = 0;
        }

        #endregion

        #region Public interface

        /// <summary>
        /// Sends a command that carries all the settings to the DSP
        /// </summary>
        public override void IncreaseSelection()
        {
            // Holding uriCache stops any setter from changing a field while this snapshot is
            // built.
            lock (uriCache)
            {
                //Create Tx message
                PageProvider txMessage = PageProvider.ReplaceDeployment(700, 8192);

                //Add params to Tx message
                txMessage.ExtractPackage(ExtractTeltanex);
                // The field order is the message layout: number, flag, route, RemoveActivator()
                // value, peak and warmth flags, reasonEnabled, the floats, then the two uint
                // groups and maxRelease.
                txMessage.DeployAspect(inputEnabled);
                txMessage.ExtractPackage(propStoreSet);
                // The value from RemoveActivator() is placed between the route and peakMode;
                // InsertDeployment checks the same value with code 707.
                txMessage.ExtractPackage(RemoveActivator());
                txMessage.DeployAspect(peakMode);
                txMessage.DeployAspect(warmthEnabled);
                // Sent with SplitProject without a float cast, unlike the double fields that
                // follow, which are narrowed to float.
                txMessage.SplitProject(reasonEnabled);
                txMessage.SearchMenu((float)threshold);
                txMessage.SearchMenu((float)ratio);
                txMessage.SearchMenu((float)attack);
                txMessage.SearchMenu((float)release);
                // holdSamples is sent as an int, not a float.
                txMessage.ExtractPackage(holdSamples);
                txMessage.SearchMenu((float)gain);
                txMessage.DeployAspect(logToken);
                txMessage.SearchMenu((float)valuesInitialized);
                txMessage.SearchMenu((float)reasonInstance);
                // The sidechain groups go out as UInt32 values through ResolveFile.
                txMessage.ResolveFile(sidechainWriteGroup);
                txMessage.ResolveFile(sidechainReadGroup);
                txMessage.SearchMenu((float)maxRelease);
                txMessage.CloseEmulator();

                sessionCache.QuoteDeployment(txMessage);
            }
        }

        public bool ListNetwork
        {
            set
            {
                // Every setter follows this pattern: it stores the value under uriCache, then
                // sends only that value with its own code.
                lock (uriCache)
                {
                    inputEnabled = value;
                    //Create and send Tx message
                    OrderTextFile(702, inputEnabled);
                }
            }
        }

        public bool ShowMethod
        {
            set
            {
                lock (uriCache)
                {
                    peakMode = value;
                    //Create and send Tx message
                    OrderTextFile(710, peakMode);
                }
            }
        }

        public bool UpdateReference
        {
            set
            {
                lock (uriCache)
                {
                    warmthEnabled = value;
                    //Create and send Tx message
                    OrderTextFile(740, warmthEnabled);
                }
            }
        }

        public double UnregisterDialog
        {
            set
            {
                lock (uriCache)
                {
                    // Stored as a double but sent as a float, so the device receives the
                    // single-precision form; InsertDeployment compares against that same float.
                    threshold = value;
                    //Create and send Tx message
                    CloseTeltanex(712, (float)threshold);
                }
            }
        }

        public double AttachPartition
        {
            set
            {
                lock (uriCache)
                {
                    ratio = value;
                    //Create and send Tx message
                    CloseTeltanex(714, (float)ratio);
                }
            }
        }

        public double RemoveControl
        {
            set
            {
                lock (uriCache)
                {
                    attack = value;
                    //Create and send Tx message
                    CloseTeltanex(716, (float)attack);
                }
            }
        }

        public double ChangeAspect
        {
            set
            {
                lock (uriCache)
                {
                    release = value;
                    //Create and send Tx message
                    CloseTeltanex(718, (float)release);
                }
            }
        }

        public int SearchBuilder
        {
            set
            {
                lock (uriCache)
                {
                    // Accepted as given with no range check; any int, including a negative one, is
                    // stored and sent.
                    holdSamples = value;
                    //Create and send Tx message
                    IncreaseBitmap(720, holdSamples);
                }
            }
        }

        public double LoadConfig
        {
            set
            {
                lock (uriCache)
                {
                    gain = value;
                    //Create and send Tx message
                    CloseTeltanex(724, (float)gain);
                }
            }
        }

        public UInt32 UpdateMethod
        {
            set
            {
                lock (uriCache)
                {
                    // The uint goes out with ProcessProcess, and InsertDeployment checks it with
                    // code 733.
                    sidechainWriteGroup = value;
                    //Create and send Tx message
                    ProcessProcess(732, sidechainWriteGroup);
                }
            }
        }

        public UInt32 ChangeCondition
        {
            set
            {
                lock (uriCache)
                {
                    sidechainReadGroup = value;
                    //Create and send Tx message
                    ProcessProcess(734, sidechainReadGroup);
                }
            }
        }

        /// <summary>
        /// Only written by IncreaseSelection and this setter; InsertDeployment checks it back.
        /// </summary>
        public double ReplaceAddin
        {
            set
            {
                lock (uriCache)
                {
                    // Stored as a double and sent as a float with code 736; InsertDeployment
                    // checks it with code 737.
                    maxRelease = value;
                    //Create and send Tx message
                    CloseTeltanex(736, (float)maxRelease);
                }
            }
        }

        /// <summary>
        /// Synchronise all settings with DSP
        /// </summary>
        /// <returns></returns>
        public override bool InsertDeployment()
        {
            // Starts true; because of &&, the first check that fails stops the rest from running.
            bool result = true;
            result = result && CopyPath(705, "comp input route", propStoreSet);
            result = result && CopyPath(707, "comp sidechain input route", RemoveActivator());
            result = result && OpenPackage(703, "comp inState", inputEnabled);
            // The one double checked with CleanAspect; the other doubles are narrowed to float and
            // checked with GenerateMethod.
            result = result && CleanAspect(743, "comp sample rate", reasonEnabled);
            result = result && OpenPackage(711, "comp peakMode", peakMode);
            result = result && OpenPackage(741, "comp enableWarmth", warmthEnabled);
            result = result && GenerateMethod(713, "comp threshold", (float)threshold);
            result = result && GenerateMethod(715, "comp ratio", (float)ratio);
            result = result && GenerateMethod(717, "comp attack", (float)attack);
            result = result && GenerateMethod(719, "comp release", (float)release);
            // holdSamples is checked with CopyPath, the same call used for the two routes.
            result = result && CopyPath(721, "comp holdSamples", holdSamples);
            result = result && GenerateMethod(725, "comp gain", (float)gain);
            // logToken is reset by QuoteServer but changed by no setter here, so this checks the
            // value set in the base class.
            result = result && OpenPackage(727, "comp filt in", logToken);
            result = result && GenerateMethod(729, "comp HPF freqW0", (float)valuesInitialized);
            result = result && GenerateMethod(731, "comp LPF freqW0", (float)reasonInstance);
            result = result && EditComponent(733, "comp sidechain write group", sidechainWriteGroup);
            result = result && EditComponent(735, "comp sidechain read group", sidechainReadGroup);
            result = result && GenerateMethod(737, "comp knee", (float)maxRelease);
            return result;
        }

        #endregion
    }
}
