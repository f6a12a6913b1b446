/*
 * Builds a graphic equalizer control set. MenuInvoker owns a shared gain-range selector, a gain
 * knob that sets the DSP block's output gain, and band objects for the third-octave frequencies;
 * each band carries its own gain knob and on/off function. Changing the range selector makes
 * MenuInvoker compute symmetric limits and push them to every band's gain knob. Changing the gain
 * knob writes a linear multiplier into the DSP graphics block, which exists only between
 * DisposeMenu and SaveFunction. A band gain that updates to a nonzero value switches its band on,
 * and all access to the DSP block is serialized by locking cancelList.
 */
namespace AudioServer
{
	using System;
	using System.Collections.Generic;
	using PRIRORA.DisplayUtils;
	using PRIRORA.GenericFunctionLib;
	using PRIRORA.NetworkTypes;
	using PRIRORA.AudioServer.AudioUtilsLib;
	using PRIRORA.AudioServer.ProcessingBlockLib;
	using PRIRORA.AudioEngineLib;
	using PRIRORA.AssignerLib;
	using PRIRORA.AssignerLib.Helpers;
	using PRIRORA.Utils;
	using PRIRORA.AudioServer.Common.ProcessingBlockLib;

    /// <summary>
    /// Gain knob for one band, limited to -20..20 dB with a default of 0 and narrowed later through
    /// ResolveFile; it keeps its band so hardware updates can act on the band's on/off state.
    /// </summary>
    class NodeCollection : RealGenericFunction
    {
		/// <summary>
		/// Shared default value of 0 passed to every instance's base constructor.
		/// </summary>
		static readonly RealValueEventArgs windowCount = new RealValueEventArgs(0);
		static readonly string[] cancelToken = { "Gain" };
		/// <summary>
		/// Patterns whose {0} takes the band's frequency label; they are used only when that label
		/// is non-empty, otherwise cancelToken's single "Gain" legend is used.
		/// </summary>
		static readonly FormattedLegendCache rootAddress = new FormattedLegendCache(new[] { "Gain", "Gn {0}", "Gain {0}" });
        private readonly SymbolEventArgs nodeHeader;

        public NodeCollection(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, string activeNames, SymbolEventArgs colorEnabled,
            AutoSection reasonInstance)
            : base(windowCount, -20, 20, double.NaN, double.NaN)
        {
            nodeHeader = colorEnabled;
            string[] legends = string.IsNullOrEmpty(activeNames) ? cancelToken : rootAddress.GetLegends(activeNames);
            SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsGain, legends, this, false),
                new OffsetRealSnapshotStorageGenericStorage(this, reasonInstance),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// MenuInvoker.LoadFunction reaches this through SymbolEventArgs.SaveStub whenever the gain
        /// range changes, for example with -12 and 12 for the 12 dB setting.
        /// </summary>
        internal void ResolveFile(double nameToken, double reasonCount)
        {
            //\brief Set the min and max value for this RealGenericFunction when it is grouped to key other functions
            SetGroupedMinMax(nameToken, reasonCount);
        }

        protected override void UpdateHardware()
        {
            double num = CurrentRealValue.RealValue;
            // Following the band's rule that it must be on to apply its gain, a nonzero gain
            // switches the band on first; a zero gain leaves the on/off state alone, which lets
            // ViewBuilder clear the gain without turning the band back on.
            if (!num.Equals(0.0)) nodeHeader.FindToolbox();
            nodeHeader.SearchPath();
        }
    }

    /// <summary>
    /// Shared gain-range selector offering 6, 12 or 18 dB and defaulting to 12 dB; its hardware
    /// update makes MenuInvoker reapply the band gain limits rather than talking to the DSP
    /// directly.
    /// </summary>
    class MemoryList : EnumGenericFunction<GraphicEQGainRange>
    {
        private static readonly EnumValueEventArgs<GraphicEQGainRange> lockMap = EnumValueEventArgs<GraphicEQGainRange>.GetEnumValueEventArgs(GraphicEQGainRange.dB12);
		static readonly string[] nextUri = { "GRng", "GainRnge", "Gain Range" };
        private readonly MenuInvoker variableMap;
        private const GraphicEQGainRange parentReason = GraphicEQGainRange.dB12;

