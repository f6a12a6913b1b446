using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
// ReSharper disable CheckNamespace

namespace LiveAudioServer
{
  /// <summary> Creates the names of the MADI port network domains. </summary>
  static class MadiPortDomainNames
  {
    /// <summary>
    /// Creates the domain name functions for the input and output domains of the given MADI port.
    /// </summary>
    public static void CreateDomainNames(MainDspCorePrimaryMadiPortDriver port)
    {
      // The assigner arguments are read once and shared by every input and output name function of
      // this port.
      AssignerRegularity regularity;
      int firstArgument;
      int secondArgument;

      // A null port creates no functions.
      if (port == null)
        return;
      port.GetAssignerFunctionArguments(out regularity, out firstArgument, out secondArgument);

      // Create  Names for the domains that appear in the given MADI Port's input domains list.
      CreateDomainNameFunctions(port.MadiPortNetDomains.NumberedInputDomains,
                          number => new FunctionId("Input Name " + number, regularity, firstArgument, secondArgument));
      // Create  Names for the domains that appear in the given MADI Port's output domains list.
      CreateDomainNameFunctions(port.MadiPortNetDomains.NumberedOutputDomains,
                          number => new FunctionId("Output Name " + number, regularity, firstArgument, secondArgument));
    }

    private static void CreateDomainNameFunctions(IEnumerable<Domain> domains,
                                            Func<int, FunctionId> functionIdFactory)
    {
      // Domains are numbered from 1 in list order, so the third input domain gets "Input Name 3"
      // and the label "3".
      foreach (var entry in domains.Select((domain, index) => new { domain, number = index + 1 }))
      {
        FunctionId functionId = functionIdFactory(entry.number);
        // The function is not stored here; the constructor is expected to register it.
        new DomainNameFunction(functionId, entry.number.ToString(CultureInfo.InvariantCulture))
        {
          Domain = entry.domain,
          IsUserConfigurable = IsConfigurableByUser(functionId)
        };
      }
    }

    /// <summary>
    /// Family and transceiver or rig names are not user configurable; every other regularity is.
    /// </summary>
    private static bool IsConfigurableByUser(this FunctionId functionId)
    {
      switch (functionId.Regularity)
      {
        case AssignerRegularity.Families: return false;
        case AssignerRegularity.TransceiversOrRigs: return false;
      }
      return true;
    }

    [Export(typeof(IControlsMadiPorts))]
    private class MadiPortDomainNamesController : IControlsMadiPorts
    {
      void IControlsMadiPorts.ProcessPort(MainDspCorePrimaryMadiPortDriver port)
      {
        CreateDomainNames(port);
      }
    }
  }
}
