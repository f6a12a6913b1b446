/*
 * Builds an effect block that drives an AmpCabProcess. The constructor creates eight child
 * parameter functions. Each child gets the same regularity and regular pair and this block as its
 * owner. DisposeMenu allocates the processor and SaveFunction frees it. When a child's value
 * changes, its UpdateHardware calls one update method here (DiskQueue calls RegisterOutline, for
 * example). That method reads the child's current value, scales it into the DSP range and writes
 * one property of the processor. Every update, the allocate step and the free step lock
 * cancelList, and every update does nothing while no processor is held.
 */
using System;
using System.Diagnostics;

using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;

namespace AudioServer
{
    class ActivatorQueue : BitmapSettings
    {
        // Our functions
        readonly DiskQueue preGainFunction;
        readonly MenuItemManager buzzFunction;
        readonly QueueList punchFunction;
        readonly AmpCabCrunchFunction crunchFunction;
        readonly AmpCabDriveFunction driveFunction;
        readonly AmpCabLowFunction lowFunction;
        readonly AmpCabHighFunction highFunction;
        readonly AmpCabPostGainFunction postGainFunction;

        /// <summary>
        /// All eight children get resetId 0 and this block as owner, and their constructors read
        /// AutoSection from it, which the base call has already set up by then. The sample-rate
        /// handler is subscribed after the children exist, and it only touches the processor, which
        /// stays null until DisposeMenu runs.
        /// </summary>
        public ActivatorQueue(AssignerRegularity regularity, int regular, AutoSection autoSection, LedColourType wheelId = LedColourType.White)
            : base(regularity, regular, autoSection, wheelId, false, false)
        {
            // Create the child functions
            StoreFunction(preGainFunction = new DiskQueue("AmpCabPreGain", regularity, regular, 0, this));
            StoreFunction(buzzFunction = new MenuItemManager("AmpCabBuzz", regularity, regular, 0, this));
            StoreFunction(punchFunction = new QueueList("AmpCabPunch", regularity, regular, 0, this));
            StoreFunction(crunchFunction = new AmpCabCrunchFunction("AmpCabCrunch", regularity, regular, 0, this));
            StoreFunction(driveFunction = new AmpCabDriveFunction("AmpCabDrive", regularity, regular, 0, this));
            StoreFunction(lowFunction = new AmpCabLowFunction("AmpCabLow", regularity, regular, 0, this));
            StoreFunction(highFunction = new AmpCabHighFunction("AmpCabHigh", regularity, regular, 0, this));
            StoreFunction(postGainFunction = new AmpCabPostGainFunction("AmpCabPostGain", regularity, regular, 0, this));

            SelectDrive("AmpCabIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);

            AddResetFunction("AmpCabReset");

            // Update SampleRate info when SampleRate changes
            SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += SampleRateCurrentValueChanged;
        }

        // Our trace source
        public static readonly SeverityTraceSource sessionPosition = new SeverityTraceSource("AmpCab");

        #region AmpCabProcess (DSP process)

        /// <summary>
        /// Get/set the processor object held in the message list slot, which gets allocated/freed.
        /// </summary>
        public AmpCabProcess FormatDirectory
        {
            // Returns null when the slot is empty and also when it holds an object that is not an
            // AmpCabProcess, because the cast uses as. Every update method relies on that null to
            // skip its write.
            get
            {
                return messageList as AmpCabProcess;
            }
            set
            {
                // Null is stored as given, and SaveFunction uses this to mark the slot empty after
                // freeing.
                messageList = value;
            }
        }

        /// <summary>
        /// Takes a processor from the AddCommand.AmpCabs pool and stores it in the slot under the
        /// same cancelList lock the update methods hold, so no update runs against a half-set slot.
        /// </summary>
        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                FormatDirectory = AddCommand.AmpCabs.Allocate();
            }
        }
        /// <summary>
        /// Returns the processor to the pool only when one is held, then clears the slot. Later
        /// updates, including a late sample-rate event, then find null and write nothing.
        /// </summary>
        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                if (FormatDirectory != null)
                {
                    AddCommand.AmpCabs.Free(FormatDirectory);
                }

