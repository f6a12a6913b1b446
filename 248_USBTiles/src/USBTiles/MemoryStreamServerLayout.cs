/*
 * A control that links a real-valued parameter to a peer StreamStackServerLayout through a law
 * built in Prepare. Display maps incoming real values to an integer position and pushes it to the
 * peer with DisposeWindow. ClearGroup maps a position back to a real value and sends it.
 * FormatForm and ProcessDisconnection track touch. A disconnect while touched sets uriAvailable,
 * which blocks ClearGroup. Releasing the touch then starts a 500 ms one-shot timer. When it fires,
 * SortEditor lifts the block and replays the last displayed value. Prepare also feeds every
 * wrapped LineLoader and passes the prepare arguments to AssistantServerLayout.
 */
using System.Collections.Generic;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.DisplayUtils.Laws;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
namespace USBTiles
{
  public class MemoryStreamServerLayout : AssignerControl
  {
    #region Static fields

    /// <summary>
    /// Delay in milliseconds between a touch release and the SortEditor replay.
    /// </summary>
    private const int firstTimer = 500;
    #endregion

    #region Fields

    private readonly StreamStackServerLayout firstCategory;
    private readonly string nextPropStore;
    private readonly object currentMessage = new object();
    private readonly List<DialogSettingsServerLayout> currentOptions = new List<DialogSettingsServerLayout>();
    private readonly List<FunctionInvokerServerLayout> firstPropStore;
    private readonly ValueDisplayStringGenerator optionsID;
    /// <summary>
    /// Created with only a callback, so it does not fire until Change is called.
    /// </summary>
    private Timer addressToken;
    private ILaw containerLength;
    /// <summary>
    /// TravelMin from the last real prepare. ViewMemory returns it when there is no law. It keeps
    /// its old value after a prepare that is not real.
    /// </summary>
    private double activeMessage;
    private RealPrepareEventArgs outputToken;
    private RealValueEventArgs reasonDisposed;
    /// <summary>
    /// While true, ClearGroup sends nothing. It is set by a disconnect during touch and cleared by
    /// SortEditor.
    /// </summary>
    private bool uriAvailable;
    /// <summary>
    /// Current touch state as last given to FormatForm.
    /// </summary>
    private bool currentCategory;
    /// <summary>
    /// Marks a pending replay. SortEditor acts only if this is still true when the timer fires.
    /// </summary>
    private bool outputMap;
    #endregion

    #region Constructors

    public MemoryStreamServerLayout( string nextPropStore, AssignerRegularity syncObjectCache, int activeManager, int wrapperDisposed, StreamStackServerLayout firstName, List<LineLoaderServerLayout> filterInitialized = null, List<FunctionInvokerServerLayout> timerInstance = null ) : base( nextPropStore, syncObjectCache, activeManager, wrapperDisposed )
    {
      if (filterInitialized != null)
      {
        foreach (var addin in filterInitialized)
        {
          // Each LineLoader is wrapped once here, and Prepare feeds every wrapper.
          currentOptions.Add( new DialogSettingsServerLayout( addin, DialogSettingsServerLayout.WindowSettingsServerLayout.nextPropStore ) );
        }
      }
      firstCategory = firstName;
      // Registers this control with the peer, so firstName must not be null.
      firstCategory.ChangeGroup = this;
      firstPropStore = timerInstance;
      optionsID = new ValueDisplayStringGenerator( this );
      addressToken = new Timer(SortEditor);
    }
    #endregion

    #region Static properties

    private static readonly LedValueEventArgs messageEnabled = LedValueEventArgs.On;
    #endregion
    #region Destructors

    ~MemoryStreamServerLayout()
    {
      if (addressToken != null)
      {
        addressToken.Dispose();
        addressToken = null;
      }
    }
    #endregion

    #region Methods

