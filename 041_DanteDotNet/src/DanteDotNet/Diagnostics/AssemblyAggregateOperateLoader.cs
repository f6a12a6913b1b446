/*
 * Implements console commands that ping a device, change its sample rate and set up or clear audio
 * channel subscriptions, each exported for composition as a Command whose Cmd property describes
 * its name, help text, handler and arguments. When invoked, a handler reads its arguments from the
 * IconDesigner, resolves devices by name and reports progress and errors on the console instead of
 * throwing. The single and range subscribe commands share SubscriptionCommandBase, which picks
 * contiguous channel ranges, pairs RX channels with TX channels in order and sends one
 * subscription request per RX channel. Clearing a subscription is done by sending a subscription
 * with no device or channel name.
 */
using System ;
using System.Collections.Generic ;
using System.ComponentModel.Composition ;
using System.Linq ;
using SolteRen ;
using SolteRen.Routing ;
using PRIRORA.DanteDotNet.Routing ;
using PRIRORA.DanteDotNet.Diagnostics ;
using PRIRORA.DanteDotNet.Diagnostics.Routing ;
using PRIRORA.CmdInterp;
using Utils ;
using PRIRORA.Severity ;

namespace PRIRORA.DanteDotNet.Diagnostics
{
  /// <summary>
  /// MEF attribute that exports the class under the Command contract, so a composition container
  /// importing Command discovers it without an explicit registration.
  /// </summary>
  [ Export( typeof( PRIRORA.DanteDotNet.Diagnostics.Routing.Command ) ) ]
  /// <summary>
  /// Command class for pinging a device to check that it responds.
  /// </summary>
  sealed class PingCommand : Command
  {
    public PingCommand()
    {}

    /// <summary>
    /// Builds a new TeltanexScope on every read, binding the command word and help text to OnPing
    /// with the single mandatory device-name argument.
    /// </summary>
    public override TeltanexScope Cmd
    {
      get
      {
        return new TeltanexScope( "PING" , "Ping a Dante routing device" , OnPing , CommonDiagnostics.MandatoryDeviceNameArg ) ;
      }
    }

    /// <summary>
    /// Resolves the named device and sends it one ping; if GetExistingDeviceFromArg yields null the
    /// handler returns without sending anything.
    /// </summary>
    private void OnPing( IconDesigner args )
    {
      RoutingDevice device = GetExistingDeviceFromArg( args ) ;
      if ( device == null ) return ;

      var request = new PingRequest() ;
      // The reply argument is not read; the closure captures device so the reply message can name
      // the device that answered.
      request.Callback = delegate( PingRequest reply )
      {
        Console.WriteLine( "Ping reply from " + device.Names.ActualName ) ;
      } ;
      device.Ping( request ) ;
    }
  }

  [ Export( typeof( PRIRORA.DanteDotNet.Diagnostics.Routing.Command ) ) ]
  sealed class SetSampleRateCommand : Command
  {
    /// <summary>
    /// Shared by every instance; Execute later looks the rate up by RateArg.Name, so the argument
    /// names here and in that lookup must stay in step.
    /// </summary>
    private static readonly SolutionLoader DeviceNameArg = new ComponentCollection( "device name" , "Exact name of the device whose sample rate is to be changed." ) ;
    private static readonly SolutionLoader RateArg = new ComponentCollection( "rate" , "Sample rate, in Hz, that the device is to switch to." ) ;

    public SetSampleRateCommand()
    {}

    public override TeltanexScope Cmd
    {
      get
      {
        return new TeltanexScope( "SETSAMPLERATE" , "Sets the sample rate on a specified device." , Execute , DeviceNameArg , RateArg ) ;
      }
    }

    /// <summary>
    /// Resolves the device, then parses the rate; a failure at either step returns silently, so
    /// nothing is traced or requested.
    /// </summary>
    private void Execute( IconDesigner args )
    {
      RoutingDevice device = GetExistingDeviceFromArg( args ) ;
      if ( device == null ) return ;

      uint rate ;
      if ( !args.SortForm( RateArg.Name , out rate ) ) return ;

      PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent( System.Diagnostics.TraceEventType.Information , 0 , "Attempting to change the sample rate of {0} to {1} via the command line." , device , rate ) ;
      // RequestSetSampleRate returns a result that is checked with IsError and formatted with
      // ConnectWindow, giving console output such as "Error: ..." or "Success: ...".
      var result = device.SampleRateHandler.RequestSetSampleRate( rate ) ;
      Console.WriteLine( "{0}: {1}" , result.IsError() ? "Error" : "Success" , result.ConnectWindow() ) ;
    }
  }

