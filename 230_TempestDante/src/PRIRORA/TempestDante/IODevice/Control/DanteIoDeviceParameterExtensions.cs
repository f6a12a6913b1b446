/*
 * Sets every given parameter to PropagationPolicy.AlwaysAccept in one pass. An empty sequence
 * changes nothing, and a null sequence throws when the foreach starts.
 */
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice.Control
{
    public static class DanteIoDeviceParameterExtensions
    {
        public static void ConfigureStatePropagationPolicy(this IEnumerable<DeviceParameter> parameters)
        {
            foreach (var parameter in parameters)
                parameter.PropagationPolicy = PropagationPolicy.AlwaysAccept;
        }
    }
}
