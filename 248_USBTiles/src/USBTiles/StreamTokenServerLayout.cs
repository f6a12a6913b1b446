/*
 * Singleton that holds the tile test mode and a list of registered DomainServerLayout tiles. An
 * EventAssignerControl named TileTestModeMonitor raises DisplayChanged, and HideEmulator turns its
 * enum value into a mode. Setting EditPlugin turns the emulator on for any mode except Test_None
 * and copies the mode to every tile. Test_Noise starts a 2000 ms periodic timer, and SplitPane
 * then cycles all tiles through Red, DarkOrange and YellowGreen. Every other mode stops the timer.
 */
using System.Collections.Generic;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
namespace USBTiles
{
  public class StreamTokenServerLayout : Singleton<StreamTokenServerLayout>
  {

    #region Fields

    private TileTestModeType firstWrapperAndsyncObjectCache;
    private readonly Timer containerHeaderAndsyncObjectCache;
    private readonly List<DomainServerLayout> previousUserDataAndsyncObjectCache = new List<DomainServerLayout>();
    private LedColourType addressHeaderAndsyncObjectCache = LedColourType.Red;
    #endregion
    #region Constructors

    public StreamTokenServerLayout()
    {
      containerHeaderAndsyncObjectCache = new Timer( SplitPane );
      // Due time and period of -1 keep the timer stopped until Test_Noise starts it.
      containerHeaderAndsyncObjectCache.Change( -1, -1 );
      var aeca = new EventAssignerControl("TileTestModeMonitor", AssignerRegularity.HighMedium, 0, 0);
      aeca.DisplayChanged += HideEmulator;
    }
    #endregion

    #region Destructors

    ~StreamTokenServerLayout()
    {
      if (containerHeaderAndsyncObjectCache != null)
      {
        containerHeaderAndsyncObjectCache.Dispose();
      }
    }
    #endregion

    #region Methods

    public void FormatProcess()
    {

    }
    public void SelectNetwork( DomainServerLayout nextPropStore )
    {
      lock (previousUserDataAndsyncObjectCache)
      {
        // A tile that is already registered is ignored. A new tile is given the current mode
        // before it is added.
        if (previousUserDataAndsyncObjectCache.Contains( nextPropStore ))
          return;
        nextPropStore.DeletePackage = EditPlugin;
        previousUserDataAndsyncObjectCache.Add( nextPropStore );
      }
    }
    private void HideEmulator(object nextPropStore, ValueEventArgs syncObjectCache)
    {
      // Events that do not carry a TileTestModeType are ignored.
      var etveTile = syncObjectCache as EnumValueEventArgs<TileTestModeType>;
      if (etveTile != null)
      {
        EditPlugin = etveTile.EnumValue;
      }
    }
    public TileTestModeType EditPlugin
    {
      get
      {
        return firstWrapperAndsyncObjectCache;
      }
        set
        {
          firstWrapperAndsyncObjectCache = value;
          if (value == TileTestModeType.Test_None)
          {
            ConditionStackServerLayout.Instance.DeleteEmulator(false);
          }
          else
          {
            ConditionStackServerLayout.Instance.DeleteEmulator(true);
          }
          // Walks the list directly, without the copy SplitPane makes.
          foreach (var e in previousUserDataAndsyncObjectCache)
          {
            e.DeletePackage = value;
          }
          if (value == TileTestModeType.Test_Noise)
          {
            // Starts the cycle again at Red and sends it at once. SplitPane then moves the colour
            // to DarkOrange before the first timer tick.
            addressHeaderAndsyncObjectCache = LedColourType.Red;
            SplitPane(null);
            AddAssembly();
          }
          else
          {
            // Every mode other than Test_Noise stops the colour cycle, and the tiles keep the last
            // colour sent.
            ConnectAssistant();
          }
        }
    }
  
    private void AddAssembly()
    {
      // The first tick comes after 2000 ms and then every 2000 ms.
      containerHeaderAndsyncObjectCache.Change( 2000, 2000 );
    }
    private void ConnectAssistant()
    {
      containerHeaderAndsyncObjectCache.Change( -1, -1 );
    }
    private void SplitPane( object nextPropStore )
    {
      List<DomainServerLayout> tiles;
      // The list is copied under the lock so tiles can register while colours are being sent.
      lock (previousUserDataAndsyncObjectCache)
        tiles = new List<DomainServerLayout>( previousUserDataAndsyncObjectCache );
      foreach (var dimmableControl in tiles)
      {
        dimmableControl.ReduceConnection( addressHeaderAndsyncObjectCache );
      }
      // The colour is sent first and then moved on: Red to DarkOrange, DarkOrange to YellowGreen,
      // YellowGreen to Red. Any other colour stays as it is.
      switch (addressHeaderAndsyncObjectCache)
      {
        case LedColourType.Red:
          addressHeaderAndsyncObjectCache = LedColourType.DarkOrange;
          break;
        case LedColourType.DarkOrange:
          addressHeaderAndsyncObjectCache = LedColourType.YellowGreen;
          break;
        case LedColourType.YellowGreen:
          addressHeaderAndsyncObjectCache = LedColourType.Red;
          break;
      }
    }
    #endregion
  }
}