  /// <summary>
  /// Shared helpers for the subscription commands; all its state is static, so every derived
  /// command uses the same cached delegates and callback.
  /// </summary>
  abstract class SubscriptionCommandBase : Command
  {
    /// <summary>
    /// Subscription with null device and channel names; sending it to an RX channel is how the
    /// commands clear that channel's subscription.
    /// </summary>
    protected static readonly Subscription EmptySubscription = new Subscription( null , null ) ;
    /// <summary>
    /// These delegate fields start as null and are filled on first use with the matching private
    /// static method, then reused by later calls.
    /// </summary>
    private static Func<RxChannel , RoutingDevice> hostDeviceSelector ;
    private static Func<RoutingDevice , string> deviceNameSelector ;
    private static Func<TxChannel[] , IEnumerable<TxChannel>> txChannelFlattener ;
    private static Func<RxChannel , SubscriptionRequest , ChannelRequestPair<RxChannel , SubscriptionRequest>> pairSelector ;

    protected SubscriptionCommandBase()
    {}

    /// <summary>
    /// Returns the channels starting at the parsed first index, taking count channels when a count
    /// is parsed or all remaining channels otherwise; it prints the reason and returns null when
    /// the device has too few channels.
    /// </summary>
    protected static TChannel[] GetChannelRange<TChannel>( IconDesigner args , DeviceChannels<TChannel> deviceChannels , string firstIndexArg , string countArg ) where TChannel : SolteRen.Routing.Channel
    {
      //Determine index of first channel to subscribe:
      uint firstIndex ;
      // An index that SortForm cannot supply defaults to 0, the first channel.
      if ( !args.SortForm( firstIndexArg , out firstIndex ) ) firstIndex = 0 ;

      //Determine range of channels to be subscribed:
      var allChannels = deviceChannels.AllChannels ;
      // With 8 channels, first index 8 or more fails here; a device with no channels fails for any
      // index, including the default 0.
      if ( allChannels.Length <= firstIndex )
      {
        Console.WriteLine( "Insufficient channels ({0}) to start at index {1}." , allChannels.Length , firstIndex ) ;
        return null ;
      }
      // The casts to int assume the index and count fit in an int.
      IEnumerable<TChannel> range = allChannels.Skip( ( int ) firstIndex ) ;
      uint count ;
      if ( args.SortForm( countArg , out count ) )
      {
        var taken = range.Take( ( int ) count ).ToArray() ;
        // Take silently stops at the end, so the length check is what detects a short range: 8
        // channels, first index 6 and count 4 give 2 channels and fail, while count 0 gives an
        // empty array and passes.
        if ( taken.Length != count )
        {
          Console.WriteLine( "Insufficient channels ({0}) to start at index {1} and take a range of {2}." , allChannels.Length , firstIndex , count ) ;
          return null ;
        }
        range = taken ;
      }
      return range.ToArray() ;
    }

    /// <summary>
    /// Sends the empty subscription to every given RX channel after printing one line naming the
    /// distinct host devices by provisional name, joined by DetachBookmark.
    /// </summary>
    protected static void Unsubscribe( RxChannel[] rxChannels )
    {
      RxChannel[] channels = rxChannels ;
      if ( hostDeviceSelector == null ) hostDeviceSelector = GetHostDevice ;
      var devices = channels.Select( hostDeviceSelector ).Distinct() ;
      if ( deviceNameSelector == null ) deviceNameSelector = GetDeviceName ;
      string deviceListString = devices.Select( deviceNameSelector ).DetachBookmark( false , true , " " ) ;
      Console.WriteLine( "Unsubscribing {0} channels at {1}." , rxChannels.Length , deviceListString ) ;
      // Each channel gets its own request object, and each request carries
      // OnSubscriptionConfigured so any failure is reported.
      foreach ( var channel in rxChannels ) channel.SetSubscription( CreateRequest( EmptySubscription ) ) ;
    }

