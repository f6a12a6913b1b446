/*
 * Builds and runs a graphic EQ block with 32 fixed centre frequencies from 16 Hz to 20 kHz and a
 * number of display slots (PublishPage) onto which the enabled bands are mapped. The constructor
 * creates the per-band gain, switch and frequency-label functions, plus the gain range, input gain
 * and DSP usage functions, and then applies the current gain range. QuoteForm reads the band
 * enable flags, packs the enabled bands into the slots in ascending order, and updates the LEDs,
 * the usage figure and the validity flags. DisposeMenu and SaveFunction take a DSP process from,
 * and return it to, a pool for 8, 16 or 24 slots while holding the cancelList lock, which
 * DisposeMemory also holds while it writes the output gain.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.StatusBarLib;

namespace AudioServer
{
    class WindowStream : PluginProvider
    {
        /// <summary>
        /// Band count, equal to the length of the frequency table (32); every per-band array is
        /// sized from it.
        /// </summary>
        public static int previousVersion
        {
            get { return generator.Length; }
        }

        /// <summary>
        /// Centre frequencies in Hz, in ascending order; the array index is the band index used
        /// throughout the class.
        /// </summary>
        private static readonly double[] generator;

        /// <summary>
        /// Serves as the 1 kHz entry of the table and as the threshold and divisor for the
        /// kilohertz labels.
        /// </summary>
        private const double currentSessionAndreasonCount = 1000.0;

        /// <summary>
        /// Passed to every display slot the constructor creates.
        /// </summary>
        private static readonly List<TeltanexService> activeReasonAndreasonCount = new List<TeltanexService>() { DeploymentHelper.reasonCount, DeploymentHelper.syncObjectLength };

        private readonly PathEventArgs[] versionInitializedAndreasonCount;
        private readonly WindowSite[] nextReason;
        private readonly ClientScope[] optionsDisposedAndreasonCount;

        private readonly ServerStream propStoreHandleAndreasonCount;

        private readonly FormStream keywordsAvailableAndreasonCount;
        private readonly ReferenceInvoker childTimerAndreasonCount;

        private readonly ReadonlyRealAssignerFunction userDataDisposed;

        /// <summary>
        /// Reads back as null when the stored process is of another type, so callers test for null
        /// before use.
        /// </summary>
        protected PRIRORA.AudioEngineLib.CrossfadingEqWithGainFxProcess ViewServer
        {
            set { messageList = value; }
            get { return messageList as PRIRORA.AudioEngineLib.CrossfadingEqWithGainFxProcess; }
        }

        private readonly ResourceCollection[] rootQueryAndreasonCount;
        private static readonly string[] namesListAndreasonCount = { "6dB" };
        private static readonly string[] parentVariableAndreasonCount = { "12dB" };
        private static readonly string[] rootNamesAndreasonCount = { "18dB" };
        private static readonly string[] dataMap = { "DSP", "DSP Usage" };

        /// <summary>
        /// Text label for each band frequency, built once by the static constructor.
        /// </summary>
        private static readonly string[] sessionCollection;

        static WindowStream()
        {
            generator = new double[]
            {
                16.0, 20.0, 25.0, 31.5, 40.0, 50.0, 63.0, 80.0, 100.0, 125.0, 160.0, 200.0, 250.0, 315.0, 400.0, 500.0, 630.0,
                800.0, currentSessionAndreasonCount, 1250.0, 1600.0, 2000.0, 2500.0, 3150.0, 4000.0, 5000.0, 6300.0, 8000.0, 10000.0,
                12500.0, 16000.0, 20000.0
            };

            sessionCollection = new string[generator.Length];

                for (int x = 0; x < sessionCollection.Length; x++)
                {
                    string freqLabel;
                    // Examples: 31.5 stays "31.5"; 2000 divides evenly by 1000 and becomes "2k";
                    // 1250 uses a culture whose decimal separator is k, and the comma in the
                    // format scales by 1000, which gives "1k25".
                    if (generator[x] < currentSessionAndreasonCount)
                    {
                        freqLabel = generator[x].ToString(System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        if ((generator[x] % currentSessionAndreasonCount).Equals(0.0))
                        {
                            freqLabel = (generator[x] * 0.001) + "k";
                        }
                        else
                        {
                            // The clone is needed because the invariant culture is read-only.
                            System.Globalization.CultureInfo customCulture = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.InvariantCulture.Clone();
                            customCulture.NumberFormat.NumberDecimalSeparator = "k";
                            freqLabel = generator[x].ToString(@"0,.0##", customCulture);
                        }
                    }
                    sessionCollection[x] = freqLabel;
                }
            
        }

        public WindowStream(AssignerRegularity nameToken, Int32 reasonCount, AutoSection syncObjectLength, Int32 activeKeywords,
            string activeNames, LedColourType colorEnabled = LedColourType.Red)
            : base(activeKeywords, nameToken, reasonCount, syncObjectLength, colorEnabled)
        {
            // The per-band arrays are sized by the band count, while the display slots are sized
            // by PublishPage.
            versionInitializedAndreasonCount = new PathEventArgs[previousVersion];
            nextReason = new WindowSite[previousVersion];
            optionsDisposedAndreasonCount = new ClientScope[previousVersion];

            // Both Q type groups share this set; the constant-Q group is passed true and the
            // proportional-Q group false.
            var contextAndreasonCount = new IntercancelSet(false);
            RemoveGroup(activeNames + "TypeConstantQ", new[] { "CntQ", "Cnst Q", "Const Q", "Constant Q" }, 0, contextAndreasonCount, true);
            RemoveGroup(activeNames + "TypeProportionalQ", new[] { "PrpQ", "Prop Q", "Proportional Q" }, 0, contextAndreasonCount, false);

            // The gain range function must exist before LoadFunction runs, because LoadFunction
            // reads its current value.
            StoreFunction((childTimerAndreasonCount = new ReferenceInvoker(activeNames + "GainRange", nameToken, reasonCount, 0, this)));

            // Each slot gets its index, this block as its owner, and a 1-based label such as "1".
            for (Int32 x = 0; x < PublishPage; x++)
            {
                logInstanceAndreasonCount[x] = new ResourceCollection(x, this, nameToken, reasonCount, activeNames, System.Convert.ToString(x + 1),
                    currentSessionAndreasonCount, activeReasonAndreasonCount, versionHandleAndreasonCount);
            }

            // Typed view of the same slot objects, used to read and set BandNum.
            rootQueryAndreasonCount = Array.ConvertAll(logInstanceAndreasonCount, input => input as ResourceCollection);

            // regular functions
            StoreFunction((propStoreHandleAndreasonCount = new ServerStream(activeNames + "BandStates", nameToken, reasonCount, 0, this, PublishPage)));

            // For each band x, the loop creates a gain slider, an LED band switch that starts off,
            // and a frequency label that carries generator[x]; bandIndexToken is 1-based, while x
            // is the array index.
            for (Int32 x = 0; x < previousVersion; x++)
            {
                Int32 bandIndexToken = x + 1;
                String freqLabelToken = sessionCollection[x];

                StoreFunction((nextReason[x] = new WindowSite(activeNames + "Gain", nameToken, reasonCount, bandIndexToken, x, freqLabelToken, this)));
                StoreAssignerFunction((optionsDisposedAndreasonCount[x] = new ClientScope(activeNames + "BandSwitch", nameToken, reasonCount, bandIndexToken, x,
                    propStoreHandleAndreasonCount, LedValueEventArgs.Off)));
                StoreAssignerFunction((versionInitializedAndreasonCount[x] = new PathEventArgs(activeNames + "FreqLabel", nameToken, reasonCount, bandIndexToken,
                    generator[x])));
            }


            StoreFunction((keywordsAvailableAndreasonCount = new FormStream(activeNames + "InputGain", nameToken, reasonCount, 0, this)));

            StoreAssignerFunction((userDataDisposed = new ReadonlyRealAssignerFunction(activeNames + "BiquadUsage", nameToken, reasonCount, 0, DisplayAs.DisplayAsGain, 0.0, 0.0, 100.0,
                dataMap, false)));

            SplitDisk(nameToken, reasonCount, activeNames); // gain range assigner function definitions

            // Runs only after every gain slider exists, so the current range reaches all of them.
            LoadFunction();

            SelectDrive(activeNames + "In", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);
            AddResetFunction(activeNames + "Reset");
        }

        private void EditToolbar()
        {
        }

        /// <summary>
        /// Binds three switch names to the three gain range values; the created objects are not
        /// kept in fields.
        /// </summary>
        private void SplitDisk(AssignerRegularity nameToken, int reasonCount, string syncObjectLength)
        {
            new EnumToSwitch<GraphicEQGainRange>(syncObjectLength + "GainRange", nameToken, reasonCount, 0, syncObjectLength + "GainRange6dB", namesListAndreasonCount,
                GraphicEQGainRange.dB6);
            new EnumToSwitch<GraphicEQGainRange>(syncObjectLength + "GainRange", nameToken, reasonCount, 0, syncObjectLength + "GainRange12dB", parentVariableAndreasonCount,
                GraphicEQGainRange.dB12);
            new EnumToSwitch<GraphicEQGainRange>(syncObjectLength + "GainRange", nameToken, reasonCount, 0, syncObjectLength + "GainRange18dB", rootNamesAndreasonCount,
                GraphicEQGainRange.dB18);
        }

        protected override void DisposeMenu()
        {
            // Uses the same lock as SaveFunction and DisposeMemory, so allocation, release and
            // gain writes do not interleave.
            lock (cancelList)
            {
                // Only 8, 16 or 24 slots have a pool; any other count logs an error and returns
                // before base.NavigateOptions, which leaves ViewServer unset.
                switch (this.PublishPage)
                {
                    case 8:
                        ViewServer = AddCommand.MEq8s.Allocate();
                        break;

                    case 16:
                        ViewServer = AddCommand.MEq16s.Allocate();
                        break;

                    case 24:
                        ViewServer = AddCommand.MEq24s.Allocate();
                        break;
                    default:
                        nameToken.TraceEvent
                            (System.Diagnostics.TraceEventType.Error, 0,
                                "MEQProcessingBlock.AllocateDspBlock(): failed to allocate DSP, invalid number of bands {0}",
                                this.PublishPage);
                        return;
                };

                base.NavigateOptions();
            }
        }

        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                // Each process goes back to the pool that matches its runtime type; an unknown
                // type is only logged, and ViewServer is cleared in every case.
                if (ViewServer != null)
                {
                    if (ViewServer is MEq8Process)
                        AddCommand.MEq8s.Free((MEq8Process)ViewServer);
                    else if (ViewServer is MEq16Process)
                        AddCommand.MEq16s.Free((MEq16Process)ViewServer);
                    else if (ViewServer is MEq24Process)
                        AddCommand.MEq24s.Free((MEq24Process)ViewServer);
                    else
                    {
                        nameToken.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                            "MEQProcessingBlock.DeallocateDspBlock(): failed to deallocate DSP, unknown type of DspMEqProcess {0}", ViewServer.GetType());
                    }
                        
                    ViewServer = null;
                }
            }
        }

        public void DisposeMemory()
        {
            lock (cancelList)
            {
                // Does nothing before a process is allocated or after it is released.
                if (ViewServer != null)
                {
                    var gainDbToken = keywordsAvailableAndreasonCount.CurrentRealValue.RealValue;
                    // Converts the dB setting to a linear multiplier; for example, 0 dB gives 1.0.
                    var gainMultiplierToken = ProcessingBlockUtils.DBToGain(gainDbToken);
                    ViewServer.OutputGain = gainMultiplierToken;

                    nameToken.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                        "MEQProcessingBlock.UpdateOutputGain() called for \"{0} {1}\". GUI value {2}, gain multiplier send to DSP={3}",
                        Regularity, Regular, gainDbToken, gainMultiplierToken);
                }
            }
        }

        public void LoadFunction()
        {
            Double minGainDbToken, maxGainDbToken;

            // An unexpected range value falls back to ±12 dB and is logged as an error.
            GraphicEQGainRange gainRange = childTimerAndreasonCount.CurrentEnumValue.EnumValue;

            switch (gainRange)
            {
                case GraphicEQGainRange.dB6:
                    minGainDbToken = -6.0;
                    maxGainDbToken = 6.0;
                    break;

                case GraphicEQGainRange.dB12:
                    minGainDbToken = -12.0;
                    maxGainDbToken = 12.0;
                    break;

                case GraphicEQGainRange.dB18:
                    minGainDbToken = -18.0;
                    maxGainDbToken = 18.0;
                    break;

                default:
                    minGainDbToken = -12.0;
                    maxGainDbToken = 12.0;
                    nameToken.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                        "MEQProcessingBlock.UpdateGainRange(): ERROR: Invalid Gain Range {0}", gainRange);
                    break;
            }

            // Every band slider gets the same symmetric limits.
            foreach (WindowSite gainSlider in nextReason)
            {
                gainSlider.ResolveFile(minGainDbToken, maxGainDbToken);
            }

            nameToken.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                "MEQProcessingBlock.UpdateGainRange() called for \"{0} {1}\". MinGain={2}, MaxGain={3} ", Regularity, Regular,
                minGainDbToken, maxGainDbToken);
        }

        public void PublishConfig(Int32 nameToken)
        {
            // Finds the display slot that shows this band; if there is one it is refreshed, and
            // bands not on display are ignored.
            Int32? oldBandIndexToken = DeleteDockingPane(nameToken);
            if (oldBandIndexToken != null)
                DisconnectToolbox((int)oldBandIndexToken);
        }

        public void TestVector(Int32 nameToken, RealValueEventArgs reasonCount)
        {
            // Only the band index is used; the passed value is not read.
            propStoreHandleAndreasonCount.ClearDomain(nameToken);
        }

        public void QuoteForm()
        {
            // One enable flag per band, indexed by band number.
            IReadOnlyList<bool> enablesToken = propStoreHandleAndreasonCount.LoadDatabase.BoolListValue;
            // Every slot is unmapped first, so slots from an earlier mapping show base values
            // unless they are reassigned below.
            foreach (ResourceCollection bandTmp in rootQueryAndreasonCount)
            {
                bandTmp.BandNum = null;
            }

            Int32 idxTokenX = 0;

            // Enabled bands fill the slots in ascending order: with bands 2, 5 and 9 enabled, slot
            // 0 shows band 2, slot 1 band 5 and slot 2 band 9, and idxTokenX ends at 3.
            for (Int32 idx = 0; idx < previousVersion; idx++)
            {
                if (enablesToken[idx])
                {
                    optionsDisposedAndreasonCount[idx].SendToDisplays(LedValueEventArgs.On);
                    rootQueryAndreasonCount[idxTokenX].BandNum = idx;
                    DisconnectToolbox(idxTokenX);
                    idxTokenX++;
                }
                else
                {
                    optionsDisposedAndreasonCount[idx].SendToDisplays(LedValueEventArgs.Off);
                    // A disabled band's gain is reset to 0.0.
                    nextReason[idx].SetValue(new RealValueEventArgs(0.0));
                }
            }

            Int32 activeBandsTotalToken = idxTokenX;

            // The remaining slots are refreshed while unmapped.
            for (Int32 xAndreasonCount = idxTokenX; xAndreasonCount < this.PublishPage; xAndreasonCount++)
            {
                DisconnectToolbox(xAndreasonCount);
            }

            // Update DSP usage
            userDataDisposed.SendValue(100.0 * activeBandsTotalToken / this.PublishPage);

            // update the validity of the function and tells the clients about it
            if (activeBandsTotalToken == this.PublishPage)
            {
                for (Int32 x = 0; x < previousVersion; x++)
                {
                    Boolean bandValidityTokenAndreasonCount = UpdateContext(x);

                    versionInitializedAndreasonCount[x].SetValidity(bandValidityTokenAndreasonCount);
                    nextReason[x].GenericAssignerFunction.SetValidity(bandValidityTokenAndreasonCount);
                    optionsDisposedAndreasonCount[x].SetValidity(bandValidityTokenAndreasonCount);
                }
            }
            else
            {
                // all bands are in a valid state
                for (Int32 x = 0; x < previousVersion; x++)
                {
                    versionInitializedAndreasonCount[x].SetValidity(true);
                    nextReason[x].GenericAssignerFunction.SetValidity(true);
                    optionsDisposedAndreasonCount[x].SetValidity(true);
                }
            }
        }

        /// <summary>
        /// Returns whether the band is mapped to one of the active display bands
        /// </summary>
        private Boolean UpdateContext(Int32 bandIdx)
        {
            // BandNum is nullable, so unmapped slots never match.
            return rootQueryAndreasonCount.Any(activeBandAndreasonCount => activeBandAndreasonCount.BandNum == bandIdx);
        }

        private void DisconnectToolbox(Int32 bandTokenIdx)//activate_display_band
        {
            logInstanceAndreasonCount[bandTokenIdx].SearchPath();
        }

        

        private Int32? DeleteDockingPane(Int32 nameToken)
        {
            Int32? nameTokenVer = null;
            // Returns the first slot mapped to the band, or null when none is.
            for (Int32 x = 0; x < this.PublishPage; ++x)
            {
                if (rootQueryAndreasonCount[x].BandNum == nameToken)
                {
                    nameTokenVer = (Int32)x;
                    break;
                }
            }

            return nameTokenVer;
        }

        public double PrintStub(int nameToken)
        {
            // nameToken is a 0-based band index into the gain sliders.
            return nextReason[nameToken].CurrentRealValue.RealValue;
        }

        public double JoinDeployment(int nameToken)
        {
            // For example, index 18 gives 1000.0.
            return generator[nameToken];
        }
    }
}
