/*
 * Declares the routing engine's stage contracts as interfaces and small enums, with no
 * implementation. Several interfaces build on one another: FormSetServerLayout extends
 * PaneSettingsServerLayout<int>, and IconAttributeServerLayout and ViewProviderServerLayout
 * combine it with other layouts. ViewProviderServerLayout ties its two type parameters together
 * through generic constraints. Most operations return a RoutingEngine Result.
 */
namespace PRIRORA.RoutingEngine {

using PRIRORA.SolraLor;

public interface ActionTokenServerLayout {
 PRIRORA.SolraLor.ILabelsFormat HidePackage { get; }
 int ToggleActivity();
 event System.EventHandler<ComponentDesignerServerLayout> idHandle;
}

public interface ActivatorCollectionServerLayout {
 PRIRORA.SolraLor.CommunicationsProtocol UncheckMethod { get; }
 /// <summary>
 /// The two overloads differ only in their second argument: one takes an SolraLor Address, the other a
 /// ContextStackServerLayout.
 /// </summary>
 bool GenerateDockingPane(TreeNodeHelperServerLayout nextPropStore, PRIRORA.SolraLor.Address syncObjectCache);
 /// <summary>
 /// The Address form and the ContextStackServerLayout form have different method names, so callers
 /// pick one by name, not by argument type.
 /// </summary>
 bool DisableWindow(TreeNodeHelperServerLayout nextPropStore, ContextStackServerLayout syncObjectCache);
}

/// <summary>
/// Value 0 (nextPropStore) is what an unassigned field of this enum holds.
/// </summary>
public enum AssemblyInvokerServerLayout {
 nextPropStore = 0, syncObjectCache = 1
}

public interface ClientStreamServerLayout {
 PRIRORA.SolraLor.Signals PrintStub { get; }
 bool DisconnectAspect { get; }

 /// <summary>
 /// Every operation takes a DeviceTypeServerLayout first, then a mix of stream, selection, view and
 /// scope arguments.
 /// </summary>
 PRIRORA.RoutingEngine.Result SortReference(DeviceTypeServerLayout nextPropStore, PRIRORA.RoutingEngine.Streams.InternalStream syncObjectCache);
 PRIRORA.RoutingEngine.Result CleanAddin(DeviceTypeServerLayout nextPropStore, SelectionTokenServerLayout syncObjectCache, SymbolScopeServerLayout activeManager);
 PRIRORA.RoutingEngine.Result AttachNode(DeviceTypeServerLayout nextPropStore, ViewInvokerServerLayout syncObjectCache, SymbolScopeServerLayout activeManager);
 PRIRORA.RoutingEngine.Result InsertSymbol(DeviceTypeServerLayout nextPropStore, SelectionTokenServerLayout syncObjectCache, ViewInvokerServerLayout activeManager);
 PRIRORA.RoutingEngine.Result CheckMenuItem(DeviceTypeServerLayout nextPropStore, ViewInvokerServerLayout syncObjectCache, ViewInvokerServerLayout activeManager);
}

/// <summary>
/// Each named member except zero is a distinct power of two, so members combine with bitwise OR;
/// for example, syncObjectCache | wrapperDisposed gives 5, and nextPropStore (0) means no flag is
/// set.
/// </summary>
[System.Flags]
public enum CommandSetServerLayout  {
 nextPropStore = 0, syncObjectCache = 1, activeManager = 2, wrapperDisposed = 4, firstName = 8, filterInitialized = 16
}

public interface ContextStackServerLayout {
 DialogSerializerServerLayout Tx { get; }


}

public enum DeviceTypeServerLayout {
 nextPropStore = 0, syncObjectCache = 1
}

/// <summary>
/// Index comes from PaneSettingsServerLayout&lt;int&gt;, so implementers expose an int index as
/// well as these two properties.
/// </summary>
public interface FormSetServerLayout : PaneSettingsServerLayout<int> {
 string JoinEditor { get; }
 PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint DisableDevice { get; }


}

/// <summary>
/// The type parameter must derive from EventArgs and is the argument type of the event.
/// </summary>
public interface IconAttributeServerLayout<nextPropStore>: TextFileDesignerServerLayout, FormSetServerLayout, PaneSettingsServerLayout<int> where nextPropStore : System.EventArgs {
 event System.EventHandler<nextPropStore> pathCacheAndsyncObjectCache;
}

public enum OutlineStreamServerLayout {
 nextPropStore = 0, syncObjectCache = 1
}

/// <summary>
/// The out modifier makes this covariant for reference type arguments, since Index is only read.
/// </summary>
public interface PaneSettingsServerLayout<out nextPropStore> {
 nextPropStore Index { get; }

}

/// <summary>
/// ListFile can be replaced, while Rx is read-only; ContextStackServerLayout supplies the matching
/// Tx.
/// </summary>
public interface RegistryServerLayout {
 ContextStackServerLayout ListFile { get; set; }

 DialogSerializerServerLayout Rx { get; }

}

public interface TemplateListServerLayout {
 PRIRORA.Severity.SeverityTraceSource nextPropStore { get; }
 ServerFactoryServerLayout QuoteReference { get; }
 PRIRORA.SolraLor.NetManager UncheckMethod { get; }
 ReferenceConverterServerLayout GenerateDockingPane { get; }
 CommandConverterServerLayout DisableWindow { get; }
 VectorProviderServerLayout ExitActivator { get; }

}

/// <summary>
/// The first type parameter must be an IconAttributeServerLayout over the second, which must be
/// EventArgs implementing ISpecifiesInputActionData.
/// </summary>
public interface ViewProviderServerLayout<nextPropStore, syncObjectCache>: PathLayoutServerLayout, FormSetServerLayout, PaneSettingsServerLayout<int> where nextPropStore : IconAttributeServerLayout<syncObjectCache> where syncObjectCache : System.EventArgs, PRIRORA.NetworkTypes.InputActionLib.ISpecifiesInputActionData {
 TreeNodeConverterServerLayout<nextPropStore, syncObjectCache> SourceSummer { get; }

}

/// <summary>
/// Each of the three operations takes a Route and reports a Result.
/// </summary>
public interface ViewServiceServerLayout {
  PRIRORA.SolraLor.HostID SearchPartition { get; }
  PRIRORA.RoutingEngine.Result DeployIcon(PRIRORA.RoutingEngine.Route nextPropStore);
  PRIRORA.RoutingEngine.Result PrintStub(PRIRORA.RoutingEngine.Route nextPropStore);
  PRIRORA.RoutingEngine.Result DisconnectAspect(PRIRORA.RoutingEngine.Route nextPropStore);
}
}