                FormatDirectory = null;
            }
        }

        /// <summary>
        /// Helper function to show how the SampleRate object can be read. Value is actually read in HideIcon();
        /// </summary>
        protected double TestProcess()
        {
            // Reads the rate from the shared SystemSettingsViewer instance on each call. HideIcon
            // calls it while holding the lock, so the value written is the rate at that moment,
            // not a cached one.
            return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        }

        /// <summary>
        /// Update SampleRate info when SampleRate changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SampleRateCurrentValueChanged(object sender, EventArgs e)
        {
            // Runs on whatever thread raises the settings event, and HideIcon takes the lock
            // itself, so the handler needs none.
            HideIcon();
        }


        #region Update functions
        /// <summary>
        /// Pushes the current sample rate into the processor only if the processor implements
        /// ISampleRateAwareProcess. A processor that does not is left unchanged, yet the trace line
        /// is still written with the rate that was read.
        /// </summary>
        public void HideIcon()
        {
            // cancelList is the lock shared by every update, DisposeMenu and SaveFunction. Holding
            // it across both the null check and the write keeps the processor from being freed
            // between them.
            lock (cancelList)
            {
                if (FormatDirectory != null)
                {
                    double sampleRate = TestProcess();
                    if (FormatDirectory is ISampleRateAwareProcess)
                    {
                        (FormatDirectory as ISampleRateAwareProcess).SampleRate = sampleRate;
                    }
                    // Regularity and Regular are the pair passed to every child at construction,
                    // so each log line identifies which block instance wrote the value.
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "AmpCabProcessingBlock.UpdateSampleRate() called for \"{0} {1}\". Written DSP value SampleRate={2}",
                                        Regularity, Regular, sampleRate);
                }
            }
        }

        /// <summary>
        /// Converts the pre-gain knob value, which DiskQueue limits to -6..+30, into -1..1 with a
        /// different divisor on each side of zero. For example, +30 gives 1.0, +15 gives 0.5, the
        /// default +6 gives 0.2, -3 gives -0.5 and -6 gives -1.0.
        /// </summary>
        public void RegisterOutline()
        {
            lock (cancelList)
            {
                if (FormatDirectory != null)
                {
                    // The value is read under the lock, so if several changes arrive in a row, the
                    // value written is whatever the knob holds at this moment.
                    double guivalue = preGainFunction.CurrentRealValue.RealValue;

                    /* Gui function is automatically clipped to +30/-6
                     * Conersion: 
                     * 
                     * G = DSP Output wanted
                     * R = Gui value
                     * 
                     * G = R / 30 , R >= 0
                     * G = R / 6  , R < 0
                     * 
                    */


                    float writevalue = (guivalue >= 0) ? (float)(guivalue / 30) : (float)(guivalue / 6);
                    // Zero maps to 0 on either branch, so splitting at zero causes no jump in the
                    // written value.
                    FormatDirectory.PreAmp = writevalue;

                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "AmpCabProcessingBlock.UpdatePreAmp() called for \"{0} {1}\". GUI val {2}, written DSP value PreAmp={3}",
                                   Regularity, Regular, guivalue, writevalue);
                }
            }
        }

        /// <summary>
        /// The buzz value from MenuItemManager (range -50..50) is divided by 50 into -1..1. For
        /// example, 25 gives 0.5 and -50 gives -1.0.
        /// </summary>
        public void ExtractDisk()
        {
            lock (cancelList)
            {
                if (FormatDirectory != null)
                {
                    /* Gui function is clipped for -50 to 50 
                     * Conersion: 
                     * 
                     * G = DSP Output wanted
                     * R = Gui value
                     * 
                     * G = R / 50 
                     * 
                    */
                    double guivalue = buzzFunction.CurrentRealValue.RealValue;
                    // The division is done in double, and only the result is narrowed to float.
                    float writevalue = (float)(guivalue / 50);
                    FormatDirectory.Buzz = writevalue;

                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "AmpCabProcessingBlock.UpdateBuzz() called for \"{0} {1}\". GUI val {2}, written DSP value Buzz={3}",
                                   Regularity, Regular, guivalue, writevalue);
                }
            }
        }

        /// <summary>
        /// The punch value is divided by 50, so 0 gives 0.0, 25 gives 0.5 and 50 gives 1.0.
        /// </summary>
        public void AttachDrive()
        {
            lock (cancelList)
            {
                if (FormatDirectory != null)
                {
                    /* Gui function is clipped for 0 to 50 
                     * Conersion: 
                     * 
                     * G = DSP Output wanted
                     * R = Gui value
                     * 
                     * G = R / 50 
                     * 
                    */
                    double guivalue = punchFunction.CurrentRealValue.RealValue;
                    float writevalue = (float)(guivalue / 50);
                    FormatDirectory.Punch = writevalue;

                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "AmpCabProcessingBlock.UpdatePunch() called for \"{0} {1}\". GUI val {2}, written DSP value Punch={3}",
                                   Regularity, Regular, guivalue, writevalue);
                }
            }
        }

        /// <summary>
        /// The crunch value, which AmpCabCrunchFunction limits to 0..100, is divided by 100 into
        /// 0..1, so 40 gives 0.4.
        /// </summary>
        public void EditTextFile()
        {
            lock (cancelList)
            {
                if (FormatDirectory != null)
                {
                    /* Gui function is clipped for 0 to 100 
                     * Conersion: 
                     * 
                     * G = DSP Output wanted
                     * R = Gui value
                     * 
                     * G = R / 100 
                     * 
                    */
                    double guivalue = crunchFunction.CurrentRealValue.RealValue;
                    float writevalue = (float)(guivalue / 100);
                    FormatDirectory.Crunch = writevalue;

                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "AmpCabProcessingBlock.UpdateCrunch() called for \"{0} {1}\". GUI val {2}, written DSP value Crunch={3}",
                                   Regularity, Regular, guivalue, writevalue);
                }
            }
        }

        /// <summary>
        /// The drive value is divided by 100, so 100 gives 1.0 and 35 gives 0.35.
        /// </summary>
        public void FreeVector()
        {
            lock (cancelList)
            {
                if (FormatDirectory != null)
                {
                    /* Gui function is clipped for 0 to 100 
                     * Conersion: 
                     * 
                     * G = DSP Output wanted
                     * R = Gui value
                     * 
                     * G = R / 100 
                     * 
                    */
                    double guivalue = driveFunction.CurrentRealValue.RealValue;
                    float writevalue = (float)(guivalue / 100);
                    FormatDirectory.Drive = writevalue;

                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "AmpCabProcessingBlock.UpdateDrive() called for \"{0} {1}\". GUI val {2}, written DSP value Drive={3}",
                                   Regularity, Regular, guivalue, writevalue);
                }
            }
        }

        /// <summary>
        /// The low value, which AmpCabLowFunction limits to -12..+12, is divided by 12. For
        /// example, +6 gives 0.5, -12 gives -1.0 and the default 0 gives 0.
        /// </summary>
        public void AddConfig()
        {
            lock (cancelList)
            {
                if (FormatDirectory != null)
                {
                    /* Gui function is automatically clipped to between -12 and 12
                     * Conersion: 
                     * 
                     * G = DSP Output wanted
                     * R = Gui value
                     * 
                     * G = R / 12
                     * 
                    */

                    double guivalue = lowFunction.CurrentRealValue.RealValue;
                    float writevalue = (float)(guivalue / 12);
                    FormatDirectory.Low = writevalue;

                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "AmpCabProcessingBlock.UpdateLow() called for \"{0} {1}\". GUI val {2}, written DSP value Low={3}",
                                   Regularity, Regular, guivalue, writevalue);
                }
            }
        }

        /// <summary>
        /// The high value uses the same -12..+12 range and divisor as AddConfig, so +3 gives 0.25
        /// and -6 gives -0.5.
        /// </summary>
        public void ExtractDirectory()
        {
            lock (cancelList)
            {
                if (FormatDirectory != null)
                {
                    /* Gui function is automatically clipped to between -12 and 12
                     * Conersion: 
                     * 
                     * G = DSP Output wanted
                     * R = Gui value
                     * 
                     * G = R / 12
                     * 
                    */

                    double guivalue = highFunction.CurrentRealValue.RealValue;
                    float writevalue = (float)(guivalue / 12);
                    FormatDirectory.High = writevalue;

                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "AmpCabProcessingBlock.UpdateHigh() called for \"{0} {1}\". GUI val {2}, written DSP value High={3}",
                                   Regularity, Regular, guivalue, writevalue);
                }
            }
        }


        /// <summary>
        /// Unlike the other parameters, post gain is not scaled by a divisor. The dB value (range
        /// -36..+12, default -12 in AmpCabPostGainFunction) goes through
        /// ProcessingBlockUtils.DBToGain, and the result is narrowed to float before the write.
        /// </summary>
        public void SaveDialog()
        {
            lock (cancelList)
            {
                if (FormatDirectory != null)
                {
                    /* Gui function is automatically clipped to -36..+12 decibels
                     * Conersion: 
                     * 
                     * G = DSP Output gain wanted
                     * R = Gui value in dB
                     * 
                     * G = linear gain of R
                    */

                    double guivalue = postGainFunction.CurrentRealValue.RealValue;
                    float writevalue = (float)ProcessingBlockUtils.DBToGain(guivalue);

                    FormatDirectory.PostGain = writevalue;

                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "AmpCabProcessingBlock.UpdatePostGain() called " +
                        "for \"{0} {1}\". GUI val {2}, written DSP value PostGain={3}",
                                   Regularity, Regular, guivalue, writevalue);
                }
            } // lock
        }

        #endregion Update functions
        #endregion AmpCabProcess
    }

}
