/*
 * Owns one reverb DSP process and the thirteen knob functions, plus an optional ER-type function,
 * that edit it, and turns each knob value into the scale the process expects. The constructor
 * creates the functions and gives each one a reference to this block. A function's UpdateHardware
 * calls one of the public update methods here; for example ReverbHallMixFunction calls
 * RebuildPartition. That method reads the function's CurrentRealValue, converts it and writes it
 * to ReverbProcess. DisposeMenu takes a process from the DspEngine pool that matches the fixed ER
 * type, and SaveFunction returns it to the pool of its runtime type. All of these lock cancelList,
 * and each update is skipped while no process is held.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

#endregion

namespace AudioServer
{
	/// <summary>
	/// Reverb hall processing block, feeding the reverb settings of the assigner functions to the DSP
	/// </summary>
	internal class Stub : BitmapSettings
	{
		#region Constructor Function
        /// <summary>
        /// Constructor
        /// </summary>
        public Stub(AssignerRegularity regularity, int channel, AutoSection autoSection,
            string name, ReverbHallERType? erType = null, LedColourType ledColour = LedColourType.Orange)
            : base(regularity, channel, autoSection, ledColour, false, false)
        {
            // Stored before anything else because the HasValue test below reads it, and
            // DisposeMenu reads it later. Null means the ER type is chosen at run time rather than
            // fixed for this block.
            this.erType = erType;

            // Mix
            this.mixFunction = new ReverbHallMixFunction((name + "Mix"), channel, regularity, 0, this);
            // Every function is built the same way: its name is the block name plus a suffix, its
            // offset is 0, and it receives this block, so its value changes come back to the
            // update methods below. Each one is then handed to the base StoreFunction.
            base.StoreFunction(mixFunction);

            // This is the only function whose DSP value also depends on the sample rate.
            // OnSampleRateChanged and the pre-delay function both lead to EnableProcess.
            this.preDelayFunction = new ContextEditor((name + "PreDelay"), channel, regularity, 0, this);
            base.StoreFunction(preDelayFunction);

            this.erVerbMixFunction = new MenuItemSet((name + "ERVerbMix"), channel, regularity, 0, this);
            base.StoreFunction(erVerbMixFunction);

            this.erSizeFunction = new CommandLayout((name + "ERSize"), channel, regularity, 0, this);
            base.StoreFunction(erSizeFunction);

            this.erDensityFunction = new ReverbHallERDensityFunction((name + "ERDensity"), channel, regularity, 0, this);
            base.StoreFunction(erDensityFunction);

            this.erLengthFunction = new StreamInvoker((name + "ERLength"), channel, regularity, 0, this);
            base.StoreFunction(erLengthFunction);

            this.erCurveFunction = new TemplateList((name + "ERCurve"), channel, regularity, 0, this);
            base.StoreFunction(erCurveFunction);

            this.erDampingLowFunction = new DeviceDesigner((name + "ERDampingLow"), channel, regularity, 0, this);
            base.StoreFunction(erDampingLowFunction);

            this.erDampingHighFunction = new ResourceService((name + "ERDampingHigh"), channel, regularity, 0, this);
            base.StoreFunction(erDampingHighFunction);

            this.verbSizeFunction = new NodeManager((name + "VerbSize"), channel, regularity, 0, this);
            base.StoreFunction(verbSizeFunction);

            this.verbDecayFunction = new LineLoader((name + "VerbDecay"), channel, regularity, 0, this);
            base.StoreFunction(verbDecayFunction);

            this.verbDampingLowFunction = new FormService((name + "VerbDampingLow"), channel, regularity, 0, this);
            base.StoreFunction(verbDampingLowFunction);

            // GroupEditor's UpdateHardware calls SplitGroup, which writes VerbHighDamp.
            this.verbDampingHighFunction = new GroupEditor((name + "VerbDampingHigh"), channel, regularity, 0, this);
            base.StoreFunction(verbDampingHighFunction);

            // The input and reset controls use the same name prefix as the functions, so every
            // control of one block shares that prefix.
            base.SelectDrive((name + "In"), true, PathLoader.OptionsHelper.reasonCount, PRIRORA.DisplayUtils.StandardLegends.FxInLegends);

            base.AddResetFunction(name + "Reset");

            // Add the ER type selection if no fixed ER type was given
            if (!this.erType.HasValue)
            {
                this.erTypeFunction = new ReverbHallERTypeFunction((name + "ERType"), channel, regularity, 0, this);
                base.StoreFunction(erTypeFunction);

                // The switches are built with the same name + "ERType" that the ERType function
                // above was given.
                AddERTypeSwitches(regularity, channel, name);
            }

            // Watch the sample rate, the pre-delay depends on it
            ((FunctionViewerControl)SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate).ValueChanged += OnSampleRateChanged;
        }

        #endregion // Constructor Function

        
		#region Fields

        /// <summary>
        /// Each of these is assigned once in the constructor and never replaced. The update methods
        /// read each one's CurrentRealValue.
        /// </summary>
        private readonly ReverbHallMixFunction mixFunction;
        private readonly ContextEditor preDelayFunction;
        private readonly MenuItemSet erVerbMixFunction;
        private readonly CommandLayout erSizeFunction;
        private readonly ReverbHallERDensityFunction erDensityFunction;
        private readonly StreamInvoker erLengthFunction;
        private readonly TemplateList erCurveFunction;
        private readonly DeviceDesigner erDampingLowFunction;
        private readonly ResourceService erDampingHighFunction;
        private readonly NodeManager verbSizeFunction;
        private readonly LineLoader verbDecayFunction;
        private readonly FormService verbDampingLowFunction;
        private readonly GroupEditor verbDampingHighFunction;
        /// <summary>
        /// Null makes DisposeMenu use the original process, whose ER type is set at run time. A
        /// value makes DisposeMenu use one of five fixed-type processes.
        /// </summary>
        private readonly ReverbHallERType? erType;
        /// <summary>
        /// Assigned only when erType is null. Otherwise it stays null for the life of the block.
        /// </summary>
        private readonly ReverbHallERTypeFunction erTypeFunction;

        /// <summary>
        /// This is a SeverityTraceSource that writes text messages to the System Debugger
        /// </summary>
        public static readonly SeverityTraceSource sessionPosition = new SeverityTraceSource("ReverbHallBlock");


		#endregion // Fields
        /// <summary>
        /// Property getter that typecasts the original Dspblock
        /// to an ReverbHallProcess.
        /// </summary>
        private ReverbHallProcess ReverbProcess
        {
            // Because the getter uses as, an object of another type in messageList reads as null,
            // and every update method then skips its write.
            get
            {
                return this.messageList as ReverbHallProcess;
            }
            set
            {
                this.messageList = value;
            }
        }

        /// <summary>
        /// Creates five switches that each select one fixed ER type, each with two or three display
        /// legends of growing length. A sixth switch is given no value to select. The created
        /// objects are not assigned to any field.
        /// </summary>
        private void AddERTypeSwitches(AssignerRegularity regularity, int channel, string name)
        {
            new EnumToSwitch<ReverbHallERType>(name + "ERType", regularity, channel,
                0, name + "ERTypeRecordingRoom", new string[] { "Rec", "Rec Room", "Recording Room" },
                ReverbHallERType.RecordingRoom);
            new EnumToSwitch<ReverbHallERType>(name + "ERType", regularity, channel,
                0, name + "ERTypeStadium", new string[] { "Stdm", "Stadium" }, ReverbHallERType.Stadium);
            new EnumToSwitch<ReverbHallERType>(name + "ERType", regularity, channel,
                0, name + "ERTypeCathedral", new string[] { "Cdrl", "Cathdrl", "Cathedral" }, ReverbHallERType.Cathedral);
            new EnumToSwitch<ReverbHallERType>(name + "ERType", regularity, channel,
                0, name + "ERTypeTight", new string[] { "Tght", "Tight" }, ReverbHallERType.Tight);
            new EnumToSwitch<ReverbHallERType>(name + "ERType", regularity, channel,
                0, name + "ERTypeAmbience", new string[] { "Ambt", "Ambient" }, ReverbHallERType.Ambience);
            // The typed nulls choose the constructor overload that takes a list of values and a
            // dictionary of LED states. An untyped null could not pick between overloads.
            new EnumToSwitch<ReverbHallERType>(name + "ERType", regularity, channel,
                0, name + "ERTypeCycle", new string[] { "ER", "ER Type" },
                 null as List<ReverbHallERType>, null as Dictionary<ReverbHallERType, LedValueEventArgs>);

        }


		#region Method to send Dsp Instances to/from DspEngine

        /// <summary>
        /// Method to allocate and initialise the DSP block.
        /// </summary>
        override protected void DisposeMenu()
        {
            // Uses the same lock as the update methods, so no parameter write can overlap with the
            // process being replaced.
            lock (this.cancelList)
            {
                // Without a fixed type the original process is used. JoinQueue writes its ER type
                // from the ERType function.
                if (!this.erType.HasValue)
                {
                    this.ReverbProcess = DspEngine.AddCommand.ReverbsHallOriginal.Allocate();
                    return;
                }

                // Each fixed type takes its process from its own pool, so the variant cannot
                // change after allocation without freeing and allocating again.
                switch (this.erType.Value)
                {
                    case ReverbHallERType.RecordingRoom:
                        this.ReverbProcess = DspEngine.AddCommand.ReverbsHallRecordingRoom.Allocate();
                        break;

                    case ReverbHallERType.Stadium :
                        this.ReverbProcess = DspEngine.AddCommand.ReverbsHallStadium.Allocate();
                        break;
                    
                    case ReverbHallERType.Cathedral:
                        this.ReverbProcess = DspEngine.AddCommand.ReverbsHallCathedral.Allocate();
                        break;
                
                    case ReverbHallERType.Tight:
                        this.ReverbProcess = DspEngine.AddCommand.ReverbsHallTight.Allocate();
                        break;
                
                    case ReverbHallERType.Ambience:
                        this.ReverbProcess = DspEngine.AddCommand.ReverbsHallAmbient.Allocate();
                        break;

                    // An enum value not listed here only logs an error. ReverbProcess keeps
                    // whatever it held before, and the update methods act on that.
                    default :
                        sessionPosition.TraceEvent(TraceEventType.Error, 0,
                            "ReverbHallProcessingBlock.AllocateDspBlock(): Failed to allocate DSP, unknown ERType {0}",
                            erType);
                        break;
                }
            }
        }

        /// <summary>
        /// Method to free the DSP this allocated in DisposeMenu()
        /// </summary>
        override protected void SaveFunction()
        {
            // Taken under the same lock, so an update cannot write to a process that is being
            // returned to its pool.
            lock (this.cancelList)
            {
                if (this.ReverbProcess != null)
                {
                    // Each pool's Free takes its own concrete type. The runtime type is therefore
                    // tested in turn, and the process goes back to the pool whose type it matches.
                    if (this.ReverbProcess as ReverbHallOriginalProcess != null)
                    {
                        DspEngine.AddCommand.ReverbsHallOriginal.Free(this.ReverbProcess as ReverbHallOriginalProcess);
                    }
                    else if (this.ReverbProcess as ReverbHallRecordingRoomProcess != null)
                    {
                        DspEngine.AddCommand.ReverbsHallRecordingRoom.Free(this.ReverbProcess as ReverbHallRecordingRoomProcess);
                    }
                    else if (this.ReverbProcess as ReverbHallStadiumProcess != null)
                    {
                        DspEngine.AddCommand.ReverbsHallStadium.Free(this.ReverbProcess as ReverbHallStadiumProcess);
                    }
                    else if (this.ReverbProcess as ReverbHallCathedralProcess != null)
                    {
                        DspEngine.AddCommand.ReverbsHallCathedral.Free(this.ReverbProcess as ReverbHallCathedralProcess);
                    }
                    else if (this.ReverbProcess as ReverbHallTightProcess != null)
                    {
                        DspEngine.AddCommand.ReverbsHallTight.Free(this.ReverbProcess as ReverbHallTightProcess);
                    }
                    else if (this.ReverbProcess as ReverbHallAmbientProcess != null)
                    {
                        DspEngine.AddCommand.ReverbsHallAmbient.Free(this.ReverbProcess as ReverbHallAmbientProcess);
                    }
                    else
                    {
                        // A process of a type not listed here is logged and not freed, but it is
                        // still dropped below.
                        sessionPosition.TraceEvent(TraceEventType.Error, 0,
                            "ReverbHallProcessingBlock.DeallocateDspBlock(): Failed to de-allocate DSP, unknown type of ReverbHallProcess {0}",
                            this.ReverbProcess.GetType().ToString());
                    }
                }
                // Cleared in every case, including when nothing was allocated. After this, updates
                // do nothing until DisposeMenu allocates again.
                this.ReverbProcess = null;
            }
        }

		#endregion // Method to send Dsp Instances to/from DspEngine


		#region Grisly (but essential) overriden Methods/Props from Stub
        /// <summary>
        /// Property to get the number of outputs this DSP prvides
        /// </summary>
        public override int NumOutputs
        {
            // Fixed at 2 whatever the ER type or allocation state; NumInputs below is fixed the
            // same way.
            get { return 2; }
        }

        /// <summary>
        /// Property to get the number of inputs this DSP uses
        /// </summary>
        public override int NumInputs
        {
            get { return 2; }
        }

        #endregion // Grisly (but essential) overriden Methods from Stub

        #region called to update parameters in response to specific changed

        /// <summary>
        /// Sample rate changed, recalculate the pre-delay
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private void OnSampleRateChanged(Object sender, EventArgs e)
        {
            // The knob value is unchanged, but the number of samples it stands for depends on the
            // rate, so the pre-delay must be recomputed.
            this.EnableProcess();
        }


        /// <summary>
        /// Method to get the current sample rate
        /// </summary>
        /// <returns>Current sample rate</returns>
        protected double GetSampleRate()
        {
            // Read fresh on each call rather than cached, so EnableProcess always uses the rate in
            // effect at that moment.
            return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        }

		
		#endregion // called to update parameters in response to specific changed

        /// <summary>
        /// Method to call when "Mix" value has changed.
        /// </summary>

        public void RebuildPartition()
        {
            // Every update method below follows this pattern: take the lock, skip while no process
            // is allocated, convert the knob value, write it and trace it. Calling one before
            // DisposeMenu has no effect.
            lock (this.cancelList)
            {
                if (this.ReverbProcess != null)
                {
                    double currLevel = this.mixFunction.CurrentRealValue.RealValue;
                    // Scales the 0–100 knob to 0.0–1.0; for example, 75 gives 0.75. The value
                    // passes through float before it is stored as double, so it keeps float
                    // precision: 30 is written as about 0.3000000119.
                    float mix = (float)(currLevel / 100.0);

                    this.ReverbProcess.Mix = (double)mix;

                    // The quoted label in the message is made from the base's Regularity and
                    // Regular values.
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                        "ReverbHallProcessingBlock.UpdateMix() called for \"{0} {1}\". GUI value {2}, written DSP values mix={3}",
                        Regularity, Regular, currLevel, mix);
                }
            }
        }

		/// <summary>
        /// Method to call when "ERVerbMix" value has changed.
		/// </summary>
		public void InsertAssistant()
		{
            lock (this.cancelList)
            {
                if (this.ReverbProcess != null)
                {
                    double currLevel = this.erVerbMixFunction.CurrentRealValue.RealValue;
                    // Same scaling as Mix: the default 50 gives 0.5, and the float step applies
                    // the same way.
                    float erMix = (float)(currLevel / 100.0);

                    this.ReverbProcess.ErMix = (double)erMix;

                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                        "ReverbHallProcessingBlock.UpdateERVerbMix() called for \"{0} {1}\". GUI value {2}, written DSP values erMix={3}",
                        Regularity, Regular, currLevel, erMix);
                }
            }	
		}

        /// <summary>
        /// Has no summary, but reads the ERType function's enum value and writes its integer to
        /// ErType. It requires erTypeFunction, which exists only when no fixed ER type was given.
        /// </summary>
        public void JoinQueue()
        {
            lock (this.cancelList)
            {
                if (this.ReverbProcess != null)
                {
                    ReverbHallERType erType = this.erTypeFunction.CurrentEnumValue.EnumValue;

                    // The DSP takes the ER type as the enum's underlying integer.
                    this.ReverbProcess.ErType = (int)erType;

                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                        "ReverbHallProcessingBlock.UpdateERType() called for \"{0} {1}\". GUI value {2}, written DSP value erType={3}",
                        Regularity, Regular, erType, erType);
                }
            }
        }

        /// <summary>
        /// Method to call when "ERSize" value has changed.
        /// </summary>

        public void FormatStore()
        {
            lock (this.cancelList)
            {
                if (this.ReverbProcess != null)
                {
                    double currLevel = this.erSizeFunction.CurrentRealValue.RealValue;
                    // The 0–100 knob is divided by 100; for example, 40 gives 0.4.
                    float erSize = (float)(currLevel / 100.0);

                    this.ReverbProcess.ErSize = erSize;

                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                        "ReverbHallProcessingBlock.UpdateERSize() called for \"{0} {1}\". GUI value {2}, written DSP value erSize={3}",
                        Regularity, Regular, currLevel, erSize);
                }
            }
        }

        
        /// <summary>
        /// Method to call when "ERDensity" value has changed.
        /// </summary>

        public void ReplaceForm()
        {
            lock (this.cancelList)
            {
                if (this.ReverbProcess != null)
                {
                    double currLevel = this.erDensityFunction.CurrentRealValue.RealValue;
                    // Maps the knob value x to 1 / ((x/100 × 2 + 1) × 0.333333). For x = 0 this is
                    // 1/0.333333 ≈ 3.000003. For x = 50 it is 1/0.666666 ≈ 1.5000015. For x = 100
                    // it is 1/0.999999 ≈ 1.000001. Raising the knob therefore lowers the written
                    // value, from about 3 down to about 1.
                    float erDensity = (float)(1.0 / ((currLevel / 100.0 * 2.0 + 1.0) * 0.333333));

                    this.ReverbProcess.ErDensity = erDensity;

                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                        "ReverbHallProcessingBlock.UpdateERDensity() called for \"{0} {1}\". GUI value {2}, written DSP value erDensity={3}",
                        Regularity, Regular, currLevel, erDensity);
                }
            }
        }

		/// <summary>
		/// Method to call when "ERLength" value has changed.
		/// </summary>
        public void DisableLine()
        {
            lock (this.cancelList)
            {
                if (this.ReverbProcess != null)
                {
                    double currLevel = this.erLengthFunction.CurrentRealValue.RealValue;
                    // Plain scaling by 1/100; for example, 100 gives 1.0.
                    float erLength = (float)(currLevel / 100.0);

                    this.ReverbProcess.ErLength = erLength;

                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                        "ReverbHallProcessingBlock.UpdateERLength() called for \"{0} {1}\". GUI value {2}, written DSP value erLength={3}",
                        Regularity, Regular, currLevel, erLength);
                }
            }		
		}

		/// <summary>
        /// Method to call when "ERCurve" value has changed.
		/// </summary>
        public void ExitToolbox()
        {
            lock (this.cancelList)
            {
                if (this.ReverbProcess != null)
                {
                    double currLevel = this.erCurveFunction.CurrentRealValue.RealValue;
                    // Same scaling by 1/100; for example, 25 gives 0.25.
                    float erCurve = (float)(currLevel / 100.0);

                    this.ReverbProcess.ErCurve = erCurve;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                        "ReverbHallProcessingBlock.UpdateERCurve() called for \"{0} {1}\". GUI value {2}, written DSP value erCurve={3}",
                        Regularity, Regular, currLevel, erCurve);
                }
            }
        }

		/// <summary>
		/// Method to call when "ERDamping (Low)" value has changed.
		/// </summary>
        public void ClearProcess()
        {
            lock (this.cancelList)
            {
                if (this.ReverbProcess != null)
                {	
                    double currLevel = this.erDampingLowFunction.CurrentRealValue.RealValue;
                    // Multiplying by 0.01 here scales the same way as dividing by 100 elsewhere;
                    // for example, 60 gives about 0.6.
                    float erLowDamp = (float)(currLevel * 0.01);

                    this.ReverbProcess.ErLowDamp = erLowDamp;

                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                        "ReverbHallProcessingBlock.UpdateERDampingLow() called for \"{0} {1}\". GUI value {2}, written DSP value ErLowDamp={3}",
                        Regularity, Regular, currLevel, erLowDamp);
                }
            }
		}		

		/// <summary>
		/// Method to call when "ERDamping (High)" value has changed.
		/// </summary>
        public void SearchNode()
        {
            lock (this.cancelList)
            {
                if (this.ReverbProcess != null)
                {
                    double currLevel = this.erDampingHighFunction.CurrentRealValue.RealValue;
                    // Same ×0.01 scaling as ErLowDamp; for example, 10 gives about 0.1.
                    float erHighDamp = (float)(currLevel * 0.01);

                    this.ReverbProcess.ErHighDamp = erHighDamp;

                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                        "ReverbHallProcessingBlock.UpdateERDampingHigh() called for \"{0} {1}\". GUI value {2}, written DSP value ErHighDamp={3}",
                        Regularity, Regular, currLevel, erHighDamp);
                }
            }
		}
		
		/// <summary>
		/// Method to call when "VerbSize" has changed.
		/// </summary>
        public void ResolveDatabase()
        {
            lock (this.cancelList)
            {
                if (this.ReverbProcess != null)
                {
                    double currLevel = this.verbSizeFunction.CurrentRealValue.RealValue;
                    // Maps 0–100 onto 0.1–1.0, so the smallest value written is 0.1 rather than 0.
                    // For example, 0 gives 0.1, 50 gives 0.55 and 100 gives 1.0.
                    float sizeMul = (float)((currLevel / 100.0) * 0.9 + 0.1);

                    this.ReverbProcess.SizeMul = sizeMul;

                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                        "ReverbHallProcessingBlock.UpdateVerbSize() called for \"{0} {1}\". GUI value {2}, written DSP value sizeMul={3}",
                        Regularity, Regular, currLevel, sizeMul);
                }
            }
        }
		
		/// <summary>
		/// Method to call when "VerbDecay" value has changed.
		/// </summary>
        public void HideDevice()
        {
            lock (this.cancelList)
            {
                if (this.ReverbProcess != null)
                {
                    double currLevel = this.verbDecayFunction.CurrentRealValue.RealValue;
                    // No scaling: the knob value itself becomes Decay, narrowed to float. For
                    // example, 2.5 is written as 2.5.
                    float decay = (float)currLevel;

                    this.ReverbProcess.Decay = decay;

                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                        "ReverbHallProcessingBlock.UpdateVerbDecay() called for \"{0} {1}\". GUI value {2}, written DSP value decay={3}",
                        Regularity, Regular, currLevel, currLevel);
                }
            }		
		}
		
		/// <summary>
        /// Method to call when "VerbDamping (Low)" value has changed
		/// </summary>
        public void ToggleReference()
        {
            lock (this.cancelList)
            {
                if (this.ReverbProcess != null)
                {
                    double currLevel = this.verbDampingLowFunction.CurrentRealValue.RealValue;
                    // The ×0.01 scaling again; for example, 80 gives about 0.8.
                    float verbLowDamp = (float)(currLevel * 0.01);

                    this.ReverbProcess.VerbLowDamp = verbLowDamp;

                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                        "ReverbHallProcessingBlock.UpdateVerbDampingLow() called for \"{0} {1}\". GUI value {2}, written DSP value VerbLowDamp={3}",
                        Regularity, Regular, currLevel, verbLowDamp);
                }
            }		
		}
		
		/// <summary>
		/// Method to call when "VerbDamping (High)" value has changed
		/// </summary>
        public void SplitGroup()
        {
            lock (this.cancelList)
            {
                if (this.ReverbProcess != null)
                {
                    double currLevel = this.verbDampingHighFunction.CurrentRealValue.RealValue;
                    // The ×0.01 scaling; GroupEditor's default 40 gives about 0.4.
                    float verbHighDamp = (float)(currLevel * 0.01);

                    this.ReverbProcess.VerbHighDamp = verbHighDamp;

                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                        "ReverbHallProcessingBlock.UpdateVerbDampingHigh() called for \"{0} {1}\". GUI value {2}, written DSP value VerbHighDamp={3}",
                        Regularity, Regular, currLevel, verbHighDamp);
                }
            }		
		}

        /// <summary>
        /// Method to call when "PreDelay" value or the sample rate has changed
        /// </summary>

        public void EnableProcess()
        {
            // Runs both for a pre-delay knob change and for a sample-rate change, so either one
            // leads to the same recomputation.
            lock (this.cancelList)
            {
                if (this.ReverbProcess != null)
                {
                    // Treats the knob value as milliseconds: it is divided by 1000 and multiplied
                    // by the sample rate to give a count of samples. For example, 20 at 48000
                    // gives 960, and the maximum 160 at 48000 gives 7680. The uint cast drops any
                    // fraction, so a result of 0.5 becomes 0.
                    uint preDelay = (uint)((this.preDelayFunction.CurrentRealValue.RealValue / 1000.0) * (this.GetSampleRate()));
                    this.ReverbProcess.PreDelay = preDelay;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                        "UpdatePreDelay() called for \"{0} {1}\". Written value {2}",
                        Regularity, Regular, preDelay);
                }
            }
        }		
	}
}