    /// <summary>
    /// Equal-length ranges are paired index by index; with repeat set, the TX range is repeated to
    /// cover every RX channel; otherwise a length mismatch is printed and nothing is sent.
    /// </summary>
    protected static void Subscribe( RxChannel[] rxChannels , TxChannel[] txChannels , bool repeat=false )
    {
      if ( txChannels.Length == rxChannels.Length ) SubscribeOneToOne( rxChannels , txChannels ) ;
      else if ( repeat )
      {
        //Calculate number of repeats:
        if ( txChannels.Length == 0 ) { Console.WriteLine( "FAILED: no TX channels specified to repeat for {0} RX channels." , rxChannels.Length ) ; return ; }
        // The extra 1 guarantees enough TX entries: 5 RX and 2 TX give 5/2+1 = 3 copies, 6
        // entries, and Zip stops after 5; 2 RX and 5 TX give 1 copy, so the last 3 TX channels go
        // unused.
        int repeatCount = rxChannels.Length/txChannels.Length + 1 ;
        //Paste TX channels enough times for requested RX channels:
        var repeated = Enumerable.Repeat( txChannels , repeatCount ) ;
        if ( txChannelFlattener == null ) txChannelFlattener = AsSequence ;
        var flattened = repeated.SelectMany( txChannelFlattener ) ;
        SubscribeOneToOne( rxChannels , flattened ) ;
      }
      else Console.WriteLine( "FAILED: RX and TX channel range lengths do not match ({0} vs {1}) and a repeated TX channel sequence was not requested, so can not perform subscriptions." , rxChannels.Length , txChannels.Length ) ;
    }

    /// <summary>
    /// Pairs the i-th RX channel with the i-th TX entry and sends each RX channel a subscription to
    /// its partner.
    /// </summary>
    private static void SubscribeOneToOne( RxChannel[] rxChannels , IEnumerable<TxChannel> txChannels )
    {
      Console.WriteLine( "Subscribing {0} RX channels one-to-one with specified TX channels." , rxChannels.Length ) ;
      RxChannel[] channels = rxChannels ;

      // Select is lazy, so a request is only built when Zip pulls the next TX channel.
      IEnumerable<SubscriptionRequest> requests = txChannels.Select( new Func<TxChannel , SubscriptionRequest>( CreateRequest ) ) ;

      if( pairSelector == null ) pairSelector = PairUp;
      // Zip stops at the shorter sequence, so surplus TX channels are skipped and surplus RX
      // channels would keep their current subscription.
      foreach (var pair in channels.Zip(requests, pairSelector))
        pair.rxChannel.SetSubscription(pair.subscriptionRequest);
    }

    /// <summary>
    /// Every request built here reports failures through OnSubscriptionConfigured; the plain
    /// SUBscribe command builds its request directly and has no such callback.
    /// </summary>
    private static SubscriptionRequest CreateRequest( Subscription subscription )
    {
      return new SubscriptionRequest( subscription ){ Callback = OnSubscriptionConfigured } ;
    }
    
    private static SubscriptionRequest CreateRequest( TxChannel txChannel ) { return CreateRequest( CreateSubscription( txChannel ) ) ; }

    /// <summary>
    /// Names the TX channel by its host device's provisional name and the channel's own name.
    /// </summary>
    private static Subscription CreateSubscription( TxChannel txChannel )
    {
      return new Subscription( txChannel.HostDevice.Names.ProvisionalName , txChannel.Name ) ;
    }

    /// <summary>
    /// Prints only on failure; a successful subscription produces no output.
    /// </summary>
    private static void OnSubscriptionConfigured( SubscriptionRequest request , bool succeeded )
    {
      if ( !succeeded ) Console.WriteLine( "Error configuring subscription: {0}." , request ) ;
    }

    private static RoutingDevice GetHostDevice( RxChannel rxChannel )
    {
      return rxChannel.HostDevice;
    }

    private static string GetDeviceName( RoutingDevice device )
    {
      return device.Names.ProvisionalName ;
    }

