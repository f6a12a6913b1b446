/*
 * Maps the GPI input's only parameter id, State, to the generic switch parameter factory, so an
 * input channel exposes its state as a switch parameter.
 */
using System;
using System.Collections.Generic;

using PRIRORA.IODevice.Control;
using PRIRORA.MadiBridge;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.MadiBridge.Driver
{
    /// <summary>
    /// GpiInputParameterFactoryLookup
    /// </summary>
    internal sealed class GpiInputParameterFactoryLookup : ParameterFactoryLookup<GpiInputParameterId>
    {
        public GpiInputParameterFactoryLookup()
        {
        }

        /// <summary>
        /// Unlike the output lookup, this map has no owner-name or local-ownership entries, so no
        /// ownership parameters are created for inputs.
        /// </summary>
        private static readonly Dictionary<GpiInputParameterId, Type> parameterFactories
            = new Dictionary<GpiInputParameterId, Type>
            {
                { GpiInputParameterId.State, typeof( SwitchParameterFactory ) },
            };

        protected override Dictionary<GpiInputParameterId, Type> ParameterFactories
        {
            get
            {
                return parameterFactories;
            }
        }
    }
}
