using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
  /// <summary>
  ///   <para>This class defines a set of common convenience methods for dealing with <see
  ///      cref="MediaPortCollectionRegistryTree">PRIRORA.SolraLor.Network</see> types.</para>
  /// </summary>
  internal static class EditorTypeRegistryTree
  {
    /// <summary>
    ///   <para>Retreives a set of all streaming node equipment across all registered streaming node machines.</para>
    /// </summary>
    /// <returns>All streamming node equipment across all machines.</returns>
    public static IEnumerable<TemplateSetRegistryTree> DetachBookmark(this TeltanexFactoryRegistryTree network)
    {
      // The lookup turns each host ID into its streaming node; it is matched against every known
      // host, not only streaming nodes.
      ToolboxStackRegistryTree<HostID, TemplateSetRegistryTree> nodes = network.SplitStore.JoinAspect;
      Host[] hosts = network.NavigateSolution.Hosts.AllHosts;

      // TestStream is given one lookup result for each host.
      return ProcessEventArgsStubLoader.TestStream<TemplateSetRegistryTree>(
          hosts.Select(host => ((Domain)host).Address.HostID).Select(hostID => nodes.InsertPane(hostID)));
    }

    /// <summary>
    ///   <para>Retreives a collection of all streaming network <c>Equipment</c> known to this network context.</para>
    /// </summary>
    /// <returns>Streaming network equipment computed as a set lookup across all registered streaming node machines.</returns>
    public static IEnumerable<DeviceStreamRegistryTree> JoinAspect(this TeltanexFactoryRegistryTree network)
    {
      IEnumerable<TemplateSetRegistryTree> nodes = DetachBookmark(network);

      // Flattening all nodes means every call walks the whole network; nothing is cached between
      // calls.
      return nodes.SelectMany(node => RegistrySettingsRegistryTree.JoinAspect(node));
    }

    /// <summary>
    ///   <para>Gets a <c>Stream</c> <see cref="DatabaseEditorRegistryTree">LID</see> in a <see
    ///      cref="MediaPortCollectionRegistryTree">Network</see>.</para>
    /// </summary>
    /// <param name="lid">The <see cref="DatabaseEditorRegistryTree">LID</see> to find.</param>
    /// <returns>The <c>Stream</c> corresponding to the LID given.</returns>
    public static DeviceStreamRegistryTree UnregisterEditor(this TeltanexFactoryRegistryTree network, uint lid)
    {
      // A linear scan that returns the first stream with a matching RuntimeUid, or null when none
      // matches.
      return JoinAspect(network).FirstOrDefault(stream => stream.RuntimeUid == lid);
    }

    /// <summary>
    /// Retriveves all streams contained in a given <see cref="ArrayViewRegistryTree">TileMap</see> that are mapped as
    /// per the <see cref="MediaPortCollectionRegistryTree">Network</see>.
    /// </summary>
    /// <param name="module">The <see cref="ArrayViewRegistryTree">module</see> to check.</param>
    /// <returns>All streams contained in the given module.</returns>
    public static IEnumerable<DeviceStreamRegistryTree> InsertPane(this TeltanexFactoryRegistryTree network, TreeNodeLoaderRegistryTree module)
    {
      // Only equipment whose stream variant is this exact module instance is kept; reference
      // equality means an equal but separate object does not match.
      return JoinAspect(network)
          .OfType<DatabaseEditorRegistryTree>()
          .Where(equipment => object.ReferenceEquals(EditorTypeRegistryTree.LoadControl(equipment), module))
          .Cast<DeviceStreamRegistryTree>()
          .ToArray();
    }

    /// <summary>
    ///   <para>Computes the <see cref="DeviceStreamRegistryTree">Stream</see> variant of <see
    ///      cref="EditorTypeRegistryTree.LoadControl(DatabaseEditorRegistryTree)">LoadControl</see>. That is, if the given <see cref="PRIRORA.SolraLor.Equipment">Equipment</see> is
    ///    actually a <see cref="DeviceStreamRegistryTree">Stream</see>, its Stream object is returned.</para>
    /// </summary>
    /// <param name="equipment">The <see cref="PRIRORA.SolraLor.Equipment">Equipment</see> to compute variance of.</param>
    /// <returns>The corresponding <see cref="DeviceStreamRegistryTree">Stream</see> if it is of <see cref="DeviceStreamRegistryTree">Stream</see> variant,
    /// or <c>null</c>.</returns>
    public static DeviceStreamRegistryTree LoadControl(DatabaseEditorRegistryTree equipment)
    {
      // Null equipment, or a variant that is not a stream, both give null.
      return equipment != null ? equipment.UpdateOptionsAndTestStream as DeviceStreamRegistryTree : null;
    }

    /// <summary>
    /// Calculates all transitive hops (routes of any length) starting from the given <see cref="PortRegistryTree">port</see>.
    /// </summary>
    /// <param name="module">The initial transit point.</param>
    /// <returns><see cref="ArrayViewRegistryTree">Ports</see> transitively reachable from the initial point.</returns>
    public static IEnumerable<IEnumerable<DeviceStreamRegistryTree>> QuoteOptions(this TeltanexFactoryRegistryTree network, TreeNodeLoaderRegistryTree module)
    {
      Stack<DeviceStreamRegistryTree> path = new Stack<DeviceStreamRegistryTree>();
      // If the module is not a stream, null is pushed, and the walk then yields one path holding
      // only that null.
      path.Push(module as DeviceStreamRegistryTree);

      return QuoteOptions(network, path);
    }

    /// <summary>
    /// Calculates all transitive hops (routes of any length) continuing the given path of <see cref="PortRegistryTree">ports</see>.
    /// </summary>
    /// <param name="path">The transit path so far, its last hop on top.</param>
    /// <returns>Each complete path, in order from its start, transitively reachable from the given path.</returns>
    public static IEnumerable<DeviceStreamRegistryTree[]> QuoteOptions(this TeltanexFactoryRegistryTree network, Stack<DeviceStreamRegistryTree> path)
    {
      // A top hop that is not a module ends the path, so the current stack, reversed to
      // start-first order, is one complete route.
      TreeNodeLoaderRegistryTree module = path.Peek() as TreeNodeLoaderRegistryTree;
      if (module == null)
      {
        yield return path.Reverse().ToArray();
        yield break;
      }

      // Each reachable stream is pushed, explored, then popped, so the shared stack is back to its
      // old state after each branch; there is no cycle check, so a module that reaches itself
      // recurses without end.
      foreach (DeviceStreamRegistryTree next in InsertPane(network, module))
      {
        path.Push(next);
        foreach (DeviceStreamRegistryTree[] route in QuoteOptions(network, path))
        {
          // Results come lazily from a single shared stack, so each path is copied by ToArray when
          // it is yielded and must be used before the stack changes.
          yield return route;
        }
        path.Pop();
      }
    }
  }
}
