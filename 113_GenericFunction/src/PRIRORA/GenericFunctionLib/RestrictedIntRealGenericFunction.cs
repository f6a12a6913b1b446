using PRIRORA.NetworkTypes;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib {
    /// <summary>
    /// An int real generic function that can be restricted to a set of valid values
    /// and traces each value change.
    /// </summary>
    public class RestrictedIntRealGenericFunction : IntRealGenericFunction {
        /// <summary>
        /// Inject valid values immediately if available.
        /// </summary>
        /// <param name="validValues"><seealso cref="SetValidValues(IEnumerable<double>)"/></param>
        /// <param name="initValue"><seealso cref="GenericFunction.GenericFunction(RealValueEventArgs, double, double, double, double)"/></param>
        /// <param name="groupedMin"><seealso cref="GenericFunction.GenericFunction(RealValueEventArgs, double, double, double, double)"/></param>
        /// <param name="groupedMax"><seealso cref="GenericFunction.GenericFunction(RealValueEventArgs, double, double, double, double)"/></param>
        /// <param name="minScaledValue"><seealso cref="GenericFunction.GenericFunction(RealValueEventArgs, double, double, double, double)"/></param>
        /// <param name="maxScaledValue"><seealso cref="GenericFunction.GenericFunction(RealValueEventArgs, double, double, double, double)"/></param>
        public RestrictedIntRealGenericFunction(
            RealValueEventArgs initValue,
            double groupedMin, double groupedMax,
            HashSet<double> validValues = null,
            double minScaledValue = double.NaN, double maxScaledValue = double.NaN
        ) : base(initValue, groupedMin, groupedMax, minScaledValue, maxScaledValue) {
            // Null leaves ValidValues unset (null), which means no restriction has been given yet.
            if (validValues != null) {
                ValidValues = validValues;
            }
        }

        /// <summary>
        /// Trace source shared by every instance, set to Information level so the value-change
        /// messages from UpdateHardware are written.
        /// </summary>
        private readonly static SeverityTraceSource filterSet = new SeverityTraceSource("RestrictedIntRealGenericFunction", SourceLevels.Information);

        private HashSet<double> cancelAvailable;

        /// <summary>
        /// The current set of valid values, or null if none has been set.
        /// </summary>
        public HashSet<double> ValidValues {
            get { return cancelAvailable; }
            // Assigning here does not trigger PrepareAgain; only SetValidValues updates the
            // assigner's prepare data.
            set { cancelAvailable = value; }
        }

        /// <summary>
        /// Executed whenever a raw signal value might have changed.
        /// <seealso cref="GenericFunction.UpdateHardware()"/>
        /// </summary>
        protected override void UpdateHardware() {
            // Only traces the new integer value; nothing is sent on from here.
            filterSet.TraceEvent(TraceEventType.Information,

                0, "Setting \"{0}\" changed to {1}", GenericAssignerFunction.Name, CurrentIntValue);
        }

        /// <summary>
        /// <para>
        /// Replaces the current set of valid values with the distinct given values if there are any.
        /// </para>
        /// <para>
        /// Triggers a Prepare update of the assigner function.
        /// </para>
        /// </summary>
        /// <param name="validValues"><seealso cref="SetValidValues(IEnumerable<double>)"/></param>
        public void SetValidValues(IEnumerable<int> validValues) {
            // Each int becomes a double before deduplication, so 3, 3 and 5 give the set {3.0,
            // 5.0}. Throws if validValues is null.
            SetValidValues(validValues.Select(value => (double)value).Distinct().ToList());
        }

        /// <summary>
        /// <para>
        /// Replaces the current set of valid values if the new set is not empty.
        /// </para>
        /// <para>
        /// Triggers a Prepare update of the assigner function.
        /// </para>
        /// </summary>
        /// <param name="validValues"><seealso cref="SetValidValues(IEnumerable<double>)"/></param>
        public void SetValidValues(IEnumerable<double> validValues) {
            // A new set is built every time instead of clearing the old one, because the old
            // instance may already be held by prepare data.
            var actualSet = new HashSet<double>();
            foreach (var value in validValues) {
                actualSet.Add(value);
            }
            // An empty input keeps the previous set and skips the prepare update, so this method
            // can never clear a restriction.
            if (actualSet.Count > 0) {
                ValidValues = actualSet;
                // Rebuilds prepare data so the knob designer receives the new set.
                GenericAssignerFunction.PrepareAgain();
            }
        }
    }
}
