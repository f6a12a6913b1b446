/*
 * Groups eleven LED assigner controls for route points (inputs, output, compressor and gate keys,
 * external inputs, insert sends and returns) and binds each to a route name inside an assigner
 * scope supplied by the caller. The constructor creates the controls and registers them as
 * children. LoadInScope later connects those same instances, so it relies on construction having
 * filled every property.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.FrontPanel.Data
{
  public sealed class RoutePointAvailabilityViewModel : ContainerViewModel, ILoadsInAssignerScope
  {
    public RoutePointAvailabilityViewModel()
    {
      // Each property is assigned inside the call, so the instance a property exposes is the one
      // registered as a child.
      AddChildren(InputA = new LedAssignerControlViewModel(),
                  InputB = new LedAssignerControlViewModel(),
                  DefaultInput = new LedAssignerControlViewModel(),
                  Output = new LedAssignerControlViewModel(),
                  CompressorKey = new LedAssignerControlViewModel(),
                  GateKey = new LedAssignerControlViewModel(),
                  ExternalInputs = new LedAssignerControlViewModel(),
                  InsertASend = new LedAssignerControlViewModel(),
                  InsertBSend = new LedAssignerControlViewModel(),
                  InsertAReturn = new LedAssignerControlViewModel(),
                  InsertBReturn = new LedAssignerControlViewModel());
    }

    public LedAssignerControlViewModel InputA { get; private set; }

    public LedAssignerControlViewModel InputB { get; private set; }

    public LedAssignerControlViewModel DefaultInput { get; private set; }

    public LedAssignerControlViewModel Output { get; private set; }

    public LedAssignerControlViewModel CompressorKey { get; private set; }

    public LedAssignerControlViewModel GateKey { get; private set; }

    public LedAssignerControlViewModel ExternalInputs { get; private set; }

    public LedAssignerControlViewModel InsertASend { get; private set; }

    public LedAssignerControlViewModel InsertAReturn { get; private set; }

    public LedAssignerControlViewModel InsertBSend { get; private set; }

    public LedAssignerControlViewModel InsertBReturn { get; private set; }

    /// <summary>
    /// Each control is a dictionary key, and the keys stay distinct because the constructor makes a
    /// new instance for every property. The string is the name the scope binds that control under,
    /// with a Route prefix that the property names lack.
    /// </summary>
    public void LoadInScope(AssignerScope assignerScope)
    {
      assignerScope.BuildAssignerControls(
        new Dictionary<IBuildsAssignerControl, string>
          {
            { InputA, "RouteInputA" },
            { InputB, "RouteInputB" },
            { DefaultInput, "RouteDefaultInput" },
            { Output, "RouteOutput" },
            { CompressorKey, "RouteCompKey" },
            { GateKey, "RouteGateKey" },
            { ExternalInputs, "RouteExternalInputs" },
            { InsertASend, "RouteInsertASend" },
            { InsertBSend, "RouteInsertBSend" },
            { InsertAReturn, "RouteInsertAReturn" },
            { InsertBReturn, "RouteInsertBReturn" },
          });
    }
  }
}