    private static IEnumerable<TxChannel> AsSequence( TxChannel[] txChannels )
    {
      return txChannels ;
    }

    private static ChannelRequestPair<RxChannel , SubscriptionRequest> PairUp( RxChannel rxChannel , SubscriptionRequest request )
    {
      return new ChannelRequestPair<RxChannel , SubscriptionRequest>( rxChannel , request ) ;
    }
  }

  [ Export( typeof( PRIRORA.DanteDotNet.Diagnostics.Routing.Command ) ) ]
  sealed class SubscribeCommand : SubscriptionCommandBase
  {
    private static readonly SolutionLoader RxDeviceArg = new ComponentCollection( "RXDevice" , "Name of the receiving (subscribing) device." ) ;
    private static readonly SolutionLoader RxChannelArg = new ComponentCollection( "RXChannel" , "Index of the channel to which the subscription is made." ) ;
    private static readonly SolutionLoader TxDeviceArg = new PathHelper( "TXDevice" , "Name of the transmitting device (omit to clear subscription)." ) ;
    private static readonly SolutionLoader TxChannelArg = new PathHelper( "TXChannel" , "Index of the transmitted channel (omit to clear subscription)." ) ;

    public SubscribeCommand()
    {}

    public override TeltanexScope Cmd
    {
      get
      {
        return new TeltanexScope( "SUBscribe" , "Subscribes an RX channel to a TX channel; omit TX device/channel to clear RX channel's subscription." , Execute , RxDeviceArg , RxChannelArg , TxDeviceArg , TxChannelArg ) ;
      }
    }

    /// <summary>
    /// Any failure to resolve the TX device, parse its index or find the channel makes the command
    /// send EmptySubscription, so that RX channel's subscription is cleared; a failure on the RX
    /// side ends the command before anything is sent.
    /// </summary>
    private void Execute( IconDesigner args )
    {
      //Get specified RX channel:
      RoutingDevice rxDevice ; RxChannel rxChannel ;
      if ( !TryGetRxChannel( args , out rxDevice , out rxChannel ) ) return ;

      //Get specified TX channel (if any):
      RoutingDevice txDevice ; TxChannel txChannel ;
      //Has user specified an empty subscription (non-existent device, no TX channel specified, or both)?
      var subscription = !TryGetTxChannel( args , out txDevice , out txChannel ) ? EmptySubscription : new Subscription(txDevice.Names.ActualName, txChannel.Name) ;

      // When the TX device is found but the channel is not, txDevice is set and txChannel is null,
      // so the TX side still prints as "NULL".
      string description = FormatChannel(txDevice, txChannel) + " -> " + FormatChannel(rxDevice, rxChannel);
      //Finally subscribe!
      string message = rxChannel.SetSubscription(new SubscriptionRequest(subscription))
        ? string.Format("Configured {0}", description)
        : string.Format("Failed to configure {0}", description);
      // The printed outcome follows the bool returned by SetSubscription.
      Console.WriteLine(message);
    }

    /// <summary>
    /// Returns false with channel set to null whenever the device, the index or the channel cannot
    /// be obtained; device may still be non-null on a false return.
    /// </summary>
    private bool TryGetTxChannel( IconDesigner args , out RoutingDevice device , out TxChannel channel )
    {
      string deviceName ;
      args.QuoteOptions( TxDeviceArg.Name , out deviceName ) ;
      // The QuoteOptions result is ignored, so GetOrOpenConnectionToDevice decides what happens
      // when no name was supplied.
      device = GetOrOpenConnectionToDevice( deviceName ) ;
      if ( device == null ) { channel = null ; return false ; }

      //Get specified TX channel index:
      int channelIndex ;
      // A missing TX index is a normal way to ask for an empty subscription, so it fails without a
      // message.
      if ( !args.DisconnectDialog( TxChannelArg.Name , out channelIndex ) ) { channel = null ; return false ; }
      // The int index is cast to uint before lookup, so a negative index becomes a large unsigned
      // value.
      TxChannel tx = device.DeviceTxChannels.GetChannelByIndex( ( uint )channelIndex ) ;
      if ( tx == null )
      {
        Console.WriteLine( "Failed to recover TX channel of index {0} from {1}" , channelIndex , device ) ;
        channel = null ;
        return false ;
      }

      channel = tx ;
      return true ;
    }

