using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// Like a <see cref="ActivityProvider"/> but restricts its allowable
    /// values to a flags style assignment. e.g. you could only assign
    /// on a range of 1000, 2000, 4000... or 111, 222, 444... but you
    /// couldn't, say, make it 5000, 1523, or 729.
    /// </summary>
    public class BitmapStream : ActivityProvider
    {
        /// <summary>
        /// The <see cref="HashSet{T}"/> of control_values that we're limited to.
        /// </summary>
        private HashSet<Double> reasonDisposed;

        /// <summary>
        /// The unranged limits are the last two arguments here, because the third argument is the
        /// set of allowed values.
        /// </summary>
        public BitmapStream(RealValueEventArgs nextPropStore, double syncObjectCache, double activeManager,
            HashSet<double> wrapperDisposed = null, double firstName = Double.NaN, double filterInitialized = Double.NaN)
            : base(nextPropStore, syncObjectCache, activeManager, firstName, filterInitialized)
        {
            // With no set given, ValidValues stays null.
            if (wrapperDisposed != null)
                ValidValues = wrapperDisposed;
        }

        public HashSet<Double> ValidValues
        {
            get { return reasonDisposed; }
            set { reasonDisposed = value; }
        }

        /// <summary>
        /// Logs each change with the setting's name and its current value as a whole number.
        /// </summary>
        protected override void UpdateHardware()
        {
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(
                System.Diagnostics.TraceEventType.Information,
                0,
                "Setting \"{0}\" changed to {1}",
                ((AssignableFunction)GenericAssignerFunction).Name,
                this.AttachToolbox
                );
        }

        /// <summary>
        /// Assigns the <see cref="BitmapStream"/> to discretely permutate towards
        /// <paramref name="nextPropStore"/>.
        /// </summary>
        /// <param name="nextPropStore"></param>
        public void EnableSymbol(IEnumerable<int> nextPropStore)
        {
            
            // Distinct is not strictly needed, because the double overload builds a set anyway.
            EnableSymbol(nextPropStore.Select(z => (double)z).Distinct().ToList());
        }

        public void EnableSymbol(IEnumerable<double> nextPropStore)
        {
            HashSet<double> vals = new HashSet<double>();
            foreach (double i in nextPropStore)
            {
                var val = (double)i; // Just so we don't have the same param name doubled.
                vals.Add(val);
            }

            // An empty input is ignored, so the existing set of allowed values is kept.
            if (vals.Count > 0)
            {
                ValidValues = vals;
                GenericAssignerFunction.PrepareAgain();
            }
        }
    }
}
