/*
 * Adapts a MadiPortNetDomains object for recorder IO: the constructor takes its numbered input and
 * output domain arrays, the properties return them, and the index lookups read them with a bounds
 * check. The audio sub-host comes from a shared lookup. DomainSettings is a base whose Dante
 * virtual tie-lines address is unsupported.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RehearseMode;

namespace DanteBulkIO
{
    internal sealed class ToolboxService : HardwareObject, IProvidesRecorderIO, IDisposable
    {
        private readonly Domain[] _inputs;
        private readonly Domain[] _outputs;

        public ToolboxService(MadiPortNetDomains netDomains)
        {
            _inputs = netDomains.NumberedInputDomains;
            _outputs = netDomains.NumberedOutputDomains;
        }

        public SubHost AudioSubHost
        {
            get
            {
                // Not cached, so each get queries the singleton lookup again.
                return SubHostLookup.Instance.GetSubHost(SubHostID.MadiBuilin);
            }
        }

        #region IProvidesRecorderIO Members

        public IEnumerable<Domain> Inputs
        {
            get
            {
                return _inputs;
            }
        }

        public IEnumerable<Domain> Outputs
        {
            get
            {
                return _outputs;
            }
        }

        Domain IProvidesRecorderIO.GetInput(ushort index)
        {
            // Any index at or past the length gives null instead of throwing; ushort is never
            // negative, so no lower check is needed.
            if (_inputs.Length <= index)
                return null;
            else
                return _inputs[index];
        }

        Domain IProvidesRecorderIO.GetOutput(ushort index)
        {
            // Same bounds rule as GetInput, on the output array.
            if (_outputs.Length <= index)
                return null;
            else
                return _outputs[index];
        }

        #endregion
    }

    internal abstract class DomainSettings : IProvidesDanteVirtualTieLinesAddress
    {
        Address IProvidesDanteVirtualTieLinesAddress.DanteVirtualTieLinesAddress
        {
            // Reading this address through the interface always throws.
            get { throw new System.NotSupportedException(); }
        }
    }
}