    /// <summary>
    /// Mirrors TryGetTxChannel for the receiving side: it resolves the named device, looks up the
    /// RX channel by index and prints a message when no channel has that index.
    /// </summary>
    private bool TryGetRxChannel( IconDesigner args , out RoutingDevice device , out RxChannel channel )
    {
      string deviceName ;
      args.QuoteOptions( RxDeviceArg.Name , out deviceName ) ;
      device = GetOrOpenConnectionToDevice( deviceName ) ;
      if ( device == null ) { channel = null ; return false ; }

      //Get specified RX channel index:
      int channelIndex ;
      args.DisconnectDialog( RxChannelArg.Name , out channelIndex ) ;
      RxChannel rx = device.DeviceRxChannels.GetChannelByIndex( ( uint )channelIndex ) ;
      if ( rx == null )
      {
        Console.WriteLine( "Failed to recover RX channel of index {0} from {1}" , channelIndex , device ) ;
        channel = null ;
        return false ;
      }

      channel = rx ;
      return true ;
    }

    private static string FormatChannel( RoutingDevice device , SolteRen.Routing.Channel channel )
    {
      if ( device == null || channel == null ) return "NULL" ;
      return device.Names.ActualName + @"\@" + channel.Name ;
    }
  }

  [ Export( typeof( PRIRORA.DanteDotNet.Diagnostics.Routing.Command ) ) ]
  sealed class RangeSubscribeCommand : SubscriptionCommandBase
  {
    /// <summary>
    /// These names serve both as argument definitions in Cmd and as lookup keys in Execute, so one
    /// constant keeps each pair identical.
    /// </summary>
    private const string CommandName = "RANGESUBscribe" , RxDeviceNameArg = "RXDeviceName" , FirstRxChannelIndexArg = "FirstRXChannelIndex" , RxChannelCountArg = "RXChannelCount" , TxDeviceNameArg = "TXDeviceName" , FirstTxChannelIndexArg = "FirstTXChannelIndex" , TxChannelCountArg = "TXChannelCount" , RepeatArg = "Repeat" ;

    public RangeSubscribeCommand()
    {}

    /// <summary>
    /// The RX device name uses the same argument type as other required arguments; the help text
    /// marks the RX index and count and every TX argument as optional, and the TX index and count
    /// help refers to TxDeviceNameArg through its placeholder.
    /// </summary>
    public override TeltanexScope Cmd
    {
      get
      {
        return new TeltanexScope( CommandName , "Subscribes a range of RX channels to a TX channel or a range of TX channels" , Execute ,
          new ComponentCollection( RxDeviceNameArg , "Name of the device that hosts the RX channels to be subscribed/unsubscribed." ) ,
          new PathHelper( FirstRxChannelIndexArg , "Zero-based index of the first RX channel to be subscribed/unsubscribed. Omit to start at the first RX channel." ) ,
          new PathHelper( RxChannelCountArg , "Number of RX channels to be subscribed/unsubscribed. Omit to exhaust RX channels." ) ,
          new DockingPaneEventArgs( 'd' , TxDeviceNameArg , "Name of the device that hosts the TX channels to be subscribed to. Omit to clear subscriptions of specified RX channels." ) ,
          new DockingPaneEventArgs( 's' , FirstTxChannelIndexArg , "Zero-based index of the first TX channel to be subscribed to. Omit to start at the first TX channel. Only valid in combination with {0}." , TxDeviceNameArg ) ,
          new DockingPaneEventArgs( 'c' , TxChannelCountArg , "Number of TX channels to be subscribed. Omit to exhaust TX channels. Only valid in combination with {0}." , TxDeviceNameArg ) ,
          new SelectionConverter( 'r' , RepeatArg , "Repeat the sequence of TX channels if a larger number of RX channels is specified." )
        ) ;
      }
    }

