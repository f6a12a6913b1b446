/*
 * Controls a real-time analyser block. The constructor registers scale, speed and peak-mode
 * functions, builds enum switches for each scale and speed choice and 32 group-aware band meters,
 * then subscribes to system sample-rate changes. The DSP instance is taken from and returned to
 * the DspEngine's Rtas pool in UncheckXmlFile and ChangeConnection. IncreaseAspect,
 * EnableCondition, ProcessDirectory and FindProject each read one current value, map it to a DSP
 * setting and write it under the previousSession lock, doing nothing while no DSP is allocated.
 * MenuItemResolver and PaneToken call IncreaseAspect and ProcessDirectory from their hardware
 * updates.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;

namespace AudioServer
{
    /// <summary>
    /// Manages the client side automation for RTA Processing Blocks.
    /// </summary>
    internal class MenuConverter : ControlInfo, ISwitchableOpChannelList
    {
        //dsp rta processing block  
        #region Members

        public static readonly SeverityTraceSource rootFont = new SeverityTraceSource("RtaBlock");
        
        /// <summary>
        /// Scale function whose enum value IncreaseAspect turns into a band count.
        /// </summary>
        private MenuItemResolver header;
        /// <summary>
        /// Speed function that EnableCondition maps to a DSP speed code.
        /// </summary>
        private AssemblySettings headerWhen;
        /// <summary>
        /// Peak-mode switch that ProcessDirectory copies to the DSP.
        /// </summary>
        private PaneToken childToNode;
        /// <summary>
        /// One meter function per band; 32 entries, matching the 32 bands IncreaseAspect sets for
        /// third-octave scale.
        /// </summary>
        private PRIRORA.AudioServer.Common.ProcessingBlockLib.GroupAwareMeterAssignerFunction[] appName;
        #endregion

        #region Constructors, Class Destructors


        /// <summary>
        /// Yellow is the LED colour passed to the base block when the caller gives none.
        /// </summary>
        public MenuConverter(AssignerRegularity caption, int version, AutoSection audioProfile, LedColourType patternsToChange = LedColourType.Yellow)
            : base(caption, version, audioProfile, patternsToChange)
        {
        	// The array must exist before the meter loop fills it, and its length must equal the
        	// bound of that loop and of PublishQueue's loop.
        	appName = new GroupAwareMeterAssignerFunction[32];

            //control functions
            StoreFunction(header = new MenuItemResolver("RtaScale", version, caption, 0, this));
            StoreFunction(headerWhen = new AssemblySettings("RtaSpeed", version, caption, 0, this));
            StoreFunction(childToNode = new PaneToken("RtaPeakMode", version, caption, 0, this));
            
            OrderDialog("RTAIn", true, DiskEventArgs.FunctionAttribute.currentKeywords, StandardLegends.FxInLegends);
            AddResetFunction("RTAReset");

            // These helpers create the scale and speed switches without keeping them in fields.
            AddFormat(caption, version);
            InitWizard(caption, version);
            AddGroupAwareFunction();
            // Meter i is built with index i + 1 and i as its last argument, so band 0 becomes
            // meter 1; the bound must match appName's length.
            for (int i = 0; i < 32; ++i)
            {
                appName[i] = new GroupService("RtaMeters", caption, version, i + 1, this, null, i);
                StoreAssignerFunction(appName[i]);
            }
            // Every later change of the system sample rate re-applies the rate to the DSP through
            // Rebuild and FindProject.
            SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += Rebuild;
        }
		
        /// <summary>
        /// Typed view of the base class's wrapperEnabled; it reads as null when nothing is
        /// allocated or the object is not an RtaProcess.
        /// </summary>
        private RtaProcess RtaDsp
        {
            get { return wrapperEnabled as RtaProcess; }
            set { wrapperEnabled = value; }
        }

        private void AddFormat(AssignerRegularity caption, int version)
        {
            // Third octave is the only scale choice, with the legend "1/3".
            new EnumToSwitch<RtaScale>("RtaScale", caption, version, 0, "RtaScaleThirdOctave", new string[] {"1/3"}, RtaScale.ThirdOctave);
        }

        private void InitWizard(AssignerRegularity caption, int version)
        {
            // One switch per speed mode, all sharing the RtaSpeed name with distinct short
            // legends.
            new EnumToSwitch<RtaSpeed>("RtaSpeed", caption, version, 0, "RtaSpeedSlow", new string[] {"Slow"}, RtaSpeed.Slow);
            new EnumToSwitch<RtaSpeed>("RtaSpeed", caption, version, 0, "RtaSpeedFast", new string[] {"Fast"}, RtaSpeed.Fast);
            new EnumToSwitch<RtaSpeed>("RtaSpeed", caption, version, 0, "RtaSpeedImpulse", new string[] {"Imp"}, RtaSpeed.Impulse);
        }

        /// <summary>
        /// Handler for the sample-rate ValueChanged event; both arguments are ignored.
        /// </summary>
        private void Rebuild(object settings, EventArgs e)
        {
            FindProject();
        }

        /// <summary>
        /// Current system sample rate; FindProject writes it to the DSP.
        /// </summary>
        protected double BuildBuilder()
        {
            return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        }
		
        #endregion

        #region ManageDsp Overrides


        // This function is called to make a new ManageDsp, but it should not make communication
        // link to the ManageDsp itself.  Called by DspEngine when allocating an ManageDsp.


        protected override void UncheckXmlFile()
        {
            // Taking previousSession keeps allocation from interleaving with the update methods,
            // which hold the same lock.
            lock (previousSession)
            {
                RtaDsp = PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.Rtas.Allocate();
            }
        }

        // This function is called just before the ManageDsp is freed, it need not
        // remove the communication link (that's also already been done), just
        // release references to the ManageDsp so it can be regenerated or removed.
        // Called by DspEngine when deallocating an ManageDsp.


        protected override void ChangeConnection()
        {
            lock (previousSession)
            {
                // The check lets ChangeConnection run safely when nothing was allocated.
                if (RtaDsp != null)
                {
                    PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.Rtas.Free(RtaDsp);
                }

                // Cleared so later update calls find null and return instead of writing to a freed
                // instance.
                RtaDsp = null;
            }
        }

        #endregion

        #region PerformanceRuntime


        /// <summary>
        /// Refreshes the source information of all 32 band meters.
        /// </summary>
        void ISwitchableOpChannelList.PublishQueue()
        {
            for (int i = 0; i < 32; i++)
            {
                appName[i].UpdateMeterSourceInfo();
            }
        }

        /// <summary>
        /// Updates the RTA Num Bands.
        /// </summary>
        public void IncreaseAspect()
        {
            lock (previousSession)
            {
                if (RtaDsp == null)
                {
                    return;
                }

                RtaScale guiScale = header.CurrentEnumValue.EnumValue;
                int numBands;
                // Only ThirdOctave maps to a band count; any other value logs an error and writes
                // 0 bands.
                switch (guiScale)
                {
                    case RtaScale.ThirdOctave:
                        // 32 bands, the same count as the meter functions made in the constructor.
                        numBands = 32;
                        break;

                    default:
                        numBands = 0;
                        rootFont.TraceEvent(TraceEventType.Error, 0, "RtaProcessingBlock.UpdateScale(): ERROR: Invalid guiScale {0}", guiScale);
                        break;
                }

                RtaDsp.NumBands = numBands;

                rootFont.TraceEvent(TraceEventType.Verbose, 0, "RtaProcessingBlock.UpdateScale() called for \"{0} {1}\". GUI value {2}, written DSP value numBands={3}", Regularity, Regular, guiScale, numBands);
            }
        }

        /// <summary>
        /// Updates the RTA Speed. Supported modes are defined by RtaSpeed.
        /// </summary>
        public void EnableCondition()
        {
            lock (previousSession)
            {
                if (RtaDsp == null)
                {
                    return;
                }

                RtaSpeed guiSpeed = headerWhen.CurrentEnumValue.EnumValue;
                int speed;
                // Slow maps to 0, Fast to 1 and Impulse to 2; an unknown value logs an error and
                // falls back to 0, the same code as Slow.
                switch (guiSpeed)
                {
                    case RtaSpeed.Slow:
                        speed = 0;
                        break;
                    case RtaSpeed.Fast:
                        speed = 1;
                        break;
                    case RtaSpeed.Impulse:
                        speed = 2;
                        break;
                    default:
                        speed = 0;
                        rootFont.TraceEvent(TraceEventType.Error, 0, "RtaProcessingBlock.UpdateSpeed(): ERROR: Invalid guiSpeed {0}", guiSpeed);
                        break;
                }

                RtaDsp.Speed = speed;

                rootFont.TraceEvent(TraceEventType.Verbose, 0, "RtaProcessingBlock.UpdateSpeed() called for \"{0} {1}\". GUI value {2}, written DSP value speed={3}", Regularity, Regular, guiSpeed, speed);
            }
        }

        /// <summary>
        /// Updates the RTA Peak Mode.
        /// </summary>
        public void ProcessDirectory()
        {
            lock (previousSession)
            {
                if (RtaDsp == null)
                {
                    return;
                }

                // The switch state is written to the DSP unchanged.
                bool peakMode = childToNode.CurrentBoolValue.BoolValue;
                RtaDsp.PeakMode = peakMode;

                rootFont.TraceEvent(TraceEventType.Verbose, 0, "RtaProcessingBlock.UpdatePeakMode() called for \"{0} {1}\". Written DSP value peakMode={2}", Regularity, Regular, peakMode);
            }
        }

        public void FindProject()
        {
            lock (previousSession)
            {
                if (RtaDsp == null)
                {
                    return;
                }

                if (RtaDsp == null)
                {
                    return;
                }

                // The rate is set through the ISampleRateAwareProcess interface, so the explicit
                // cast throws if the allocated RtaProcess does not implement it.
                double sr = BuildBuilder();

                ((ISampleRateAwareProcess)RtaDsp).SampleRate = sr;

                rootFont.TraceEvent(TraceEventType.Verbose, 0, "RtaProcessingBlock.UpdateSampleRate() called for \"{0} {1}\". Written DSP value SampleRate={2}", Regularity, Regular, sr);
            }
        }

        #endregion
    }

}
