/*
 * Runs an automated gain sweep over stage boxes and exposes it as console commands.
 * DeviceContextSymbolSite owns a repeating timer. On each tick it moves a current gain by a fixed
 * step between a low and a high limit, reverses at either limit, and requests that gain on every
 * WindowStackSymbolSite channel of the managed devices. ContextEditorSymbolSite registers
 * AUTOGAIN, which either builds one programme from the chosen devices, applies the optional
 * switches and starts it, or stops and disposes it. PackageLoaderSymbolSite gathers every exported
 * ICommand into the STAGEbox command level.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using PRIRORA.CmdInterp;
using PRIRORA.DanteStageBox.Driver.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using ICommand = PRIRORA.DanteStageBox.Driver.Diagnostics.ICommand;
using Timer = System.Timers.Timer;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// CheckOutlineAndSaveStream is the gain parameter that the sweep writes to through RequestSet.
    /// </summary>
    internal interface AspectTreeSymbolSite
    {
        GainDeviceParameter CheckOutlineAndSaveStream { get; }
        IEnumerable<GainAdjustmentHandler> ClearWindowAndSaveStream { get; }

        void FreeSymbolAndSaveStream(SwitchDeviceParameter parameter);
    }

    internal sealed class DeviceContextSymbolSite : IDisposable
    {
        public const uint parentLock = 1000;
        /// <summary>
        /// Set once the timer has been released, so a second Dispose returns early.
        /// </summary>
        private volatile bool disposed;
        private readonly AssistantCollectionSymbolSite[] devices;
        private float lowGain;
        private readonly Timer timer;
        private float currentGain;
        private float gainStep;
        /// <summary>
        /// With the defaults of 10000 ms and 500 steps, the timer fires every 20 ms, and with
        /// limits 0 and 1 each step is 0.002.
        /// </summary>
        private double sweepDurationMs = 10000;
        private uint stepCount = 500;
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("AutomatedGainChangeProgramme");
        private float highGain = 1;
        /// <summary>
        /// Changing the duration while the timer runs throws InvalidOperationException; otherwise
        /// the tick interval is recomputed as duration divided by step count.
        /// </summary>
        public double ProcessDrive
        {
            get => sweepDurationMs;

            set
            {
                PriroraAssert.Assert(value >= 2);
                if (timer.Enabled)
                {
                    throw new InvalidOperationException("Can not change sweep duration while programme is underway");
                }
                sweepDurationMs = value;
                timer.Interval = TimerInterval;
            }
        }
        /// <summary>
        /// The setter asserts more than one step, then recomputes both the tick interval and the
        /// step size. For example, 10000 ms with 100 steps gives ticks 100 ms apart.
        /// </summary>
        public uint ReduceAction
        {
            get => stepCount;

            set
            {
                PriroraAssert.Assert(value > 1);
                stepCount = value;
                if (stepCount > 0)
                {
                    timer.Interval = TimerInterval;
                    UpdateGainStep();
                }
            }
        }
        /// <summary>
        /// The low and high setters keep the high limit at least 1 above the low one. Setting low
        /// to 5 while high is 1 moves high to 6, and setting high to 0.5 while low is 0 moves low
        /// to -0.5. Each change resets the step to a positive size, so a running sweep continues
        /// upward.
        /// </summary>
        public float UnregisterXmlFile
        {
            get => lowGain;

            set
            {
                lowGain = value;
                if (lowGain >= highGain - 1)
                {
                    highGain = lowGain + 1;
                }
                UpdateGainStep();
            }
        }
        public float IncreaseDeployment
        {
            get => highGain;

            set
            {
                highGain = value;
                if (highGain <= lowGain + 1)
                {
                    lowGain = highGain - 1;
                }
                UpdateGainStep();
            }
        }
        public bool RegisterAssistant => timer.Enabled;

        /// <summary>
        /// Each start begins from the low limit; if the programme is already running, it returns
        /// false and changes nothing.
        /// </summary>
        public bool CleanProcess()
        {
            if (RegisterAssistant)
            {
                return false;
            }
            currentGain = UnregisterXmlFile;
            timer.Start();
            return true;
        }
        /// <summary>
        /// Returns false when no timer is running; otherwise it stops the ticks, and the timer can
        /// be started again until Dispose.
        /// </summary>
        public bool CloseProject()
        {
            if (!RegisterAssistant)
            {
                return false;
            }
            timer.Stop();
            return true;
        }
        /// <summary>
        /// Computed in float, so 10000 / 500 gives 20 ms; the constructor can use it because the
        /// field defaults are assigned before its body runs.
        /// </summary>
        private double TimerInterval => (float)ProcessDrive / (float)ReduceAction;

        private void UpdateGainStep()
        {
            gainStep = (IncreaseDeployment - UnregisterXmlFile) / (float)ReduceAction;
        }

        public DeviceContextSymbolSite(IEnumerable<AssistantCollectionSymbolSite> managedDevices)
        {
            PriroraAssert.Assert(managedDevices != null);
            PriroraAssert.Assert(PriroraAssert.ForAll(managedDevices, device => device != null));
            devices = managedDevices.ToArray();
            // AutoReset makes the timer fire repeatedly until stopped, with one Step per tick.
            timer = new Timer(TimerInterval)
            {
                AutoReset = true
            };
            timer.Elapsed += Timer_Elapsed;
            UpdateGainStep();
        }

        /// <summary>
        /// Runs on a thread-pool thread for each tick. Exceptions are traced and rethrown only when
        /// the process is set to terminate on unhandled exceptions; otherwise they are swallowed.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("Timer_Elapsed");
                Step();
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Timer_Elapsed failed with {0}", ex);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Trace with low 0, high 1 and step 0.002: at a current gain of 0.999 the next gain,
        /// 1.001, is clamped to 1 and the step becomes -0.002. The gain then descends to 0, where
        /// the step flips back to positive.
        /// </summary>
        private void Step()
        {
            float gain = currentGain + gainStep;
            if (gain >= IncreaseDeployment)
            {
                gainStep *= -1;
                gain = IncreaseDeployment;
            }
            else if (gain <= UnregisterXmlFile)
            {
                gainStep *= -1;
                gain = UnregisterXmlFile;
            }
            SetGains(gain);
            currentGain = gain;
        }

        /***
         * Sets the gain of each gain-changeable channel on the managed devices to gain.
         */
        private void SetGains(float gain)
        {
            // Only DeviceIO entries of type WindowStackSymbolSite are driven, each cast to
            // AspectTreeSymbolSite for its gain parameter; the device channels are enumerated
            // again on every tick.
            foreach (AspectTreeSymbolSite channel in devices.SelectMany(d => d.DanteDeviceIO)
                     .OfType<WindowStackSymbolSite>().Cast<AspectTreeSymbolSite>())
            {
                channel.CheckOutlineAndSaveStream.RequestSet(gain);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// The handler is unhooked before stopping so that no further tick calls Step.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposing || disposed)
            {
                return;
            }
            timer.Elapsed -= Timer_Elapsed;
            timer.Stop();
            timer.Dispose();
            disposed = true;
        }
    }

    /// <summary>
    /// Holds at most one programme; the field is non-null from a successful start until the stop
    /// switch clears it.
    /// </summary>
    [Export(typeof(ICommand))]
    internal sealed class ContextEditorSymbolSite : ICommand
    {
        private const string CommandName = "AUTOGAIN";
        private const string CommandDescription = "Runs a programme of automatic gain change sweeps across specified Stageboxes";
        private const string DevicesArgument = "Devices";
        private const string StopArgument = "Stop";
        private const string SweepDurationArgument = "Sweep duration ms";
        private const string StepCountArgument = "TX period";
        private const string LowGainArgument = "Low gain";
        private const string HighGainArgument = "High gain";
        private DeviceContextSymbolSite programme;
        private IEnumerable<AssistantCollectionSymbolSite> Devices => DanteDevicesHost.Instance.HostedDevices.OfType<AssistantCollectionSymbolSite>();
        public void AddToLevel(CmdLevel level)
        {
            level.AddCmd(new Cmd(CommandName, CommandDescription, RunCommand,
                new OptionalArgument(DevicesArgument, "Names of Stagebox devices whose gains are to be automated."),
                new SwitchArgument('s', StopArgument, "Stops any programme currently running."),
                new SwitchValueArgument('d', SweepDurationArgument, "Duration, in ms, of each complete gain sweep."),
                new SwitchValueArgument('c', StepCountArgument, "Number of steps during a sweep."),
                new SwitchValueArgument('l', LowGainArgument, "Low gain, in dB, to start each sweep at."),
                new SwitchValueArgument('h', HighGainArgument, "High gain, in dB, to sweep to and back down from.")));
        }
        /// <summary>
        /// The stop switch takes precedence over everything else. Otherwise a running programme
        /// blocks a new one, and a null result from GetDevices aborts before anything is created.
        /// </summary>
        private void RunCommand(UserArgumentValues arguments)
        {
            if (arguments.ArgumentIsPresent(StopArgument))
            {
                StopProgramme();
                return;
            }
            if (programme != null)
            {
                Console.WriteLine("Programme already underway.");
                return;
            }
            AssistantCollectionSymbolSite[] devices = GetDevices(arguments);
            if (devices == null)
            {
                return;
            }
            Console.WriteLine("Using devices: {0}", devices.Select(d => d.Name).AsString(false));
            programme = new DeviceContextSymbolSite(devices);
            // Optional switches are applied in this order; the high-gain setter runs last, so it
            // wins when both limits clash. A negative duration or step count is ignored, so the
            // cast to uint cannot wrap.
            if (arguments.GetInt32ValueForArgument(SweepDurationArgument, out int durationMs) && durationMs >= 0)
            {
                programme.ProcessDrive = (uint)durationMs;
            }
            if (arguments.GetInt32ValueForArgument(StepCountArgument, out int steps) && steps >= 0)
            {
                programme.ReduceAction = (uint)steps;
            }
            if (arguments.GetDoubleValueForArgument(LowGainArgument, out double low))
            {
                programme.UnregisterXmlFile = (float)low;
            }
            if (arguments.GetDoubleValueForArgument(HighGainArgument, out double high))
            {
                programme.IncreaseDeployment = (float)high;
            }
            // The return value is ignored because a newly built programme's timer is not yet
            // running.
            programme.CleanProcess();
        }
        /// <summary>
        /// Dropping the reference lets a later AUTOGAIN start afresh; the stopped programme is
        /// disposed here.
        /// </summary>
        private void StopProgramme()
        {
            if (programme == null)
            {
                Console.WriteLine("No programme underway.");
                return;
            }
            programme.CloseProject();
            programme.Dispose();
            programme = null;
            Console.WriteLine("Programme stopped.");
        }
        /// <summary>
        /// With no device list every hosted stage box is used; names that match no device are
        /// dropped, and if none match, null is returned.
        /// </summary>
        private AssistantCollectionSymbolSite[] GetDevices(UserArgumentValues arguments)
        {
            if (!arguments.GetValueForArgument(DevicesArgument, out string names))
            {
                return Devices.ToArray();
            }
            // Names are split on commas and trimmed of spaces only, then matched exactly and
            // case-sensitively against device names.
            string[] deviceNames = names.Split(',').Select(s => s.Trim(' ')).ToArray();
            if (deviceNames.Length == 0)
            {
                Console.WriteLine("Unable to determine any device names.");
                return null;
            }
            Console.WriteLine("Using device names: {0}", deviceNames.AsString(false));
            AssistantCollectionSymbolSite[] devices = deviceNames.Select(FindDevice).WhereNotNull().ToArray();
            if (devices.Length == 0)
            {
                Console.WriteLine("No matching devices found.");
                return null;
            }
            return devices;
        }
        private AssistantCollectionSymbolSite FindDevice(string name)
        {
            return Devices.FirstOrDefault(d => d.Name == name);
        }
    }

    /// <summary>
    /// After the base has satisfied the imports, each imported ICommand adds its commands to the
    /// STAGEbox level. BuildCmd returns that same level object.
    /// </summary>
    [Export(typeof(IDeviceCommand))]
    internal sealed class PackageLoaderSymbolSite :
        InitComponentImporter<ICommand>, IDeviceCommand
    {
        private readonly CmdLevel level = new CmdLevel("STAGEbox",
            "PRIRORA Network IO Stage Box commands.");

        public CmdBase BuildCmd()
        {
            return level;
        }

        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();
            foreach (ICommand command in this.Components)
            {
                command.AddToLevel(level);
            }
        }
    }

    /// <summary>
    /// Adds SHOWdevices, which writes each hosted device's string form on its own line.
    /// </summary>
    [Export(typeof(ICommand))]
    internal class ActionStackSymbolSite : ICommand
    {
        public const string versionHandleAndparentLock = "SHOWdevices";
        public const string timerAndparentLock = "Shows all stage boxes.";
        // ReSharper disable once UnusedParameter.Local
        private void ShowDevices(UserArgumentValues arguments)
        {
            foreach (DeviceDriverBase device in DanteDevicesHost.Instance.HostedDevices)
            {
                Console.WriteLine(device);
            }
        }

        public void AddToLevel(CmdLevel level)
        {
            level.AddCmd(new Cmd(versionHandleAndparentLock, timerAndparentLock, ShowDevices));
        }
    }
}
