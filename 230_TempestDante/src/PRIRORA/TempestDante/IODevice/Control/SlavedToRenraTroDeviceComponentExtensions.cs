/*
 * Shared helpers, reached through one lazily created instance, that route a parameter's reads and
 * writes through an IConMonValueManager. They read the manager's last received state and decide
 * whether a received value should be propagated. They also test whether the current request came
 * from the received-state dependency thread. Writes are requested one at a time with an immediate
 * push, or as a batch whose states are pushed in a single call. A null manager makes reads, sets
 * and the dependency check all return false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Device;
using PRIRORA.IODevice.Parameter;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Control
{
    public class SlavedToRenraTroDeviceComponentExtensions
    {
        #region Singleton Implementation

        private SlavedToRenraTroDeviceComponentExtensions()
        {
        }

        /// <summary>
        /// Lazy created from a factory delegate is thread-safe by default, so concurrent first
        /// calls to Instance still get a single object.
        /// </summary>
        private static readonly Lazy<SlavedToRenraTroDeviceComponentExtensions> lazy =
            new Lazy<SlavedToRenraTroDeviceComponentExtensions>(() => new SlavedToRenraTroDeviceComponentExtensions());

        public static SlavedToRenraTroDeviceComponentExtensions Instance { get { return lazy.Value; } }

        #endregion

        public bool GetCurrentNativeValue<T>(IConMonValueManager valueManager, out T result)
        {
            if (valueManager != null)
            {
                return valueManager.GetLastReceivedState(out result);
            }

            result = default(T);
            return false;
        }

        public bool ShouldPropagateReceivedNativeValue<TNativeValue, TFormattedValue>(
            TNativeValue nativeValue,
            DeviceParameter<TNativeValue, TFormattedValue> parameter)
        {
            TFormattedValue formattedValue;
            // A value that cannot be converted is dropped before the value manager is asked.
            if (!parameter.ConvertNativeValueToFormattedValue(nativeValue, out formattedValue))
            {
                return false;
            }

            var supportsConMonValueManager = parameter as ISupportsConMonValueManager;
            if (supportsConMonValueManager != null)
            {
                var valueManager = supportsConMonValueManager.ConMonValueManager;
                // When there is no manager the value propagates; otherwise the manager judges the
                // converted formatted value.
                return valueManager == null || valueManager.ShouldApplyReceivedState(formattedValue);
            }

            // A parameter that does not support a value manager propagates whenever the conversion
            // succeeds.
            return true;
        }

        public bool GetCurrentRequestedValueIsFromDependencyThread(
            IConMonValueManager valueManager,
            SeverityTraceSource trace = null)
        {
            if (valueManager != null)
            {
                if (trace != null)
                {
                    trace.TraceEvent(
                        System.Diagnostics.TraceEventType.Verbose,
                        0,
                        string.Format(
                            "{0}: LastRequestThreadId = {1}; ReceivedStateDependencyThreadId = {2}",
                            "GetCurrentRequestedValueIsFromDependencyThread",
                            valueManager.LastRequestThreadId,
                            valueManager.ReceivedStateDependencyThreadId));
                }

                // An unrecorded dependency thread counts as not coming from the dependency thread,
                // whatever the last request id is.
                if (!valueManager.ReceivedStateDependencyThreadId.HasValue)
                {
                    return false;
                }

                // For example, a dependency thread id of 7 and a last request id of 7 give true; 7
                // and 9 give false.
                return valueManager.ReceivedStateDependencyThreadId == valueManager.LastRequestThreadId;
            }

            return false;
        }

        public bool SetValueInHost<T>(ParameterValueForHost<T> parameterValueForHost, bool pushOutState = true)
        {
            var parameter = parameterValueForHost.Parameter;
            var valueManager = parameterValueForHost.ValueManager;
            var formattedValue = parameterValueForHost.FormattedValue;
            if (valueManager != null)
            {
                // The second argument is true only when a parameter is given and its policy is
                // AlwaysAccept. pushOutState decides whether the manager pushes the state out now.
                return valueManager.RequestSetState(
                    formattedValue,
                    parameter != null && parameter.PropagationPolicy == SolraLor.Parameters.PropagationPolicy.AlwaysAccept,
                    pushOutState);
            }

            return false;
        }

        public bool SetValueInHost<T>(DeviceParameter parameter, IConMonValueManager valueManager, T formattedValue)
        {
            var parameterValueForHost = new ParameterValueForHost<T>()
            {
                Parameter = parameter,
                ValueManager = valueManager,
                FormattedValue = formattedValue,
            };
            // A single set is pushed out immediately.
            var pushOutState = true;
            return SetValueInHost(parameterValueForHost, pushOutState);
        }

        public bool SetValuesInHost<T>(IEnumerable<ParameterValueForHost<T>> valuesBySlave)
        {
            PriroraAssert.Assert(valuesBySlave != null);
            var setSlaveValues = new List<KeyValuePair<RenraTroDeviceComponent, object>>();
            foreach (var setting in valuesBySlave)
            {
                var valueManager = setting.ValueManager;
                var formattedValue = setting.FormattedValue;
                // Each set is requested without a push. Only successful sets whose manager is a
                // RenraTroDeviceComponent are collected for the batch.
                if (this.SetValueInHost(setting, false))
                {
                    var castToConMonDeviceComponent = valueManager as RenraTroDeviceComponent;
                    if (castToConMonDeviceComponent != null)
                    {
                        setSlaveValues.Add(
                            new KeyValuePair<RenraTroDeviceComponent, object>(
                                castToConMonDeviceComponent,
                                formattedValue));
                    }
                }
            }
            if (setSlaveValues.Any())
            {
                // The entire batch goes to PushOutStates on the first collected component, and its
                // result is the method's result. An empty batch returns false, even when some sets
                // succeeded on managers of another type.
                return setSlaveValues.First().Key.PushOutStates(setSlaveValues);
            }
            return false;
        }
    }
}