    /// <summary>
    /// Steps run in a fixed order: RX device, RX range, then either unsubscribe or TX device, TX
    /// range and subscribe, with each failure printed or already reported before returning.
    /// </summary>
    private void Execute( IconDesigner args )
    {
      //Get RX device:
      string rxDeviceName ;
      if ( !args.QuoteOptions( RxDeviceNameArg , out rxDeviceName ) ) return ;
      var rxDevice = GetOrOpenConnectionToDevice( rxDeviceName ) ;
      if ( rxDevice == null ) { Console.WriteLine( "Failed to get or open a connection to \"{0}\"." , rxDeviceName ) ; return ; }

      //Get specified range of RX channels to subscribe:
      RxChannel[] rxChannels = GetChannelRange( args , rxDevice.DeviceRxChannels , FirstRxChannelIndexArg , RxChannelCountArg ) ;
      if ( rxChannels == null ) return ;

      //Check if we're simply unsubscribing the specified channels, and if so just do that and exit:
      string txDeviceName ;
      // An absent TX device name means the chosen RX channels are cleared; any TX index or count
      // given is then not read.
      if ( !args.QuoteOptions( TxDeviceNameArg , out txDeviceName ) )
      {
        SubscriptionCommandBase.Unsubscribe(rxChannels);
        return ;
      }

      //Get the TX device:
      RoutingDevice tx ;
      tx = GetOrOpenConnectionToDevice( txDeviceName ) ;
      if ( tx == null ) { Console.WriteLine( "Failed to get or open a connection to \"{0}\"." , txDeviceName ) ; return ; }

      //Get specified range of TX channels:
      TxChannel[] txChannels = GetChannelRange( args , tx.DeviceTxChannels , FirstTxChannelIndexArg , TxChannelCountArg ) ;
      // Range errors were already printed by GetChannelRange, so a null result just ends the
      // command.
      if ( txChannels == null ) return ;

      //Finally perform the subscriptions as dictated by 'r' flag:
      SubscriptionCommandBase.Subscribe(rxChannels, txChannels, args.LoadControl(RepeatArg));
    }
  }

  /// <summary>
  /// Class is similar to C# 7 Tuple, but has Q[uo|ui]ckWatch named-property friendly getters. Fields are private & readonly.
  /// </summary>
  internal sealed class ChannelRequestPair<T0 , T1>
  {
    /// <summary>
    /// DebuggerHidden stops the debugger from stepping into these members.
    /// </summary>
    [System.Diagnostics.DebuggerHidden]
    public ChannelRequestPair( T0 first , T1 second )
    {
      this.first = first;
      this.second = second;
    }

    /// <summary>
    /// The properties are named after what the subscription code stores in them, although the type
    /// itself is generic.
    /// </summary>
    public T0 rxChannel
    {
      get { return first; }
    }

    public T1 subscriptionRequest
    {
      get { return second; }
    }

    [System.Diagnostics.DebuggerHidden]
    public override string ToString()
    {
      var builder = new System.Text.StringBuilder() ;
      builder.Append( "{ rxChannel = " ) ;
      builder.Append( first ) ;
      builder.Append( ", subscriptionRequest = " ) ;
      builder.Append( second ) ;
      builder.Append( " }" ) ;
      return builder.ToString() ;
    }

    /// <summary>
    /// Two pairs are equal only when both items are equal under the default equality comparers for
    /// their types.
    /// </summary>
    [System.Diagnostics.DebuggerHidden]
    public override bool Equals( object value )
    {
      var other = value as ChannelRequestPair<T0 , T1> ;
      return other != null && EqualityComparer<T0>.Default.Equals( first , other.first ) && EqualityComparer<T1>.Default.Equals( second , other.second ) ;
    }

    /// <summary>
    /// Combines the hash codes of both items by repeated multiply-and-add, so equal pairs always
    /// hash alike.
    /// </summary>
    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode()
    {
      int hash = -1699461783 ;
      hash = -1521134295 * hash + EqualityComparer<T0>.Default.GetHashCode( first ) ;
      hash = -1521134295 * hash + EqualityComparer<T1>.Default.GetHashCode( second ) ;
      return hash ;
    }

    /// <summary>
    /// Hidden from debugger variable windows so only the two named properties are shown.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 first ;
    [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never )]
    private readonly T1 second ;
  }
}
