using System.ComponentModel.Composition;
using System.Diagnostics.CodeContracts;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;
using PRIRORA.DanteBulkIO;

// ReSharper disable once BaseListTypeInacessible
namespace LiveAudioServer
{
  /// <summary>
  /// A manager for MADI port connection settings on the Live Dante Expansion
  /// </summary>
  [Export(typeof(IProvidesDanteExpansionMadiResources))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class DanteExpansionMadiPortRangeController : IProvidesDanteExpansionMadiResources
  {
    /// <summary>
    /// A collection of MADI port range indexes
    /// </summary>
    private static readonly int[] indices = AudioEngine.DanteMadiConnectorIndices.ToArray();

    /// <summary>
    /// The MADI IO range
    /// </summary>
    private readonly MadiIoRange madiIoRange;

    /// <summary>
    /// Initializes a new instance of the <see cref="DanteExpansionMadiPortRangeController"/> class
    /// </summary>
    /// <param name="sourceController">
    /// The console sample-rate status
    /// </param>
    [ImportingConstructor]
    private DanteExpansionMadiPortRangeController(ConsoleSampleRateStatus sourceController)
    {
      // All Dante MADI connector indices share one range, tied to the console sample rate.
      this.madiIoRange = new MadiIoRange(indices, sourceController);
    }

    #region Implementation of IProvidesDanteExpansionMadiResources

    /// <summary>
    /// Gets the MADI IO provider
    /// </summary>
    /// <value>
    /// The MADI IO provider
    /// </value>
    public MadiIoRange MadiIoRange => this.madiIoRange;

    /// <summary>
    /// Gets the MADI connector
    /// </summary>
    /// <value>
    /// The MADI connector
    /// </value>
    public MadiConnector MadiConnector => this.madiIoRange.MadiConnectors.FirstOrDefault();

    /// <summary>
    /// Gets the Dante sample-rate status
    /// </summary>
    public SampleRateStatus DanteSampleRateStatus => AudioEngine.Instance.DanteSampleRatePushHandler;

    /// <summary>
    /// Gets a provider of source converter controls
    /// </summary>
    public IControlsSrc SrcController => AudioEngine.Instance.DanteBrooklynSrcController;

    #endregion
  }
}
