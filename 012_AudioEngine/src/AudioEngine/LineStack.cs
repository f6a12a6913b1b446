/*
 * Keeps one AutoMix member's routing and group settings and passes them on in numbered messages.
 * It holds six input-route slots and six autoFader slots, where -1 marks an empty autoFader slot.
 * It also holds a group, a weight, an isSlave flag and a read-write mode. Each setter updates its
 * field and publishes it under an even id from 7302 to 7312, SortOptions saves the same values
 * under the next odd id, and AttachAddin resends everything in one 7300 message. Every setter and
 * AttachAddin hold the Monitor on filterInitialized, so a single change cannot interleave with a
 * full resend from this object.
 */
#region Using Directives

using AudioEngine;

using PRIRORA.Assigner;
using System.Collections.Generic;

using PRIRORA.UtilsLib;

#endregion // Using Directives


namespace AudioEngine
{
	  // AutoMix member
	  public class LineStack : AssemblyTree
	  {
		    #region Class Data

		    /// <summary>
		    /// The numeric values matter, because CopyNode publishes (int)lockCache and SortOptions
		    /// saves it, so 0, 1 and 2 are the values passed on.
		    /// </summary>
		    public enum MethodScope : int
		    {
			      nextPropStore = 0,
			      syncObjectCache = 1,
			      activeManager = 2
		    };

		    public const int valuesCollection = 6;
		    public const int childUrl = 0;
		    public const int sessionHandle = 1;
		    /// <summary>
		    /// AttachMemory and IncreaseActivator both translate between this sentinel and null, so
		    /// an explicit token of -1 reads back as null.
		    /// </summary>
		    private const int childUri = -1;      // value to indicate that a Gate should not be used

		    /// <summary>
		    /// Both arrays have valuesCollection entries, so any view or deviceId outside 0 to 5
		    /// throws IndexOutOfRangeException in the accessors below.
		    /// </summary>
		    int[] timerInstance = new int[valuesCollection];
		    int[] previousWrapper = new int[valuesCollection];
		    int activeColor;
		    float reasonEnabled;
		    bool firstAddress;
		    MethodScope lockCache;

		    #endregion // Class Data


		    #region Constructors

		    // Setup Group membership Service Connection
		    public LineStack( ComponentSerializer XmlNode, int deviceHeader )
			      : base( XmlNode, deviceHeader, UncheckView( deviceHeader ) )
		    {
			      CheckProject();
		    }

		    /// <summary>
		    /// Static because it runs in the base constructor initializer, before the instance
		    /// exists. It builds two ContextScope entries, 32 and 33, both for the same
		    /// deviceHeader.
		    /// </summary>
		    static List<ContextScope> UncheckView( int deviceHeader )
		    {
			      ContextScope[] atUuids = new ContextScope[2];
			      atUuids[0] = new ContextScope( 32, deviceHeader );
			      atUuids[1] = new ContextScope( 33, deviceHeader );
			      return new List<ContextScope>( atUuids );
		    }

		    /// <summary>
		    /// Sealed, so the constructor's call cannot reach a derived override. It sets the
		    /// fields directly and publishes nothing.
		    /// </summary>
		    public sealed override void CheckProject()
		    {
			      // Set default group memberships
			      for ( int i = 0; i < valuesCollection; i++ )
			      {
				        timerInstance[i] = ResourceQueue.syncObjectCache;
				        previousWrapper[i] = childUri;
			      }

			      activeColor = 0;  // group mastership
			      reasonEnabled = (float)0.0;
			      firstAddress = false;
			      lockCache = MethodScope.nextPropStore;
		    }

		    public override void AttachAddin( ComponentSerializer XmlNode )
		    {
			      bool _lock = false;
			      try
			      {
				        // Enter sets _lock only once the lock is taken, so the finally block exits
				        // only a Monitor that this call actually holds.
				        System.Threading.Monitor.Enter( filterInitialized, ref _lock );

				        ImageHelper pcf = ImageHelper.PrintStub( 7300, 128 );

				        // The order of these writes defines the message layout: ExitDatabase,
				        // firstName, six routes, six autoFaders, group, weight, flag and mode.
				        // Reordering them changes what the receiver reads. The autoFaders go out
				        // raw, so an empty slot is sent as -1.
				        pcf.ExitActivator( ExitDatabase );

				        // Process wrapper
				        pcf.UncheckMethod( firstName );

				        // Load gate connectivity
				        foreach ( int timerActivator in timerInstance )
					          pcf.ExitActivator( timerActivator );

				        // Load Auto Fader connectivity
				        foreach ( int formatColor in previousWrapper )
					          pcf.ExitActivator( formatColor );

				        // Group
				        pcf.ExitActivator( activeColor );

				        // Weight
				        pcf.NavigateDialog( reasonEnabled );

				        // Permitted to become master
				        pcf.UncheckMethod( firstAddress );

				        // Read-Write
				        pcf.ExitActivator( (int)lockCache );

				        // Save...
				        XmlNode.RemoveResource( pcf, false );
			      }
			      finally
			      {
				        if ( _lock )
				        {
					          System.Threading.Monitor.Exit( filterInitialized );
				        }
			      }
		    }

		    /// <summary>
		    /// Reports 0 and 6 through these two overrides. RemoveCondition tracks
		    /// valuesCollection, so resizing the arrays changes it too.
		    /// </summary>
		    public override int CheckFunction
		    { get { return 0; } }

