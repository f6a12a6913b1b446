/*
 * Shows the sorted, distinct display numbers for a list of regulars supplied by a named function,
 * and drives a companion LED that is on while at least one of them is mapped. A helper control
 * bound to that function sets validity through prepare events and delivers integer lists through
 * display events. Each list is mapped to display numbers using displayRegularity and then sent. A
 * map change for displayRegularity recomputes the result from the stored regulars. Lists that
 * arrive while the source is not valid are ignored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.PathNumberMapViewer;
using Utils = PRIRORA.UtilsLib.Utils;

namespace GraphicsAssigner
{
    public class ImageSettings :
        AssignerFunction
    {
        #region Constructors

        public ImageSettings(
            string name,
            AssignerRegularity regularity, 
            int regular, 
            int index, 
            string functionName,
            AssignerRegularity displayRegularityValue
            )
            : base(name, regularity, regular, index, DisplayAs.IntListDisplay,
                emptyValueArgs, InputValidity.NotValid, OutputValidity.Valid, DisplayUnits.NoUnits, LedColourType.NoLed, true)
        {
            // The LED is exposed as ReplaceActivity and starts off, which matches ledOn's initial
            // false.
            ledFunction = new ReadonlyLedAssignerFunction(name + ".Led)", regularity, regular,
                index, LedStatus.Off);
            displayRegularity = displayRegularityValue;

            PathNumMapViewer.TheViewer.MapChanged += OnMapChanged;
			
			var valuesControl = new EventAssignerControl("OnValuesHelperCtl_"+functionName, regularity, regular,
				index);

            valuesControl.PrepareChanged += OnPrepareChanged;
			valuesControl.DisplayChanged += OnValuesChanged;

			Assigner.TheAssigner.AssignByName(valuesControl,
				functionName, regularity, regular, 0,
				AssignerFunctionLocation.Console);
		}

        #endregion

        #region Private Fields

        private static readonly LedValueEventArgs ledOnValue =
            new LedValueEventArgs(LedStatus.On, LedColourType.NoLed, LedColourType.NoLed);

        private static readonly LedValueEventArgs ledOffValue =
            new LedValueEventArgs(LedStatus.Off, LedColourType.NoLed, LedColourType.NoLed);

        #region Input

        /// <summary>
        /// Holds the latest regulars from the source. It starts as the shared empty list and is
        /// reset to it when the source becomes invalid.
        /// </summary>
        private List<int> values = emptyValues;
        private readonly object valuesLock = new object ();
		/// <summary>
		/// Set only by prepare events, so value events that arrive before a valid prepare are
		/// dropped.
		/// </summary>
		private bool inputValid = false;
        #endregion

        #region Output

        private readonly ReadonlyLedAssignerFunction ledFunction;

        private readonly AssignerRegularity displayRegularity;

        /// <summary>
        /// Holds the last state sent to the LED, so the LED is only sent a change.
        /// </summary>
        private bool ledOn;
        #endregion

        #endregion

        #region Properties

        public ReadonlyLedAssignerFunction ReplaceActivity
        { get { return ledFunction; } }

        private static readonly List<int> emptyValues = new List<int>();
        private static readonly IntListValueEventArgs emptyValueArgs = new IntListValueEventArgs(emptyValues);

        #endregion

        #region Private Static Properties

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("OnValuesFunction", true);

        #endregion

        #region Private Methods

        private void UpdateDisplays()
        {
            List<int> asList;
            lock (valuesLock)
            {
                // For example, regulars [4, 2, 9] mapping to 7, -1 and 7 give [7]. The -1 is
                // filtered out, and the sorted set removes the duplicate.
                IEnumerable<int> displayNumbers =
                    values.Select(ToDisplayNumber).Where(isMapped);

                asList = new SortedSet<int>(displayNumbers).ToList();
            }

            // The list is sent on every update. The LED is sent a value only when the list
            // switches between empty and non-empty.
            SendToDisplays(new IntListValueEventArgs(asList));
            var ledValue = asList.Any();
            if (ledValue != ledOn)
            {
                ledOn = ledValue;
                ledFunction.SendToDisplays(ledValue ? ledOnValue : ledOffValue);
            }
        }

        private static readonly Func<int, bool> isMapped = (t) => (t != -1);

        private int ToDisplayNumber(int regular)
        {
            return PathNumMapViewer.TheViewer.GetDisplayNumber(displayRegularity, regular);
        }

        private void OnMapChanged(
            object sender,
            AssignerRegularityEventArgs e)
        {
            if (e.Regularity == displayRegularity)
            {
                UpdateDisplays();
            }
        }

        private void OnPrepareChanged(object sender, PrepareEventArgs e)
        {
            // The source's validity is copied to both this function and its LED.
            SetOutputValidity(e.OutputValid, true);
            ledFunction.SetOutputValidity(e.OutputValid, true);
            inputValid = (e.OutputValid == OutputValidity.Valid);
			if (!inputValid)
			{
				values = emptyValues;
			}
        }

        private void OnValuesChanged(object sender, ValueEventArgs e)
        {
            if (inputValid)
            {
                var intListValueEventArgs = e as IntListValueEventArgs;
                if (intListValueEventArgs == null)
                {
                    // A value that is not an integer list is logged as an error, and the stored
                    // regulars stay as they were.
                    trace.TraceEvent(TraceEventType.Error, 0,
						"OnValuesFunction received unsupported input {0}",
						e);
                    return;
                }

                // The incoming list reference is kept and mapped again on later map changes.
                values = intListValueEventArgs.IntListValue;

				UpdateDisplays();
            }
        }

        #endregion

        protected override void Input(ValueEventArgs e)
        {

        }
    }
}
