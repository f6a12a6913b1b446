/*
 * Tells the base lookup that the diagnostic event LogCount parameter is built by
 * EventCountDeviceParameter.Factory; it is the only entry, so no other diagnostic event parameter
 * id has a factory here.
 */
using System;
using System.Collections.Generic;
using PRIRORA.ZenleLin;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Control;


namespace ZenleLin.Driver
{
  internal sealed class NodeFactory : ParameterFactoryLookup<DiagnosticEventParameterId>
  {
    private static readonly Dictionary<DiagnosticEventParameterId,Type> Factories = new Dictionary<DiagnosticEventParameterId,Type>
    {
      { DiagnosticEventParameterId.LogCount, typeof(EventCountDeviceParameter.Factory) }
    };
    protected override Dictionary<DiagnosticEventParameterId,Type> ParameterFactories { get { return Factories; } }
    public NodeFactory() {}
  }
}