		    public override int RemoveCondition
		    { get { return valuesCollection; } }

		    #endregion // Constructors


		    #region Data Access

		    public override int DisconnectPath( int view )
		    {
			      return (timerInstance[view]);
		    }


		    public override void SelectEditor( int view, int value )
		    {
			      bool _lock = false;

			      try
			      {
				        System.Threading.Monitor.Enter( filterInitialized, ref _lock );

						// PublishComponent receives id 7302, the slot index and the stored route.
						// SortOptions saves the same slot under 7303.
						timerInstance[view] = value;
				        PublishComponent( 7302, view, timerInstance[view] );
			      }
			      finally
			      {
				        if ( _lock )
				        {
					          System.Threading.Monitor.Exit( filterInitialized );
				        }
			      }
		    }


		    public void AttachMemory( int deviceId, int? idToken )
		    {
			      bool _lock = false;

			      try
			      {
				        System.Threading.Monitor.Enter( filterInitialized, ref _lock );

						// A null token is stored as -1, so AttachMemory(2, null) puts -1 in slot 2
						// and publishes 7304 with 2 and -1.
						previousWrapper[deviceId] = (idToken == null) ? childUri : (int)idToken;
				        PublishComponent( 7304, deviceId, previousWrapper[deviceId] );
			      }
			      finally
			      {
				        if ( _lock )
				        {
					          System.Threading.Monitor.Exit( filterInitialized );
				        }
			      }
		    }


		    public int? IncreaseActivator( int processDevice )
		    {
			      int? iToken;

			      bool _lock = false;

			      try
			      {
				        System.Threading.Monitor.Enter( filterInitialized, ref _lock );

				        // This is the reverse mapping: a slot holding -1 returns null and any
				        // other value is returned as is, so slot 2 holding 5 gives 5.
				        iToken = (previousWrapper[processDevice] != childUri) ? previousWrapper[processDevice] : (int?)null;
			      }
			      finally
			      {
				        if ( _lock )
				        {
					          System.Threading.Monitor.Exit( filterInitialized );
				        }
			      }

			      return iToken;
		    }

		    #endregion // Data Access


		    #region Properties

		    public int DetachGroup
		    {
			      get { return activeColor; }
			      set
			      {
				        bool _lock = false;
				        try
				        {
					          System.Threading.Monitor.Enter( filterInitialized, ref _lock );
					          activeColor = value;
					          // Int properties publish through ClearStore with their own id, here
					          // 7306. CopyNode casts its enum to int for the same call.
					          ClearStore( 7306, activeColor );
				        }
				        finally
				        {
					          if ( _lock )
					          {
						            System.Threading.Monitor.Exit( filterInitialized );
					          }
				        }
			      }
		    }

		    public float ExtractComponent
		    {
			      get { return reasonEnabled; }
			      set
			      {
				        bool _lock = false;
				        try
				        {
					          System.Threading.Monitor.Enter( filterInitialized, ref _lock );
					          reasonEnabled = value;
					          CheckCondition( 7308, reasonEnabled );
				        }
				        finally
				        {
					          if ( _lock )
					          {
						            System.Threading.Monitor.Exit( filterInitialized );
					          }
				        }
			      }
		    }

		    public bool ShowDeployment
		    {
			      get { return firstAddress; }
			      set
			      {
				        bool _lock = false;
				        try
				        {
					          System.Threading.Monitor.Enter( filterInitialized, ref _lock );
					          firstAddress = value;
					          OpenToolbox( 7310, firstAddress );
				        }
				        finally
				        {
					          if ( _lock )
					          {
						            System.Threading.Monitor.Exit( filterInitialized );
					          }
				        }
			      }
		    }

		    public MethodScope CopyNode
		    {
			      get { return lockCache; }
			      set
			      {
				        bool _lock = false;
				        try
				        {
					          System.Threading.Monitor.Enter( filterInitialized, ref _lock );
					          lockCache = value;
					          ClearStore( 7312, (int)lockCache );
				        }
				        finally
				        {
					          if ( _lock )
					          {
						            System.Threading.Monitor.Exit( filterInitialized );
					          }
				        }
			      }
		    }

		    #endregion // Properties


		    #region Load/Save

		    public override bool SortOptions( FormSite XmlNode )
		    {
			      // Each call sits on the left of && ok, so it runs even after an earlier failure,
			      // and ok ends true only if every write succeeded.
			      bool ok = RebuildTemplate( XmlNode, 7307, "AutoMix member group", activeColor );
			      ok = (CopyCommand( XmlNode, 7309, "AutoMix member weight", reasonEnabled ) && ok);
			      ok = (JoinLine( XmlNode, 7311, "AutoMix member isSlave", firstAddress ) && ok);
			      ok = (RebuildTemplate( XmlNode, 7313, "AutoMix member readWrite", (int)lockCache ) && ok);

			      for ( int i = 0; i < valuesCollection; i++ )
			      {
				        // The labels carry the slot index, so slot 3 is saved as AutoMix member
				        // inputRoute 3 under 7303 and as AutoMix member autoFader 3 under 7305.
				        ok = (RebuildTemplate( XmlNode, 7303, "AutoMix member inputRoute " + i, timerInstance[i] ) && ok);
				        ok = (RebuildTemplate( XmlNode, 7305, "AutoMix member autoFader " + i, previousWrapper[i] ) && ok);
			      }
			      return ok;
		    }

		    #endregion
	  }
}