    public override void Prepare( PrepareEventArgs e )
    {
      if (currentOptions != null)
      {
        foreach (var registerBuilder in currentOptions)
        {
          registerBuilder.EditStream( e );
          // Each wrapper gets the prepare arguments first and then LedValueEventArgs.On.
          registerBuilder.AttachToolbox( messageEnabled );
        }
      }
      // Cleared so that a timer replay arriving after re-preparation does nothing, because Display
      // returns at once on null.
      reasonDisposed = null;
      var enumOutput = e as RealPrepareEventArgs;
      if (enumOutput != null)
      {
        // The arguments are cloned only when they differ from the stored snapshot. Display
        // forwards this snapshot to AssistantServerLayout.
        if (!enumOutput.Equals( outputToken ))
        {
          outputToken = (RealPrepareEventArgs)e.Clone();
        }
        // A new law is built on every real prepare. Only real prepare arguments get a law, and any
        // other kind clears both the law and the snapshot.
        containerLength = LawBuilder.MakeMeALaw( e, StreamStackServerLayout.firstName, StreamStackServerLayout.wrapperDisposed, 0.25, false, null );
        activeMessage = enumOutput.TravelMin;
      }
      else
      {
        containerLength = null;
        outputToken = null;
      }
      if (e.InputValid != InputValidity.Valid)
      {
        // Invalid input moves the peer back to position 0.
        firstCategory.DisposeWindow( 0 );
      }
      if (firstPropStore != null)
      {
        foreach (var userSetting in firstPropStore)
        {
          Singleton<AssistantServerLayout>.Instance.ExitProcess(userSetting, e);
        }
      }
    }
    private double ViewMemory( double nextPropStore )
    {
      // Without a law, every position maps to the stored TravelMin.
      return (containerLength != null
       ? containerLength.ControlToFunction( nextPropStore )
       : activeMessage);
    }
    public void ClearGroup( int nextPropStore )
    {
      // Blocked between a disconnect during touch and the end of the release delay.
      if (uriAvailable)
        return;
      Send( new RealValueEventArgs( ViewMemory( nextPropStore ) ) );
    }
    private double EnableSymbol( double nextPropStore )
    {
      // Without a law, every value maps to StreamStackServerLayout.wrapperDisposed.
      return containerLength != null ? containerLength.FunctionToControl( nextPropStore ) : StreamStackServerLayout.wrapperDisposed;
    }
    public override void Display( ValueEventArgs e )
    {
      // The lock keeps Display calls from callers and from the timer thread one at a time.
      lock(currentMessage)
      {
        var rve = e as RealValueEventArgs;
        if (rve == null)
          return;
        reasonDisposed = rve;
        // The cast to int truncates toward zero, for example 12.9 gives position 12 and -0.5 gives
        // 0.
        firstCategory.DisposeWindow( (int)EnableSymbol( rve.RealValue ) );
        if (firstPropStore != null)
        {
          // Both values are copied to locals and checked for null before being forwarded. The
          // forwarding is skipped until a real prepare has stored a snapshot.
          var ctve = outputToken;
          var cdve = reasonDisposed;
          if (ctve != null && cdve != null)
          {
            foreach (var userSetting in firstPropStore)
            {
              Singleton<AssistantServerLayout>.Instance.DisconnectBitmap( userSetting, optionsID, cdve, ctve, currentCategory );
            }
          }
        }
      }
    }
    protected override void ProcessDisconnection()
    {
      // A disconnect has effect only while touched: it sends TouchOff and blocks outgoing values.
      if (currentCategory)
      {
        Send( TouchValueEventArgs.TouchOff );
        uriAvailable = true;
      }
    }
    public void FormatForm( bool nextPropStore )
    {
      currentCategory = nextPropStore;
      Send( currentCategory ? TouchValueEventArgs.TouchOn : TouchValueEventArgs.TouchOff );
      // A new touch while blocked cancels any pending replay. A release while blocked schedules
      // one replay after 500 ms, and the period -1 means it does not repeat.
      if (uriAvailable)
      {
        if (nextPropStore)
        {
          outputMap = false;
          addressToken.Change( -1, -1 );
        }
        else
        {
          outputMap = true;
          addressToken.Change( firstTimer, -1 );
        }
      }
    }
    /// <summary>
    /// Runs on a thread-pool thread. If a later touch cleared outputMap, it does nothing. Otherwise
    /// it lifts the block and shows the last received value again.
    /// </summary>
    private void SortEditor( object nextPropStore )
    {
      if (outputMap)
      {
        outputMap = false;
        uriAvailable = false;
        Display( reasonDisposed );
      }
    }
    #endregion
  }
}
