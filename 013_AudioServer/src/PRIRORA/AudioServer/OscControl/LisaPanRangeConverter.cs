/*
 * Converts pan values between an assigner function that works in -100..100 and an assigned control
 * that works in 0..100. The constructor assigns the control to "RealOscFunction" at the same
 * regularity, regular and index. Input reaching the local WindowQueue function is rescaled to the
 * control range and sent through the control. Prepare changes on the control are copied onto the
 * function, and display changes are rescaled back to the function range and sent to its displays.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer.OscControl
{
    /// <exclude/>
    public class LisaPanRangeConverter
    {
        private static readonly SeverityTraceSource logger =
            new SeverityTraceSource("LisaPanRangeConverter", SourceLevels.Warning);

        private readonly EventAssignerControl _assignableControl;
        private readonly WindowQueue _converter;

        public LisaPanRangeConverter(string prefix,
                                     AssignerRegularity regularity,
                                     int regular,
                                     int index)
        {
            _assignableControl = new EventAssignerControl(new ControlId(prefix + "LisaPanRangeConverterControl", regularity, regular, index));
            _converter = new WindowQueue(prefix + "LisaPanRangeConverterFunction", regularity, regular, index);

            // The handlers are attached before AssignById, so anything the control raises during
            // assignment reaches them.
            _assignableControl.PrepareChanged += OnControlPrepareChanged;
            _assignableControl.DisplayChanged += OnControlDisplayChanged;
            _converter.InputReceived += OnConverterInput;

            Assigner.TheAssigner.AssignById(_assignableControl, new FunctionId("RealOscFunction", regularity, regular, index), AssignerFunctionLocation.Here);
        }

        private void OnConverterInput(object sender, ValueEventArgs e)
        {
            RealValueEventArgs realValueEventArgs;
            if ((realValueEventArgs = e as RealValueEventArgs) != null)
            {
                // Real values are rescaled, and any other value type is forwarded unchanged.
                _assignableControl.Send(new RealValueEventArgs(ToControlRange(realValueEventArgs.RealValue)));
                return;
            }
            _assignableControl.Send(e);
        }

        private void OnControlPrepareChanged(object sender, PrepareEventArgs e)
        {
            RealPrepareEventArgs realPrepareEventArgs;
            if ((realPrepareEventArgs = e as RealPrepareEventArgs) == null)
            {
                // A prepare that is not real is logged at Warning level and dropped, which leaves
                // the function's state as it was.
                logger.TraceEvent(TraceEventType.Warning, 0, "Invalid PrepareEventArgs");
                return;
            }
            _converter.ApplyPrepare(realPrepareEventArgs);
        }

        private void OnControlDisplayChanged(object sender, ValueEventArgs e)
        {
            RealValueEventArgs realValueEventArgs;
            if ((realValueEventArgs = e as RealValueEventArgs) != null)
            {
                _converter.SendToDisplays(new RealValueEventArgs(ToFunctionRange(realValueEventArgs.RealValue)));
                return;
            }
            // A display value that is not real is logged and not shown.
            logger.TraceEvent(TraceEventType.Warning, 0, "Invalid ValueEventArgs");
        }

        private double ToControlRange(double value)
        {
            // Maps -100..100 onto 0..100, for example -100 gives 0, 0 gives 50 and 100 gives 100.
            return (value + 100.0) / 2.0;
        }

        private double ToFunctionRange(double value)
        {
            // This is the exact inverse of ToControlRange, for example 50 gives 0 and 75 gives 50,
            // so a value converted there and back comes out unchanged.
            return value * 2.0 - 100.0;
        }

        /// <summary>
        /// A real-valued function displayed as a meter over -100..100. Its Input only raises
        /// InputReceived, which leaves all conversion to the outer class.
        /// </summary>
        internal class WindowQueue : RealAssignerFunction
        {
            public WindowQueue(string name,
                              AssignerRegularity regularity,
                              int regular,
                              int index)
                : base(name, regularity, regular, index, DisplayAs.DisplayAsMeter, -100.0, -100.0, 100.0, double.NaN, double.NaN, double.NaN, double.NaN, InputValidity.InputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, false)
            {
            }

            public event EventHandler<ValueEventArgs> InputReceived;

            protected override void Input(ValueEventArgs e)
            {
                // The handler is copied to a local for the same null-safe invoke as elsewhere.
                // Input with no subscriber is discarded.
                EventHandler<ValueEventArgs> eh = InputReceived;
                if (eh != null)
                {
                    eh(this, e);
                }
            }

            internal void ApplyPrepare(RealPrepareEventArgs args)
            {
                // All five attributes are set with false, and PrepareAgain runs once after the
                // last of them.
                SetBaseColour(args.BaseColour, false);
                SetInputValidity(args.InputValid, false);
                SetOutputValidity(args.OutputValid, false);
                SetDisplayUnits(args.DisplayUnits, false);
                ReplaceLegends(args.Legends, false);
                base.PrepareAgain();
            }
        }
    }
}
