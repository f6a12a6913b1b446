/*
 * Defines three Dante stage box driver models, plus diagnostic console commands that build and run
 * an automatic gain sweep over hosted stage box drivers. Each model has a private constructor that
 * takes its static channel ranges, plus a nested factory whose RebuildServer override is the only
 * code shown that creates it. AUTOGAIN collects PathServiceMethodTree devices from the shared
 * DevicesHost, passes them to an AutomatedGainChangeProgramme and applies any switch values before
 * calling Start. That programme's timer ticks move one shared gain value up and down and send it
 * to every matching channel. A final extension registers each analogue input's gain-compensation
 * reset flags with the device's compensation switch parameter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice.Clock;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.DanteStageBox.Driver.Models;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.DanteStageBox.Driver.Diagnostics;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Driver for the "16 In Dante Stage Box (Compensated)" classification; unlike the two models
    /// below it derives from BookmarkSetMethodTree and puts lineInstance in both positions of its
    /// first channel range.
    /// </summary>
    [DeviceClassification("16 In Dante Stage Box (Compensated)", false)]
    [StageBoxDeviceContractsAttribute]
    [StageBoxSpecification(16, 0, 0, 0)]
    internal sealed class FormInfoMethodTree : BookmarkSetMethodTree
    {
        public const ushort lineInstance = 16;

        /// <summary>
        /// Only the nested TemplateSerializerMethodTree calls this; channelRanges is static, so it
        /// is initialised before the first instance is built even though it is declared further
        /// down, and FinishInit runs once the base has been given those ranges.
        /// </summary>
        private FormInfoMethodTree(DeviceDriverConstructionArgs args)
            : base(args, channelRanges)
        {
            PriroraAssert.Assert(args != null);
            FinishInit();
        }

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedSixteenInDeviceDriver");

        private static readonly SeverityTraceSource infoTrace =
            new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedSixteenInDeviceDriver(info)", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// First range is (16, 16) and second is (0, 0); these are shared by every instance of this
        /// model.
        /// </summary>
        private static readonly DanteChannelRanges channelRanges = new DanteChannelRanges(
            new RangeSpecifier(lineInstance, lineInstance),
            new RangeSpecifier(0, 0));

        public override SeverityTraceSource Trace
        {
            get { return trace; }
        }

        public override SeverityTraceSource InfoTrace
        {
            get { return infoTrace; }
        }

        /// <summary>
        /// Factory for this model: RebuildServer turns construction arguments into a new driver,
        /// and Dante device ids are mapped to driver ids by the static BookmarkSetMethodTree helper
        /// rather than by the base behaviour.
        /// </summary>
        internal sealed class TemplateSerializerMethodTree : BookmarkInfoMethodTree<FormInfoMethodTree>
        {
            internal TemplateSerializerMethodTree(CompensatedSixteenInClassification classification)
                : base(classification)
            {
            }

            protected override DeviceDriverBase RebuildServer(DeviceDriverConstructionArgs args)
            {
                return new FormInfoMethodTree(args);
            }

            public override string ConvertDanteDeviceIdToDriverDeviceId(SolteRen.DeviceId danteDeviceId)
            {
                return BookmarkSetMethodTree.CleanMethodAndPublishLine(danteDeviceId);
            }
        }
    }

    /// <summary>
    /// Driver for the "8 I/O Dante Stage Box" classification, built on PathServiceMethodTree, so
    /// AUTOGAIN can find and sweep it.
    /// </summary>
    [DeviceClassification("8 I/O Dante Stage Box", false)]
    [StageBoxDeviceContractsAttribute]
    [StageBoxSpecification(8, 8, 4, 4)]
    internal sealed class MethodInfoMethodTree : PathServiceMethodTree
    {
        /// <summary>Number of analogue input channel stands. Default value 8.</summary>
        public const ushort lineInstance = 8;

        /// <summary>Number of analogue input sockets not having spare channels. Default value 8.</summary>
        public const ushort logAvailable = 8;

        private MethodInfoMethodTree(DeviceDriverConstructionArgs args)
            : base(args, channelRanges)
        {
            PriroraAssert.Assert(args != null);
            FinishInit();
        }

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedEightInOutDeviceDriver");

        private static readonly SeverityTraceSource infoTrace =
            new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedEightInOutDeviceDriver(info)", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// Both ranges carry 8 in their first position and 0 in their second, one range from
        /// lineInstance and one from logAvailable.
        /// </summary>
        private static readonly DanteChannelRanges channelRanges = new DanteChannelRanges(
            new RangeSpecifier(lineInstance, 0),
            new RangeSpecifier(logAvailable, 0));

        public override SeverityTraceSource Trace
        {
            get { return trace; }
        }

        public override SeverityTraceSource InfoTrace
        {
            get { return infoTrace; }
        }

        /// <summary>
        /// Factory for this model; unlike the other two nested factories its constructor is public.
        /// </summary>
        internal sealed class ServerHelperMethodTree : BookmarkInfoMethodTree<MethodInfoMethodTree>
        {
            public ServerHelperMethodTree(UncompensatedEightInOutClassification classification)
                : base(classification)
            {
            }

            protected override DeviceDriverBase RebuildServer(DeviceDriverConstructionArgs args)
            {
                return new MethodInfoMethodTree(args);
            }
        }
    }

    /// <summary>
    /// Driver for the "16 In Dante Stage Box" classification, also a PathServiceMethodTree, so
    /// AUTOGAIN can reach it.
    /// </summary>
    [DeviceClassification("16 In Dante Stage Box", false)]
    [StageBoxDeviceContractsAttribute]
    [StageBoxSpecification(16, 0, 4, 4)]
    internal sealed class BuilderTableMethodTree : PathServiceMethodTree
    {
        /// <summary>Number of analogue input channel stands. Default value 16.</summary>
        public const ushort lineInstance = 16;

        private BuilderTableMethodTree(DeviceDriverConstructionArgs args)
            : base(args, channelRanges)
        {
            PriroraAssert.Assert(args != null);
            FinishInit();
        }

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedSixteenInDeviceDriver");

        private static readonly SeverityTraceSource infoTrace =
            new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedSixteenInDeviceDriver(info)", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// Only the first range is non-empty, (16, 0); the second is (0, 0).
        /// </summary>
        private static readonly DanteChannelRanges channelRanges = new DanteChannelRanges(
            new RangeSpecifier(lineInstance, 0),
            new RangeSpecifier(0, 0));

        public override SeverityTraceSource Trace
        {
            get { return trace; }
        }

        public override SeverityTraceSource InfoTrace
        {
            get { return infoTrace; }
        }

        /// <summary>
        /// Factory that creates this model from construction arguments; it keeps the base device id
        /// conversion.
        /// </summary>
        internal sealed class ContextSiteMethodTree : BookmarkInfoMethodTree<BuilderTableMethodTree>
        {
            internal ContextSiteMethodTree(UncompensatedSixteenInClassification classification)
                : base(classification)
            {
            }

            protected override DeviceDriverBase RebuildServer(DeviceDriverConstructionArgs args)
            {
                return new BuilderTableMethodTree(args);
            }
        }
    }

    /// <summary>
    /// Sweeps one gain value from LowGain to HighGain and back, forever, on a repeating timer, and
    /// pushes each new value to every matching channel of the given devices. Configure it, call
    /// Start, then Stop and Dispose.
    /// </summary>
    internal sealed class AutomatedGainChangeProgramme : IDisposable
    {
        public const uint MillisecondsPerSecond = 1000;

        private readonly PathServiceMethodTree[] stageBoxes;
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("AutomatedGainChangeProgramme");

        /// <summary>
        /// Sweep time in milliseconds, because it feeds the timer interval directly; the defaults
        /// give a 10 s ramp in 500 steps from 0 to 1 dB.
        /// </summary>
        private double sweepDuration = 10000;
        private uint stepCount = 500;
        private float lowGain;
        private float highGain = 1f;

        private readonly System.Timers.Timer timer;

        /// <summary>
        /// currentGain and increment are read and written on timer threads; the sign of increment
        /// is the current sweep direction.
        /// </summary>
        private float currentGain;
        private float increment;
        private volatile bool disposed;

        /// <summary>
        /// Copies the devices into an array, so later changes to the source sequence do not alter
        /// which devices are swept. Increment starts at zero, so CalculateIncrement picks a
        /// positive (upward) direction.
        /// </summary>
        public AutomatedGainChangeProgramme(IEnumerable<PathServiceMethodTree> devices)
        {
            PriroraAssert.Assert(devices != null);
            PriroraAssert.Assert(PriroraAssert.ForAll(devices, g => g != null));

            stageBoxes = devices.ToArray();
            timer = new System.Timers.Timer(UpdateInterval) { AutoReset = true };
            timer.Elapsed += Timer_Elapsed;
            CalculateIncrement();
        }

        public double SweepDuration
        {
            get { return sweepDuration; }
            set
            {
                // Values below 2 ms fail the assertion; the timer interval is recomputed so the
                // step count stays the same.
                PriroraAssert.Assert(value >= 2.0);
                if (timer.Enabled)
                {
                    throw new InvalidOperationException("Can not change sweep duration while programme is underway");
                }
                sweepDuration = value;
                timer.Interval = UpdateInterval;
            }
        }

        public uint StepCount
        {
            get { return stepCount; }
            set
            {
                // Unlike SweepDuration this may change while running, updating both tick interval
                // and step size at once.
                PriroraAssert.Assert(value > 1);
                stepCount = value;
                if (stepCount > 1)
                {
                    timer.Interval = UpdateInterval;
                }
                CalculateIncrement();
            }
        }

        public float LowGain
        {
            get { return lowGain; }
            set
            {
                lowGain = value;
                // Keeps HighGain at least 1 dB above LowGain: with HighGain 1, setting LowGain to
                // 5 moves HighGain to 6.
                if (lowGain >= highGain - 1f)
                {
                    highGain = lowGain + 1f;
                }
                CalculateIncrement();
            }
        }

        public float HighGain
        {
            get { return highGain; }
            set
            {
                highGain = value;
                // Keeps LowGain at least 1 dB below HighGain: with LowGain 0, setting HighGain to
                // 0.5 moves LowGain to -0.5.
                if (highGain <= lowGain + 1f)
                {
                    lowGain = highGain - 1f;
                }
                CalculateIncrement();
            }
        }

        public bool IsRunning
        {
            get { return timer.Enabled; }
        }

        /// <summary>
        /// Returns false and changes nothing if already running; otherwise each run restarts from
        /// LowGain, and the first tick lands one increment above it, or clamps back to LowGain if
        /// the direction was left downward.
        /// </summary>
        public bool Start()
        {
            if (IsRunning)
            {
                return false;
            }
            currentGain = LowGain;
            timer.Start();
            return true;
        }

        public bool Stop()
        {
            if (!IsRunning)
            {
                return false;
            }
            timer.Stop();
            return true;
        }

        private double UpdateInterval
        {
            // Milliseconds per tick, e.g. 10000 / 500 = 20 ms; one ramp up takes StepCount ticks,
            // so a full up-and-down cycle takes twice SweepDuration.
            get { return (float) SweepDuration / StepCount; }
        }

        private void CalculateIncrement()
        {
            // Gain moved per tick. With the defaults, (1 - 0) / 500 gives 0.002 dB per tick. The
            // sign flips at each end of the sweep, and a setter that recalculates this while
            // running keeps it.
            increment = (increment < 0 ? -1 : 1) * (HighGain - LowGain)/StepCount;
        }

        /// <summary>
        /// Runs on a thread-pool thread for every tick; failures are logged, and only rethrown when
        /// the process is set to terminate on unhandled exceptions. The debug name is cleared
        /// either way.
        /// </summary>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("Timer_Elapsed");
                IncrementGainSetting();
            }
            catch (Exception ex)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Timer_Elapsed failed with {0}", ex);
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
        /// Ticks from a repeating System.Timers.Timer can overlap, so this lock keeps each read,
        /// step and write of currentGain and increment together.
        /// </summary>
        private readonly object stepLock = new object();

        private void IncrementGainSetting()
        {
            lock (stepLock)
            {
                // Moves one step and clamps at either end, reversing direction there. With 0 to 1
                // dB and a 0.002 step, 0.999 becomes 1.001, is clamped to 1 and the step turns to
                // -0.002, so the next tick gives 0.998.
                var gain = currentGain + increment;

                if (gain >= HighGain)
                {
                    increment *= -1f;
                    gain = HighGain;
                }
                else if (gain <= LowGain)
                {
                    increment *= -1f;
                    gain = LowGain;
                }
                // Gains are sent before currentGain is stored, so an exception during the send
                // leaves currentGain unchanged and the next tick retries from the same point.
                UpdateStageBoxGains(gain);
                currentGain = gain;
            }
        }

        /// <summary>
        /// Sends the same gain to every SolutionConverterMethodTree among all devices'
        /// DanteDeviceIO entries; other IO entries are skipped.
        /// </summary>
        private void UpdateStageBoxGains(float gain)
        {
            foreach (var channel in stageBoxes.SelectMany(device => device.DanteDeviceIO).OfType<SolutionConverterMethodTree>())
            {
                channel.InsertTreeNodeAndPublishLine.RequestSet(gain);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Unhooks the handler before stopping and disposing the timer; the disposed flag makes a
        /// second call do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing && !disposed)
            {
                timer.Elapsed -= Timer_Elapsed;
                timer.Stop();
                timer.Dispose();
                disposed = true;
            }
        }
    }

    /// <summary>
    /// MEF-exported AUTOGAIN console command; it holds at most one programme at a time in the
    /// programme field.
    /// </summary>
    [Export(typeof(PRIRORA.DanteStageBox.Driver.Diagnostics.ICommand))]
    internal sealed class StageBoxAutoGainCommand : PRIRORA.DanteStageBox.Driver.Diagnostics.ICommand, PRIRORA.DanteDotNet.Diagnostics.ICommand
    {
        private const string CommandName = "AUTOGAIN";
        private const string CommandDescription = "Runs a programme of automatic gain change sweeps across specified Stageboxes";
        private const string DevicesArgument = "Devices";
        private const string StopArgument = "Stop";
        private const string SweepDurationArgument = "Sweep duration ms";
        private const string StepCountArgument = "TX period";
        private const string LowGainArgument = "Low gain";
        private const string HighGainArgument = "High gain";

        private AutomatedGainChangeProgramme programme;

        /// <summary>
        /// Queried again on each use, so it reflects the devices hosted at that moment; only
        /// PathServiceMethodTree drivers are included.
        /// </summary>
        private IEnumerable<PathServiceMethodTree> StageBoxDrivers
        {
            get { return ((PRIRORA.IODevice.DevicesHost)PRIRORA.TempestDante.IODevice.DevicesHost.Instance).HostedDevices.OfType<PathServiceMethodTree>(); }
        }

        /// <summary>
        /// Switch letters map onto argument names; the "TX period" value is applied as StepCount.
        /// </summary>
        public void AddToLevel(CmdLevel level)
        {
            level.AddCmd(new Cmd(CommandName, CommandDescription, DoCommand,
                new OptionalArgument(DevicesArgument, "Names of Stagebox devices whose gains are to be automated."),
                new SwitchArgument('s', StopArgument, "Stops any programme currently running."),
                new SwitchValueArgument('d', SweepDurationArgument, "Duration, in ms, of each complete gain sweep."),
                new SwitchValueArgument('c', StepCountArgument, "Number of steps during a sweep."),
                new SwitchValueArgument('l', LowGainArgument, "Low gain, in dB, to start each sweep at."),
                new SwitchValueArgument('h', HighGainArgument, "High gain, in dB, to sweep to and back down from.")));
        }

        private void DoCommand(UserArgumentValues arguments)
        {
            // Stop is handled before anything else, so any other switches given with it are
            // ignored.
            if (arguments.ArgumentIsPresent(StopArgument))
            {
                StopProgramme();
                return;
            }

            // A second AUTOGAIN while one is running only prints a message; the running programme
            // keeps its settings.
            if (programme != null)
            {
                Console.WriteLine("Programme already underway.");
                return;
            }

            // A null result means the device list could not be parsed; an empty array starts no
            // programme.
            var stageBoxes = GetStageBoxes(arguments);
            if (stageBoxes == null)
            {
                return;
            }
            if (stageBoxes.Length == 0)
            {
                Console.WriteLine("No matching devices found.");
                return;
            }

            Console.WriteLine("Using devices: {0}", stageBoxes.Select(device => device.Name).AsString(false));
            programme = new AutomatedGainChangeProgramme(stageBoxes);

            // Settings are applied after construction and before Start, which matters because
            // SweepDuration throws once the timer is running.
            int duration;
            if (arguments.GetInt32ValueForArgument(SweepDurationArgument, out duration))
            {
                // A negative value would wrap to a huge uint, so it is refused first.
                if (duration < 0)
                {
                    Console.WriteLine("Sweep duration must not be negative.");
                    programme = null;
                    return;
                }
                programme.SweepDuration = (uint)duration;
            }

            int steps;
            if (arguments.GetInt32ValueForArgument(StepCountArgument, out steps))
            {
                programme.StepCount = (uint)steps;
            }

            // LowGain is applied before HighGain, so HighGain wins on conflict: -l 10 -h 5 first
            // lifts HighGain to 11, then sets 5 and pulls LowGain down to 4.
            double lowGain;
            if (arguments.GetDoubleValueForArgument(LowGainArgument, out lowGain))
            {
                programme.LowGain = (float)lowGain;
            }

            double highGain;
            if (arguments.GetDoubleValueForArgument(HighGainArgument, out highGain))
            {
                programme.HighGain = (float)highGain;
            }

            programme.Start();
        }

        /// <summary>
        /// Clears the field after disposing, so a new AUTOGAIN can start a fresh programme.
        /// </summary>
        private void StopProgramme()
        {
            if (programme == null)
            {
                Console.WriteLine("No programme underway.");
                return;
            }

            programme.Stop();
            programme.Dispose();
            // The programme is stopped and disposed, which releases its timer.
            programme = null;
            Console.WriteLine("Programme stopped.");
        }

        /// <summary>
        /// With no Devices argument every hosted stage box driver is used; otherwise names are
        /// matched one by one.
        /// </summary>
        private PathServiceMethodTree[] GetStageBoxes(UserArgumentValues arguments)
        {
            string deviceList;
            if (!arguments.GetValueForArgument(DevicesArgument, out deviceList))
            {
                return StageBoxDrivers.ToArray();
            }

            // Only spaces are trimmed around each comma-separated name; a name given twice adds
            // that device twice.
            var names = deviceList.Split(',').Select(name => name.Trim(' ')).ToArray();
            if (names.Length == 0)
            {
                Console.WriteLine("Unable to determine any device names.");
                return null;
            }

            Console.WriteLine("Using device names: {0}", names.AsString(false));
            // Unknown names drop out silently, so a list with no match yields an empty array and
            // the caller reports no devices.
            return names.Select(FindStageboxByName).WhereNotNull().ToArray();
        }

        /// <summary>
        /// Exact, case-sensitive match; the first hosted driver with that name wins.
        /// </summary>
        private PathServiceMethodTree FindStageboxByName(string name)
        {
            return StageBoxDrivers.FirstOrDefault(device => device.Name == name);
        }
    }

    /// <summary>
    /// MEF-exported root of the STAGEbox console level; it imports every stage box ICommand and
    /// lets each add itself.
    /// </summary>
    [Export(typeof(IDeviceCommand))]
    internal sealed class StageBoxDeviceCommand : InitComponentImporter<PRIRORA.DanteStageBox.Driver.Diagnostics.ICommand>, IDeviceCommand
    {
        private readonly CmdLevel commandLevel = new CmdLevel("STAGEbox", "Contoso Network IO Stage Box commands.");

        public CmdBase BuildCmd()
        {
            return commandLevel;
        }

        /// <summary>
        /// Each imported command is added to the one shared level, which BuildCmd then returns.
        /// </summary>
        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();
            foreach (var command in base.Components)
            {
                command.AddToLevel(commandLevel);
            }
        }
    }

    /// <summary>
    /// SHOWdevices console command, also discovered through the ICommand import.
    /// </summary>
    [Export(typeof(PRIRORA.DanteStageBox.Driver.Diagnostics.ICommand))]
    internal class StageBoxDeviceCommands : PRIRORA.DanteStageBox.Driver.Diagnostics.ICommand, PRIRORA.DanteDotNet.Diagnostics.ICommand
    {
        public const string CommandName = "SHOWdevices";
        public const string CommandDescription = "Shows all stage boxes.";

        public void AddToLevel(CmdLevel level)
        {
            level.AddCmd(new Cmd(CommandName, CommandDescription, DoShowDevices));
        }

        private void DoShowDevices(UserArgumentValues arguments)
        {
            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach (var driver in ((PRIRORA.IODevice.DevicesHost)PRIRORA.TempestDante.IODevice.DevicesHost.Instance).HostedDevices) //enumerate all devices
            {
                // Prints each hosted device's text form, whatever driver type it is, not only
                // stage boxes.
                Console.WriteLine(driver);
            }
        }
    }

    internal static class AnalogueInputChannelExtensions
    {
        /// <summary>
        /// Built once per type: every AnalogueInputParameterId entry that carries a
        /// GainCompensationResetterAttribute.
        /// </summary>
        private static readonly AnalogueInputParameterId[] gainCompensationResetParameters =
            AttributeHelpers.GetFromEnumEntries<AnalogueInputParameterId, GainCompensationResetterAttribute>().Where(
                    m => m.Value != null)
                .Select(m => m.Key)
                .ToArray();

        /// <summary>
        /// Registers each analogue input's gain-compensation reset flags as switches of the
        /// device's ChannelGainCompensation parameter, ordered channel by channel; with 2 channels
        /// and 3 flag ids that gives 6 switches: channel 0's three, then channel 1's.
        /// </summary>
        public static void PublishLine<TDevice>(this TDevice device)
            where TDevice : PRIRORA.TempestDante.IODevice.IHostsAccessibleDeviceParameters<DeviceParameterId>,
            PRIRORA.TempestDante.IODevice.IHostsDanteDeviceIO
        {
            device.GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.ChannelGainCompensation).RegisterSwitchParameters(
                device.DanteDeviceIO.OfType<AudioInputChannel<AnalogueInputParameterId>>()
                    .SelectMany(
                        channel =>
                            gainCompensationResetParameters.Select(
                                parameterId => channel.GetDeviceParameter<BoolDeviceParameter<bool>>(parameterId))).ToArray());
        }
    }
}
