/*
 * Exposes a port-domain set's numbered input and output domains as recorder I/O, serving the
 * arrays it takes at construction both as enumerations and by bounds-checked index, alongside the
 * audio sub-host.
 */
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RehearseMode;
using System.Collections.Generic;

namespace DanteBulkIO {
  internal sealed class ControlInvoker : HardwareObject, IProvidesRecorderIO {
    private readonly Domain[] inputDomains;
    private readonly Domain[] outputDomains;

    /// <summary>
    /// Both arrays are read once here, so Inputs, Outputs and the index lookups all reflect this
    /// snapshot.
    /// </summary>
    public ControlInvoker (MadiPortNetDomains portDomains) {
      inputDomains = portDomains.NumberedInputDomains;
      outputDomains = portDomains.NumberedOutputDomains;
    }

    public SubHost AudioSubHost {
      get {
        return SubHostLookup.Instance.GetSubHost (SubHostID.Audio);
      }
    }

    public IEnumerable<Domain> Inputs {
      get { return inputDomains; }
    }

    public IEnumerable<Domain> Outputs {
      get { return outputDomains; }
    }

    /// <summary>
    /// An index at or past the array length yields null instead of throwing, and ushort rules out
    /// negative indices.
    /// </summary>
    Domain IProvidesRecorderIO.GetInput (ushort index) {
      return (inputDomains.Length <= index) ? null : inputDomains [index];
    }

    Domain IProvidesRecorderIO.GetOutput (ushort index) {
      return (outputDomains.Length <= index) ? null : outputDomains[index];
    }
  }
}
