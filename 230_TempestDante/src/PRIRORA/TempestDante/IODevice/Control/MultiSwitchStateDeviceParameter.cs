/*
 * A pulse macro that, when fired, asks every registered switch parameter to move to one target
 * state. The target is false unless the constructor is given true. Switches are registered in bulk
 * and can only be removed all at once.
 */
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.TempestDante.IODevice.Control
{
    [ParameterType(typeof(PulseParameter))]
    public sealed class MultiSwitchStateDeviceParameter : MacroDeviceParameter
    {
        #region Fields

        private readonly bool m_TargetSwitchState;
        private readonly List<BoolDeviceParameter<bool>> m_CachedSwitchParameters = new List<BoolDeviceParameter<bool>>();

        #endregion

        #region Constructor

        public MultiSwitchStateDeviceParameter(ParameterContext context, bool targetSwitchState = false) : base(context)
        {
            m_TargetSwitchState = targetSwitchState;
            Name = context.Name;
        }

        #endregion

        #region De/Registration of slave switches

        public void RegisterSwitchParameters(params BoolDeviceParameter<bool>[] parameters)
        {
            lock (m_CachedSwitchParameters)
            {
                // Duplicates are kept, so a switch registered twice receives the request twice per
                // firing.
                m_CachedSwitchParameters.AddRange(parameters);
            }
        }

        public void DeregisterAllSwitchParameters()
        {
            lock (m_CachedSwitchParameters)
            {
                m_CachedSwitchParameters.Clear();
            }
        }

        #endregion

        #region Set Methods

        protected override void Fire()
        {
            lock (m_CachedSwitchParameters)
            {
                // The lock is held across all requests, so registration and deregistration wait
                // until every switch has been asked; each RequestSet result is ignored.
                foreach (BoolDeviceParameter<bool> slaveSwitch in m_CachedSwitchParameters)
                {
                    slaveSwitch.RequestSet(m_TargetSwitchState);
                }
            }
        }
        #endregion
    }
}
