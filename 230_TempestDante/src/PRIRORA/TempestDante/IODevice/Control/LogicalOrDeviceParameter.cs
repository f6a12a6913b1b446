/*
 * A read-only boolean whose value is the logical OR of the formatted values of every registered
 * switch parameter. It is recomputed whenever one of them reports an update, and an empty list
 * yields false. Host writes are refused both by CanSetValueInHost and by SetValueInHost.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.TempestDante.IODevice.Control
{
    public sealed class LogicalOrDeviceParameter : BoolDeviceParameter
    {
        private readonly List<BoolDeviceParameter<bool>> m_CachedSwitchParameters = new List<BoolDeviceParameter<bool>>();

        public LogicalOrDeviceParameter(ParameterContext context) : base(context)
        {
            Name = context.Name;
        }

        public override bool CanSetValueInHost
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// A switch registered twice is listed and subscribed twice, which triggers two refreshes
        /// per update but does not change the OR result; the refresh runs after the lock is
        /// released.
        /// </summary>
        public void RegisterSwitchParameters(params BoolDeviceParameter<bool>[] parameters)
        {
            lock (m_CachedSwitchParameters)
            {
                m_CachedSwitchParameters.AddRange(parameters);
                foreach (BoolDeviceParameter<bool> parameter in parameters)
                {
                    parameter.ValueUpdated += OnSwitchValueUpdated;
                }
            }

            RefreshValue();
        }

        private void OnSwitchValueUpdated(object sender, ParameterValueEventArgs<bool> e)
        {
            RefreshValue();
        }

        public override bool GetCurrentNativeValue(out bool nativeValue)
        {
            lock (m_CachedSwitchParameters)
            {
                // The list is locked here as in registration, so it is not enumerated while being
                // added to; for example, switches false, true, false give true.
                nativeValue = m_CachedSwitchParameters.Any(parameter => parameter.FormattedValue);
            }
            return true;
        }

        protected override bool SetValueInHost(bool formattedValue)
        {
            return false;
        }
    }
}