        public MemoryList(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, MenuInvoker activeNames) : base(lockMap)
        {
            variableMap = activeNames;
            SetFunctions(new EnumGenericAssignerFunction<GraphicEQGainRange>(nameToken, reasonCount, syncObjectLength, activeKeywords, nextUri, this, DisplayAs.DisplayAsEnum),
                new SnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            PluginProvider.nameToken.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "GraphicEQGainRangeFunction: Update Hardware called with value {0}", CurrentEnumValue.EnumValue);
            // LoadFunction reads this function's CurrentEnumValue, the same value traced above, so
            // the new range is already in place when it runs.
            variableMap.LoadFunction();
        }

    }

    /// <summary>
    /// Gain knob of -10..10 dB with a default of 0, whose hardware update forwards the value to
    /// MenuInvoker.DisposeMemory.
    /// </summary>
    class ImageContext : RealGenericFunction
    {
        private static readonly RealValueEventArgs optionsToken = new RealValueEventArgs(0);
        private MenuInvoker variableMap;

        public ImageContext(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, MenuInvoker activeNames)
            : base(optionsToken, -10, 10, double.NaN, double.NaN)
        {
            variableMap = activeNames;
            SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsGain, PRIRORA.DisplayUtils.StandardLegends.FxOutputGainLegends, this, false),
                new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            PluginProvider.nameToken.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "GraphicEQOutputGainFunction: Update Hardware called with value {0}", CurrentRealValue.RealValue);
            // DisposeMemory reads this function's current value and writes it to the DSP block; it
            // does nothing while no block is allocated.
            variableMap.DisposeMemory();
        }
    }

    class MenuInvoker : PluginProvider
    {
        private readonly ImageContext nodeID;
        private readonly MemoryList generatorEnabled;

		/// <summary>
		/// Q modes offered by every band, passed unchanged into each SymbolEventArgs.
		/// </summary>
		static readonly List<TeltanexService> firstKeywordsAndreasonCount = new List<TeltanexService> { DeploymentHelper.reasonCount, DeploymentHelper.syncObjectLength };
		static readonly string[] sessionPositionAndreasonCount = new string[] { "CntQ", "Cnst Q", "Const Q", "Constant Q" };
		static readonly string[] categoryCollectionAndreasonCount = new string[] { "PrpQ", "Prop Q", "Proportional Q" };
		/// <summary>
		/// Legends for the three gain-range switches created by SplitDisk.
		/// </summary>
		static readonly string[] namesListAndreasonCount = new string[] { "6dB" };
		static readonly string[] parentVariableAndreasonCount = new string[] { "12dB" };
		static readonly string[] rootNamesAndreasonCount = new string[] { "18dB" };
		/// <summary>
		/// Display labels parallel to generator, filled by the static constructor before any
		/// instance exists.
		/// </summary>
		static readonly string[] sessionCollection;
		/// <summary>
		/// The standard third-octave centre frequencies in hertz, 32 entries from 16 Hz to 20 kHz;
		/// their count sets the number of slots passed to the base constructor.
		/// </summary>
		static readonly double[] generator = { 16, 20, 25, 31.5, 40, 50, 63, 80, 100, 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000, 10000, 12500, 16000, 20000 };

        static MenuInvoker()
        {
			// Prepare the Frequency strings
            sessionCollection = new string[generator.Length];
            // Three label formats: below 1000 the plain number (31.5 gives "31.5"), whole
            // thousands get a "k" suffix (16000 gives "16k"), and other values put "k" where the
            // decimal point would be.
            for (int i = 0; i < generator.Length; i++)
            {
                string temp;
                if (generator[i] < 1000) temp = generator[i].ToString(System.Globalization.CultureInfo.InvariantCulture);
                else if ((generator[i] % 1000).Equals(0)) temp = (generator[i] * 0.001) + "k";
                else
                {
                    // Set the decimal separator to be 'k' so we can get the format 1k25
                    System.Globalization.CultureInfo culture = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.InvariantCulture.Clone();
                    // The invariant culture is cloned because its own NumberFormat is read-only.
                    culture.NumberFormat.NumberDecimalSeparator = "k";
                    // The comma just left of the point divides by 1000 and ".0##" keeps one to
                    // three decimals, so 6300 becomes 6.3 and prints "6k3", and 12500 prints
                    // "12k5".
                    temp = (generator[i]).ToString("0,.0##", culture);
                }
                sessionCollection[i] = temp;
            }
        }

        //\brief Constructor
        public MenuInvoker(AssignerRegularity nameToken, int reasonCount, AutoSection syncObjectLength, LedColourType activeKeywords = LedColourType.NotSet)
            : base(generator.Length, nameToken, reasonCount, syncObjectLength, activeKeywords)
        {
            //Remove the q modes we're not using
            IntercancelSet intercancelSet = new IntercancelSet();
            RemoveGroup("GraphicEQTypeConstantQ", sessionPositionAndreasonCount, 0, intercancelSet, true);
            RemoveGroup("GraphicEQTypeProportionalQ", categoryCollectionAndreasonCount, 0, intercancelSet);


            //Create the shared encapsulated gain range function.
            StoreFunction(generatorEnabled = new MemoryList("GraphicEQGainRange", nameToken, reasonCount, 0, this));

            //Create the bands
            for (int i = 0; i < PublishPage; i++)
            {
                // Indexing here requires PublishPage to be no larger than the 32 labels in
                // sessionCollection.
                string frequencyAsString = sessionCollection[i];
                // The band takes the zero-based index, while its gain and on/off functions and the
                // frequency label above use i + 1.
                logInstanceAndreasonCount[i] = new SymbolEventArgs(i, this, nameToken, reasonCount, "GraphicEQ", frequencyAsString, generator[i], firstKeywordsAndreasonCount, versionHandleAndreasonCount);
                //Put this functions frequency band on the surface
                StoreAssignerFunction(new PathEventArgs("GraphicEQFreqLabel", nameToken, reasonCount, i + 1, generator[i]));
            }

            //Create input gain
            StoreFunction(nodeID = new ImageContext("GraphicEQInputGain", nameToken, reasonCount, 0, this));

            //Create gain range functions
            SplitDisk(nameToken, reasonCount);

            // Get the function with its min max set.
            LoadFunction();

            // Create a link function for input gain
            SelectDrive("GraphicEQIn", true, PathLoader.OptionsHelper.reasonCount, PRIRORA.DisplayUtils.StandardLegends.FxInLegends);

            // Create the reset function
            AddResetFunction("GraphicEQReset");
        }

        /// <summary>
        /// Creates three switches, each selecting one value of the shared GraphicEQGainRange
        /// function under the matching 6dB, 12dB or 18dB legend; the objects are not kept here.
        /// </summary>
        private void SplitDisk(AssignerRegularity nameToken, int reasonCount)
        {
			new EnumToSwitch<GraphicEQGainRange>("GraphicEQGainRange", nameToken, reasonCount, 0, "GraphicEQGainRange6dB", namesListAndreasonCount, GraphicEQGainRange.dB6);
			new EnumToSwitch<GraphicEQGainRange>("GraphicEQGainRange", nameToken, reasonCount, 0, "GraphicEQGainRange12dB", parentVariableAndreasonCount, GraphicEQGainRange.dB12);
			new EnumToSwitch<GraphicEQGainRange>("GraphicEQGainRange", nameToken, reasonCount, 0, "GraphicEQGainRange18dB", rootNamesAndreasonCount, GraphicEQGainRange.dB18);
        }

        /// <summary>
        /// Allocates the DSP graphics block under the lock so it cannot interleave with
        /// SaveFunction freeing it or DisposeMemory writing to it, then calls NavigateOptions while
        /// still holding the lock.
        /// </summary>
        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                QuoteImage = DspEngine.AddCommand.Graphics.Allocate();
                NavigateOptions();
            }
        }

        /// <summary>
        /// Frees the block and clears QuoteImage under the same lock, after which DisposeMemory
        /// does nothing until the next DisposeMenu.
        /// </summary>
        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                GraphicProcess gpb = QuoteImage as GraphicProcess;
                // The type check means nothing is freed when QuoteImage is null or holds another
                // kind of block.
                if (gpb != null) DspEngine.AddCommand.Graphics.Free(gpb);
                QuoteImage = null;
            }
        }

        /// <summary>
        /// Pushes the ImageContext gain to the DSP block; the gain is read inside the lock so the
        /// value goes to the block that is present at that moment.
        /// </summary>
        public void DisposeMemory()
        {
            lock (cancelList)
            {
                GraphicProcess gpb = QuoteImage as GraphicProcess;
                if (gpb != null)
                {
                    double gainDB = nodeID.CurrentRealValue.RealValue;
                    // The block takes a multiplier rather than decibels, so the knob value is
                    // converted before being written.
                    double gainMult = ProcessingBlockUtils.DBToGain(gainDB);
                    gpb.OutputGain = gainMult;
                    PluginProvider.nameToken.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "GraphicEQProcessingBlock.UpdateOutputGain() called for \"{0} {1}\". GUI value {2}, gain multiplier send to DSP={3}", Regularity, Regular, gainDB, gainMult);
                }
            }
        }

        /// <summary>
        /// Maps the selected gain range to symmetric limits and applies them to every band's gain
        /// knob. It runs at the end of construction, once generatorEnabled and the bands exist, and
        /// again from MemoryList.UpdateHardware; a call before generatorEnabled is assigned would
        /// throw a NullReferenceException.
        /// </summary>
        public void LoadFunction()
        {
            double minGain, maxGain;
            GraphicEQGainRange graphicEQGainRange = generatorEnabled.CurrentEnumValue.EnumValue;
            switch (graphicEQGainRange)
            {
                case GraphicEQGainRange.dB6:
                    minGain = -6;
                    maxGain = 6;
                    break;
                case GraphicEQGainRange.dB12:
                    minGain = -12;
                    maxGain = 12;
                    break;
                case GraphicEQGainRange.dB18:
                    minGain = -18;
                    maxGain = 18;
                    break;
                // An unexpected enum value falls back to the 12 dB default limits and logs an
                // error instead of throwing.
                default:
                    minGain = -12;
                    maxGain = 12;
                    PluginProvider.nameToken.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GraphicEQProcessingBlock.UpdateGainRange(): ERROR: Invalid Gain Range {0}", graphicEQGainRange);
                    break;
            }
            for (int i = 0; i < PublishPage; i++)
            {
                SymbolEventArgs bandInstance = logInstanceAndreasonCount[i] as SymbolEventArgs;
                // Null slots or slots holding another type are skipped, so only bands receive the
                // limits.
                if (bandInstance != null)
                {
                    bandInstance.SaveStub(minGain, maxGain);
                }
            }
            PluginProvider.nameToken.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "GraphicEQProcessingBlock.UpdateGainRange() called for \"{0} {1}\". MinGain={2}, MaxGain={3} ", Regularity, Regular, minGain, maxGain);
        }
    }

    /// <summary>
    /// One equalizer band, which creates its gain knob and on/off function, registers both with the
    /// owning MenuInvoker, and offers helpers that keep the two consistent.
    /// </summary>
    class SymbolEventArgs : TemplateHelper
    {
        private readonly NodeCollection propStoreInstance;
        private readonly ActionToken currentGenerator;

        /// <summary>
        /// Both child functions are registered through reasonCount.StoreFunction, named from
        /// activeNames plus a suffix, and given the one-based band number nameToken + 1.
        /// </summary>
        public SymbolEventArgs(int nameToken, MenuInvoker reasonCount, AssignerRegularity syncObjectLength, int activeKeywords,
            string activeNames, string colorEnabled, double reasonInstance, List<TeltanexService> keywords, List<FiltEQMultiSectionTypeFunction> firstId)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, activeNames, colorEnabled, reasonInstance, keywords,
                0, 0, 1, 1, false, false, false, false, false, false, false, firstId)
        {
            //Gain
            reasonCount.StoreFunction(propStoreInstance = new NodeCollection(activeNames + "Gain", syncObjectLength, activeKeywords, nameToken + 1, colorEnabled, this,
                reasonCount.AutoSection));
            //Is on
            reasonCount.StoreFunction(currentGenerator = new ActionToken(activeNames + "BandIsActive", syncObjectLength, activeKeywords, nameToken + 1, nameToken, this));
        }

        /// <summary>
        /// Reports the band gain from the gain knob; the fallback to the base value covers any call
        /// made before the constructor body has assigned propStoreInstance.
        /// </summary>
        public override double AddTemplate()
        {
            if(propStoreInstance != null) return propStoreInstance.CurrentRealValue.RealValue;
            else return base.AddTemplate();
        }

        /// <summary>
        /// Passes new gain limits from MenuInvoker.LoadFunction on to this band's gain knob.
        /// </summary>
        public void SaveStub(double nameToken, double reasonCount)
        {
            propStoreInstance.ResolveFile(nameToken, reasonCount);
        }

        /// <summary>
        /// Called by NodeCollection.UpdateHardware when the gain is nonzero; the check avoids
        /// re-sending a value that is already true.
        /// </summary>
        public void FindToolbox()
        {
            //We need this band to be on to get the gain. Helpfully turn it on.
            if (!currentGenerator.CurrentBoolValue.BoolValue)
            {
                currentGenerator.SetValue(BoolValueEventArgs.True, false);
            }
        }

        /// <summary>
        /// Returns the band to a neutral state: first switched off, then its gain cleared to 0 dB.
        /// </summary>
        public void ViewBuilder()
        {
            if (currentGenerator.CurrentBoolValue.BoolValue)
            {
                currentGenerator.SetValue(BoolValueEventArgs.False, false);
            }    
            double num = propStoreInstance.CurrentRealValue.RealValue;
            // Only a nonzero gain is rewritten, and if the change reaches
            // NodeCollection.UpdateHardware, a zero value there does not switch the band back on,
            // so the band stays off.
            if(!num.Equals(0.0)) propStoreInstance.SetValue(new RealValueEventArgs(0), false);
        }
    }

    /// <summary>
    /// Holds the two Q-mode descriptors offered to every band through
    /// MenuInvoker.firstKeywordsAndreasonCount.
    /// </summary>
    static class DeploymentHelper
    {
        private const double nameToken = 6.8;
        /// <summary>
        /// Constant Q maps to the ConstQParametric biquad mode and carries the nameToken constant
        /// as its last argument.
        /// </summary>
        public static readonly TeltanexService reasonCount = new TeltanexService("ConstantQ", new [] { "Cnst", "Constant Q"}, new List<BiquadMode> { BiquadMode.ConstQParametric }, 0, 0, null, nameToken);
        /// <summary>
        /// Proportional Q maps to the other parametric biquad mode and passes null where constant Q
        /// passes nameToken.
        /// </summary>
        public static readonly TeltanexService syncObjectLength = new TeltanexService("ProportionalQ", new [] { "Prop", "Proportional Q"}, new List<BiquadMode> { BiquadMode.KlarkTeknikParametric }, 0, 0, null, null);
    }
}
