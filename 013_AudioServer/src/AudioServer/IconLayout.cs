/*
 * A panning folddown block that holds seven BuilderQueue gain settings, one per XmlFileFactory
 * member, all feeding one shared parameter object. Each setting's hardware update calls
 * PublishPlugin with its tag, which converts that setting's dB value to linear gain and writes it
 * into the matching parameters field. The constructor creates the seven settings, adds three
 * preset switches for the stereo trim, and then refreshes each setting once. The internal
 * properties give the raw dB values for reading back.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;
using System.Linq;
using PRIRORA.Severity;

namespace AudioServer
{
    class IconLayout : ProcessingBlock
    {

        #region Private stuff
        static readonly SeverityTraceSource trace = new SeverityTraceSource("PannerFolddownProcessingBlock");

        /// <summary>
        /// Each member tags exactly one BuilderQueue and selects which parameters field
        /// PublishPlugin writes.
        /// </summary>
        public enum XmlFileFactory
        {
            CentreGain,
            SurroundGain,
            SideToFrontGain,
            SideToRearGain,
            TopGain,
            SurroundFolddownOverallGain,
            StereoFolddownOverallGain,
        }

        readonly XyPannerFolddownParams parameters;
        readonly BuilderQueue lastLine;
        readonly BuilderQueue activeFont;
        readonly BuilderQueue firstUserData;
        readonly BuilderQueue activeName;
        readonly BuilderQueue windowMap;
        readonly BuilderQueue captionSet;
        readonly BuilderQueue captionHandle;
        #endregion

        public IconLayout(XyPannerFolddownParams cParams, string fullname, LedColourType inputCount = LedColourType.Yellow) : base(AssignerRegularity.PerConsole, 0, AutoSection.Panning, inputCount, true, false)
        {
            parameters = cParams;
            // All seven gains start at -3 dB within -10000 to 0. The last two omit realMax, which
            // defaults to the same 0, and all take the default -85 as realDefault.
            StoreFunction(lastLine = new BuilderQueue(fullname + "CentreToLR", AssignerRegularity.PerConsole, 0, 0, new string[] { "C>LR", "C->LR", "Centre to Stereo L/R" }, this, XmlFileFactory.CentreGain, -3, -10000, 0));
            StoreFunction(activeFont = new BuilderQueue(fullname + "SurroundToFront", AssignerRegularity.PerConsole, 0, 0, new string[] { "Su>F", "Sur->Front", "Surround to Front" }, this, XmlFileFactory.SurroundGain, -3, -10000, 0));
            StoreFunction(firstUserData = new BuilderQueue(fullname + "SideToFront", AssignerRegularity.PerConsole, 0, 0, new string[] { "Sd>F", "Side->Front", "Side to Front" }, this, XmlFileFactory.SideToFrontGain, -3, -10000, 0));
            StoreFunction(activeName = new BuilderQueue(fullname + "SideToRear", AssignerRegularity.PerConsole, 0, 0, new string[] { "Sd>S", "Side->Sur", "Side to Surround" }, this, XmlFileFactory.SideToRearGain, -3, -10000, 0));
            StoreFunction(windowMap = new BuilderQueue(fullname + "TopToBottom", AssignerRegularity.PerConsole, 0, 0, new string[] { "T>FS", "Top->Front/Sur", "Top to Front/Surround" }, this, XmlFileFactory.TopGain, -3, -10000, 0));
            StoreFunction(captionSet = new BuilderQueue(fullname + "SurroundFolddownOverallGain", AssignerRegularity.PerConsole, 0, 0, new string[] { "Out", "OutputTrim", "Overall Output Trim" }, this, XmlFileFactory.SurroundFolddownOverallGain, -3, -10000));
            StoreFunction(captionHandle = new BuilderQueue(fullname + "StereoFolddownOverallGain", AssignerRegularity.PerConsole, 0, 0, new string[] { "St", "St->M Trim", "Stereo to Mono Trim" }, this, XmlFileFactory.StereoFolddownOverallGain, -3, -10000));
            // These are preset values of 0, -3 and -6 dB linked to the stereo folddown trim by its
            // name. The instances are not kept in fields.
            new RealToSwitch(fullname + "StereoFolddownOverallGain", AssignerRegularity.PerConsole, 0, 0, fullname + "StereoFolddownOverallGain.0dB", new string[] { "0dB" }, 0);
            new RealToSwitch(fullname + "StereoFolddownOverallGain", AssignerRegularity.PerConsole, 0, 0, fullname + "StereoFolddownOverallGain.-3dB", new string[] { "-3dB" }, -3);
            new RealToSwitch(fullname + "StereoFolddownOverallGain", AssignerRegularity.PerConsole, 0, 0, fullname + "StereoFolddownOverallGain.-6dB", new string[] { "-6dB" }, -6);
            // This runs after all seven settings exist, so the parameter object is filled from the
            // initial values. BuilderQueue's UpdateHardware override is what calls PublishPlugin.
            foreach (BuilderQueue builderQueue in AllGenericFunctions.OfType<BuilderQueue>())
            {
                builderQueue.RefreshHardware();
            }
        }

        /// <summary>
        /// These return raw dB values; only the linear figures go into parameters.
        /// </summary>
        internal double ReduceConfig => lastLine.CurrentRealValue.RealValue;
        internal double EnablePartition => activeFont.CurrentRealValue.RealValue;
        internal double ReplaceControl => firstUserData.CurrentRealValue.RealValue;
        internal double ExtractAction => activeName.CurrentRealValue.RealValue;
        internal double TestBuilder => windowMap.CurrentRealValue.RealValue;
        internal double UpdateCondition => captionSet.CurrentRealValue.RealValue;
        internal double BatchBuildPane => captionHandle.CurrentRealValue.RealValue;

        /// <summary>
        /// Example: a CentreGain update writes DBToGain of the centre setting's current dB value
        /// into parameters.CentreGain, and the other six fields are left untouched.
        /// </summary>
        public void PublishPlugin(XmlFileFactory offset)
        {
            switch (offset)
            {
                case XmlFileFactory.CentreGain:
                    parameters.CentreGain = lastLine.TestDrive;
                    break;
                case XmlFileFactory.SurroundGain:
                    parameters.SurroundGain = activeFont.TestDrive;
                    break;
                case XmlFileFactory.SideToFrontGain:
                    parameters.SideToFrontGain = firstUserData.TestDrive;
                    break;
                case XmlFileFactory.SideToRearGain:
                    parameters.SideToRearGain = activeName.TestDrive;
                    break;
                case XmlFileFactory.TopGain:
                    parameters.TopGain = windowMap.TestDrive;
                    break;
                case XmlFileFactory.SurroundFolddownOverallGain:
                    parameters.SurroundFolddownOverallGain = captionSet.TestDrive;
                    break;
                case XmlFileFactory.StereoFolddownOverallGain:
                    parameters.StereoFolddownOverallGain = captionHandle.TestDrive;
                    break;
                default:
                    // This is reached only by a value outside the seven named members, and
                    // parameters is left unchanged.
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "UpdateGains received unsupported parameter {0}.", offset);
                    return;
            }
        }
    }
}
