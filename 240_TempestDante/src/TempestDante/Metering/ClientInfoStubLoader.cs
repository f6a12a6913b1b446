/*
 * Exports one shared MEF part that, when constructed, passes a fixed static options object to
 * MeterSlots.EditorSerializerRegistryTree.TestStream and exposes the result through InsertPane.
 */
namespace TempestDante.Metering
{
  /// <summary>
  /// This provides auto-export of a ClientInfo object for the MeterAgent.
  /// </summary>
  [System.ComponentModel.Composition.Export]
  [System.ComponentModel.Composition.PartCreationPolicy(
    System.ComponentModel.Composition.CreationPolicy.Shared)]
  internal sealed class ClientInfoStubLoader
  {
    public const short splitTypeId = 1;
    public const short sizeScale = 1;
    /// <summary>
    /// ResourceTreeStubLoader.setCount is one less than this, 8191.
    /// </summary>
    public const int maxSlots = 8192; // 2^13

    /// <summary>
    /// Built once by the static initializer, so every instance passes the same options object.
    /// </summary>
    static readonly MeterSlots.PartitionOptionsRegistryTree options =
      new MeterSlots.PartitionOptionsRegistryTree(splitTypeId, sizeScale,
      maxSlots)
      {
        SignalFormat = MeterSlots.PackageLoaderRegistryTree.Linear,
        LatchOverloads = true
      };

    readonly MeterSlots.ConnectionInfoRegistryTree connectionInfo;

    [System.ComponentModel.Composition.ImportingConstructor]
    private ClientInfoStubLoader()
    {
      // With the Shared creation policy a MEF container creates one instance, so InsertPane
      // returns the same object each time.
      connectionInfo = MeterSlots
        .EditorSerializerRegistryTree.TestStream(options);
    }

    public MeterSlots.ConnectionInfoRegistryTree InsertPane
    {
      get { return connectionInfo; }
    }
  }
}
