/*
 * Three assigner-side adapters. StubStackActivityQueue keeps the latest prepare result and real
 * value it is shown, exposes that value as a nullable integer only while the prepared output is
 * valid, and calls a callback on every display. DriveTableActivityQueue relays values from a
 * separate control linked to another function id, adding a fixed offset and limiting the result to
 * its own range before sending it to its displays. FileDesignerActivityQueue is a boolean generic
 * function with a switch function carrying its legends, and its storage is chosen by a
 * product-family option.
 */
using System;
using System.Diagnostics;

using PRIRORA.AssignerLib;
using PRIRORA.CmdInterpLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Ranges;

namespace PRIRORA.RalneRen
{
    internal class StubStackActivityQueue : AssignerControl
    {
        public StubStackActivityQueue(string name, AssignerRegularity regularity, int number, int subNumber, Action callback)
            :base(name, regularity, number, subNumber)
        {
            // The callback runs after every Display, including the null display that Prepare
            // forces, so consumers can re-read FreeConditionAndFindStore.
            onDisplay = callback;
        }

        private PrepareEventArgs prepareArgs;
        private RealValueEventArgs lastValue;
        private readonly Action onDisplay;

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("InputTimeControl");

        public int? FreeConditionAndFindStore
        {
            get
            {
                int? result = null;
                // The result stays null unless a prepare reported Valid output and the last
                // display carried a real value. For example, Valid with 3.6 gives 4, because
                // Convert.ToInt32 rounds to the nearest integer, with .5 going to the even
                // neighbour.
                if (prepareArgs != null
                    && prepareArgs.OutputValid == OutputValidity.Valid
                    && lastValue != null)
                {
                    result = Convert.ToInt32(lastValue.RealValue);
                }
                return result;
            }
        }

        public override void Display(ValueEventArgs e)
        {
            // A null or non-real argument clears the stored value, but only a non-null argument of
            // the wrong type is traced as an error.
            lastValue = e as RealValueEventArgs;
            if ((lastValue == null) && (e != null))
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                                    "Display for {0} received ValueEventArgs of unsupported type {1}.",
                                    this, e.GetType());
            }
            onDisplay();
        }

        public override void Prepare(PrepareEventArgs e)
        {
            prepareArgs = e;
            if (prepareArgs.OutputValid != OutputValidity.Valid)
            {
                // Invalid output clears the stored value through Display(null), which also fires
                // the callback.
                Display(null);
            }
        }
    }

    internal class DriveTableActivityQueue : ReadonlyRealAssignerFunction
    {
        public DriveTableActivityQueue(string name, AssignerRegularity regularity, int number, int subNumber, FunctionId functionId, string[] legends,
            double defaultValue, double relativeOffset, double minValue, double maxValue)
            : base(name, regularity, number, subNumber, DisplayAs.Text, defaultValue, minValue, maxValue, null, false)
        {
            offset = relativeOffset;
            AddLegends(legends);
            // We need a separate control instance to check whether the parameter is valid:
            // outputValidity and info are only available on the Object output (not display output).
            relativeControl = new DisplayIfValidEventAssignerControl(
                name + ".RelativeControl", regularity, number, subNumber);
            relativeControl.DisplayChanged += (sender, args) =>
                {
                    var pd = args as RealValueEventArgs;
                    if (pd != null)
                    {
                        // For example, a source value of 10 with an offset of -2 gives 8 before it
                        // is limited to MinValue..MaxValue.
                        double x = pd.RealValue + offset;
                        x = RangeLimitHelper.RangeLimit(x, MinValue, MaxValue);
                        SendToDisplays(new RealValueEventArgs(x));
                    }
                };
            // The handler is attached before the control is assigned by functionId.
            Assigner.TheAssigner.AssignById(relativeControl, functionId);
        }

        private readonly EventAssignerControl relativeControl;
        private readonly double offset;
    }

    internal class FileDesignerActivityQueue : BoolGenericFunction
    {
        public FileDesignerActivityQueue(string name, AssignerRegularity regularity, int number, int subNumber, FileStorageFileId fileId)
            : base(BoolValueEventArgs.False, false)
        {
            GenericStorage storage;
            // The choice of storage depends only on this option and fixes where the switch state
            // is kept.
            if (Options.Options.IsControlRoomCoreFamily)
            {
                storage = new MementoFileStorageGenericStorage(this, fileId);
            }
            else
            {
                storage = new ConsoleStorageGenericStorage(this);
            }
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, number, subNumber,
              new[] { "HibS", "HibScr", "Hibernate screens" }, this), storage, new NoGenericGrouping(this));
        }

        /// <summary>
        /// Left empty, so changes to this function's value trigger no hardware update.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }
}
