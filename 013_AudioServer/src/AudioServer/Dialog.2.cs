/*
 * Builds the control surface for an FFT analyser block and drives its DSP processing block. A
 * static constructor precomputes 320 slot frequencies with text labels, which ProcessEmulator
 * publishes as shared display elements. Each instance's constructor creates its setting voices,
 * speed switches and graph, and subscribes to solution changes so that the difference option
 * tracks how many solutions exist. ConnectActivity acquires the DSP block and UncheckBuilder
 * releases it, while SaveVector and ChangeXmlFile push the offset and speed to it. All four take
 * the managerPosition lock, so a write never overlaps the block being swapped or released.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using AssignerLib;
using AudioEngine;
using PRIRORA.CmdInterp;
using PRIRORA.Assigner;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.IO;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen;

namespace AudioServer
{
    internal class Dialog : MenuLayout,
                               MenuSet
    {
        /// <summary>
        /// Shared by every instance; SaveVector and ChangeXmlFile write their verbose and error
        /// events to it.
        /// </summary>
        public static readonly SeverityTraceSource    firstHandler;
        /// <summary>
        /// Frequencies of the 320 display slots in ascending order, filled once by the static
        /// constructor and published through ActivatorTable.
        /// </summary>
        public static readonly List<double>         userDataPosition;
        /// <summary>
        /// Text labels that match userDataPosition index for index, published by ProcessEmulator.
        /// </summary>
        public static readonly List<string>     outputCollection;
        
        /// <summary>
        /// Each voice below is registered with ClearNetwork in the constructor; lineInitialized
        /// supplies the offset read by SaveVector and currentUri the speed read by ChangeXmlFile.
        /// </summary>
        private readonly StoreEditor         lineInitialized;
        private readonly Stub          currentUri;
        private readonly ReferenceConverter         optionsDisposed;
        private readonly PluginStream     parentGenerator;
        private readonly DialogDesigner         containerToken;
        /// <summary>
        /// Difference voice whose validity DetachDevice switches according to the solution count.
        /// </summary>
        private readonly NetworkProvider    firstUserData;
        /// <summary>
        /// Graph element that receives the refresh requests coming through MenuSet.FindForm.
        /// </summary>
        private readonly ImageHelper nodeToken;

        static Dialog()
        {
            firstHandler = new SeverityTraceSource("FftAnalyserBlock", true);
            
            userDataPosition          = new List<double>();
            outputCollection = new List<string>();

            // The loop walks down from 24000 in steps of fDelta and halves the step each time the
            // frequency reaches fSwitch, so each band gets 32 slots: 32 steps of 375 reach 12000,
            // then 32 steps of 187.5 reach 6000, and so on.
            double fDelta = 375, fFreq = 24000, fSwitch = 12000;

            // Runs 320 times; Insert(0, ...) puts each lower value in front, so both lists end up
            // in ascending order.
            for(int i = 319;i >= 0;i--)
            {
                fFreq -= fDelta;
                userDataPosition.Insert(0,fFreq);
                // Values of 1000 and above are shown in kHz with two decimals, e.g. 12000 gives
                // "12.00kHz"; smaller ones are shown in whole Hz, e.g. 750 gives "750Hz".
                outputCollection.Insert(0,
                                          fFreq >= 1000
                                            ? (fFreq/1000).ToString("F2") + "kHz"
                                            : fFreq.ToString("F0") + "Hz");
                // Exact equality works because every value here is a multiple of 375/256, which a
                // double holds exactly. The guard fails at 46.875, so halving stops there and the
                // step 1.46484375 carries on for the last 32 slots, from 46.875 down to exactly 0,
                // which becomes the first list entry.
                if (fFreq.Equals(fSwitch) && fFreq >= 93.75)
                {
                    fSwitch /= 2;
                    fDelta /= 2;
                }
            }
        }

        /// <summary>
        /// Registers six setting voices, colours the ShowMax LED red and the ShowUser and UserFreq
        /// LEDs green, and adds the speed switches and the input and reset controls. It then calls
        /// CloseLine, and only after that loads the graph and hooks the solution-change event.
        /// </summary>
        public Dialog(AssignerRegularity queryID, int activeFont, AutoSection sessionCache, LedColourType uriHandle = LedColourType.Orange)
            : base(queryID, activeFont, sessionCache, uriHandle, false, false)
        {
            ClearNetwork(lineInitialized = new StoreEditor("FFTAnalyserOffset", queryID, activeFont, 0, this), null);
            ClearNetwork(currentUri = new Stub("FFTAnalyserSpeed", queryID, activeFont, 0, this), null);
            ClearNetwork(optionsDisposed = new ReferenceConverter("FFTAnalyserShowMax", queryID, activeFont, 0, this), null);
            ClearNetwork(parentGenerator = new PluginStream("FFTAnalyserShowUser", queryID, activeFont, 0, this), null);
            ClearNetwork(containerToken = new DialogDesigner("FFTAnalyserUserFreq", queryID, activeFont, 0, this), null);
            ClearNetwork(firstUserData = new NetworkProvider("FFTAnalyserDifference", queryID, activeFont, 0, this), null);

            ((AssignerFunction)optionsDisposed.GenericAssignerFunction).SetBaseColour(LedColourType.Red, true);
            ((AssignerFunction)parentGenerator.GenericAssignerFunction).SetBaseColour(LedColourType.Green, true);
            ((AssignerFunction)containerToken.GenericAssignerFunction).SetBaseColour(LedColourType.Green, true);

            FormatMenuItem(queryID, activeFont);

            SortDrive("FFTAnalyserIn", true, SelectionTable.NodeStack.activeFont, StandardLegends.FxInLegends);
            ((AssignerFunction)previousWindow.GenericAssignerFunction).SetInputValidity(InputValidity.Disabled, true);
            
            FreeSymbol("FFTAnalyserReset");

            CloseLine();
            
            LoadClient(nodeToken = new ImageHelper("FFTAnalyserGraph", queryID, activeFont, 0, this, windowAvailable, 0, DisplayAs.MeterGraph));
            // ProcessServer runs on each lineHeader event of windowAvailable, the same object the
            // graph was given, and re-evaluates the difference option.
            windowAvailable.lineHeader += ProcessServer;
        }

        /// <summary>
        /// The DSP block acquired by ConnectActivity, kept in the inherited timerCount; the getter
        /// yields null when nothing is held or when the held object is not a QueueSite.
        /// </summary>
        private QueueSite TestProcess
        {
            get { return timerCount as QueueSite; }
            set { timerCount = value; }
        }

        /// <summary>
        /// Creates the shared slot-frequency and slot-label elements at LevelInterim with zero ids;
        /// the instances are only constructed and not kept.
        /// </summary>
        public static void ProcessEmulator()
        {
            // Create control elements
            // ReSharper disable UnusedVariable
            new ActivatorTable("FFTAnalyserSlotFreqs",
                                AssignerRegularity.LevelInterim,
                                0,
                                0);

            new StringListDisplayAssignerFunction("FFTAnalyserSlotFreqLabels",
                                                    AssignerRegularity.LevelInterim,
                                                    0,
                                                    0,
                                                    new StringListValueEventArgs(outputCollection));
        }

        /// <summary>
        /// Asks windowAvailable for the current solutions and passes true only when there are two
        /// or more, e.g. one solution gives false. The same flag goes to every Dialog among the
        /// solutions, and OfType skips entries of other types.
        /// </summary>
        private void ProcessServer()
        {
            // Get visualisation solutions
            List<TextFileSet> solutions = windowAvailable.ExtractTeltanex();
            var solutionCount = solutions.Count;

            // The difference option is only available when there is more than one solution
            var bOptionsDisabled = (solutionCount > 1);
                 
            DetachDevice(bOptionsDisabled);

            // Also apply to the other solutions
            foreach (var plugin in solutions.OfType<Dialog>())
            {
                plugin.DetachDevice(bOptionsDisabled);
            }
        }

        /// <summary>
        /// Sets the difference function's validity to the flag. When the flag is false while the
        /// difference value is on, the value is reset to False, so the option is never left on
        /// while unavailable.
        /// </summary>
        private void DetachDevice(bool queryID)
        {
            ((DisableableAssignerFunction)firstUserData.GenericAssignerFunction).SetValidity(queryID);
            if(!queryID && firstUserData.CleanAspect.BoolValue)
            {
                firstUserData.SortDatabase(BoolValueEventArgs.False, false);
            }
        }

        /// <summary>
        /// A graph refresh requested through MenuSet is handed to the graph element.
        /// </summary>
        void MenuSet.FindForm()
        {
            nodeToken.LoadTeltanex();
        }

        /// <summary>
        /// Each switch binds the FFTAnalyserSpeed voice to exactly one speed value.
        /// </summary>
        private void FormatMenuItem(AssignerRegularity queryID, int activeFont)
        {
            #region FftAnalyserSpeed
            // EnumToSwitch will show some LEDs to tell the user which is the currently active speed.
            
            new EnumToSwitch<FftAnalyserSpeed>("FFTAnalyserSpeed", queryID, activeFont, 0, "FFTAnalyserSpeedSlow", new[]{ "Slow" }, new List<FftAnalyserSpeed>{ FftAnalyserSpeed.Slow }, new Dictionary<FftAnalyserSpeed,LedValueEventArgs>{{ FftAnalyserSpeed.Slow, EnumToSwitchConstants.OnLedValueEventArgs }});
            new EnumToSwitch<FftAnalyserSpeed>("FFTAnalyserSpeed", queryID, activeFont, 0, "FFTAnalyserSpeedFast", new[]{ "Fast" }, new List<FftAnalyserSpeed>{ FftAnalyserSpeed.Fast }, new Dictionary<FftAnalyserSpeed,LedValueEventArgs>{{ FftAnalyserSpeed.Fast, EnumToSwitchConstants.OnLedValueEventArgs }});
            new EnumToSwitch<FftAnalyserSpeed>("FFTAnalyserSpeed", queryID, activeFont, 0, "FFTAnalyserSpeedImpulse", new[]{ "Imp" }, new List<FftAnalyserSpeed>{ FftAnalyserSpeed.Impulse }, new Dictionary<FftAnalyserSpeed,LedValueEventArgs>{{ FftAnalyserSpeed.Impulse, EnumToSwitchConstants.OnLedValueEventArgs }});
            #endregion FftAnalyserSpeed
        }

        /// <summary>Returns current sample rate of the session</summary>
        /// <returns>Current sample rate</returns>
        protected double InsertSelection()
        {
            return SettingsViewer.SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        }

        /// <summary>
        /// Obtains a block from FormatToolbar.PublishClient and stores it under the lock that
        /// SaveVector and ChangeXmlFile also take.
        /// </summary>
        protected override void ConnectActivity()
        {
            lock (managerPosition)
            {
                TestProcess = DriveDictionary.ReduceSelection.FormatToolbar.PublishClient();
            }
        }

        /// <summary>
        /// Hands the block back through BatchBuildTemplate only when one is held, then clears it,
        /// so a repeated call without a new ConnectActivity does nothing.
        /// </summary>
        protected override void UncheckBuilder()
        {
            lock (managerPosition)
            {
                if (TestProcess != null)
                {
                    DriveDictionary.ReduceSelection.FormatToolbar.BatchBuildTemplate(TestProcess);
                }

                TestProcess = null;
            }
        }

        /// <summary>
        /// Converts the offset setting with ContextDesigner.AttachFile, narrows it to float and
        /// writes it to the DSP block; when no block is held the call does nothing.
        /// </summary>
        public void SaveVector()
        {
            lock (managerPosition)
            {
                if (TestProcess != null)
                {
                    Double dOffset   = lineInitialized.UpdatePane.RealValue;
                    var fDspOffset = (float)ContextDesigner.AttachFile(dOffset);

                    // Update the DSP with the new value
                    TestProcess.DisconnectProcess = fDspOffset;
                    firstHandler.TraceEvent(
                        TraceEventType.Verbose,
                        0,
                        @"FftAnalyserProcessingBlock.UpdateOffset() called for ""{0} {1}"". Written DSP value Offset={2}",
                        ReplaceProcess,
                        EditImage,
                        fDspOffset);
                }
            }
        }

        /// <summary>
        /// Maps the speed setting to the DSP code: Slow is 0, Fast is 1 and Impulse is 2. Any other
        /// enum value writes 0 and logs an error. Nothing happens when no block is held.
        /// </summary>
        public void ChangeXmlFile()
        {
            lock (managerPosition)
            {
                if (TestProcess != null)
                {
                    var eGUIspeed = currentUri.ToggleLine.EnumValue;

                    int iDspSpeed;
                    switch (eGUIspeed)
                    {
                        case FftAnalyserSpeed.Slow:
                            iDspSpeed = 0;
                            break;
                            
                        case FftAnalyserSpeed.Fast:
                            iDspSpeed = 1;
                            break;
                            
                        case FftAnalyserSpeed.Impulse:
                            iDspSpeed = 2;
                            break;
                            
                        default:
                            iDspSpeed = 0;
                            firstHandler.TraceEvent(
                                TraceEventType.Error,
                                0,
                                @"FftAnalyserProcessingBlock.UpdateSpeed(): ERROR: Invalid guiSpeed {0}",
                                eGUIspeed);
                            break;
                        
                    }

                    TestProcess.SelectTeltanex = iDspSpeed;
                    firstHandler.TraceEvent(
                        TraceEventType.Verbose,
                        0,
                        @"FftAnalyserProcessingBlock.UpdateSpeed() called for ""{0} {1}"". GUI value {2}, written DSP value speed={3}",
                        ReplaceProcess, EditImage, eGUIspeed, iDspSpeed);
                }
            }
        }

        /// <summary>
        /// Read-only display element that publishes userDataPosition as the slot frequencies, with
        /// input disabled and output internal only.
        /// </summary>
        private class ActivatorTable : AssignerFunction
        {
            public ActivatorTable(string queryID, AssignerRegularity activeFont, int sessionCache, int uriHandle)
            : base(
                (queryID), 
                activeFont, 
                sessionCache, 
                uriHandle, 
                DisplayAs.MeterSlotFreqs, 
                new DoubleListValueEventArgs(Dialog.userDataPosition), 
                InputValidity.Disabled, 
                OutputValidity.InternalOnly, 
                DisplayUnits.Slot,
                LedColourType.Off,
                true)
            {
            }

            /// <summary>
            /// Left empty, so any input that reaches this element is ignored.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
            }
        }
    }
}
