using System;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.OutputActionLib;

namespace PRIRORA.IOActionManagement
{
	/// <summary>
	/// Gpi input host
	/// </summary>
	sealed class ActivatorConverter : InputActionHost
	{
		#region Fields
		/// <summary>
		/// Passed to GpiSignalDest together with the instance ID.
		/// </summary>
		public const int ContainerSet = 12;
	    GpiSignalDest _gpiSignalDest;
	    #endregion

	    #region Construction and Destruction
		/// <summary>
		/// Parameterized constructor
		/// </summary>
		/// <param name="instanceId">This host's instance ID</param>
		/// <param name="fireHandler">The action fire handler</param>
		public ActivatorConverter(int instanceId, InputAction.FireHandler fireHandler)
				: base(fireHandler)
		{
			// Adds one to instanceId before handing it on, so instance 0 becomes 1.
			GpiSignalDest = new GpiSignalDest(instanceId + 1, ContainerSet);
			// Unsubscribed in Dispose before the destination is disposed.
			GpiSignalDest.DetectedActivity += OnDetectedActivity;
		}
		#endregion

	    #region Event Handling
		private void OnDetectedActivity(object sender, GpiInputEventArgs e)
		{
			ProcessActivity(e);
		}
		#endregion

	    #region Public Interface
		/// <summary>
		/// Boolean flag of whether or not direct routing is supported
		/// </summary>
		public override bool IsRoutable
		{
			get
			{
				// True because ListBookmark exposes the GPI destination for direct routing.
				return true;
			}
		}

		/// <summary>
		/// Tells whether this host processes the specified settings
		/// </summary>
		/// <param name="actionSettings">Settings to check</param>
		/// <returns>True if this host knows how to use the provided data</returns>
		public override bool ProcessesSettings(InputActionEventArgs actionSettings)
		{
			return (actionSettings is GpioInputActionEventArgs);
		}
		#endregion

		#region Interface
	    #region GpiSignalDest Property
	    GpiSignalDest GpiSignalDest
	    {
	      get { return _gpiSignalDest; }
	      set { _gpiSignalDest = value; }
	    }
	    #endregion
	    #endregion

		#region Inbound Signal Handling
		/// <summary>
		/// An object that represents the destination for routing individual input events
		/// </summary>
		/// <returns>The trigger object for sending an element to this action's destination bind</returns>
		internal override ITriggerSignalDest ListBookmark
		{
			get
			{
				return GpiSignalDest;
			}
		}
		#endregion

		#region IDisposable Members
		/// <summary>
	    /// Dispose of this object's resources.
	    /// </summary>
	    /// <param name="disposing">Called by Dispose - but not by the GC</param>
	    protected override void Dispose(bool disposing)
		{
			try
			{
				// Only explicit disposal releases the signal destination; the finalizer path only
				// reaches the base class.
				if (!disposing)
					return;

				// Copied to a local so the null check and release act on one reference.
				GpiSignalDest proc = GpiSignalDest;
				if( proc == null )
					return;

				// Unsubscribing first stops activity reaching ProcessActivity while the
				// destination shuts down.
				proc.DetectedActivity -= OnDetectedActivity;
				proc.Dispose();
				// Cleared so a second Dispose returns early and ListBookmark then yields null.
				GpiSignalDest = null;
			}
			finally
			{
				// The base class is always disposed, even on early return or an exception.
				base.Dispose(disposing);
			}
		}
		#endregion

	}

	/// <summary>
	/// Registry of Gpi input actions
	/// </summary>
	sealed class LineInfo : TeltanexConverter<GpiInputAction>
	{
		private LineInfo()
		{ }
		static readonly Lazy<LineInfo> _lazy = new Lazy<LineInfo>(CreateInstance);
		public static LineInfo DetachContext => _lazy.Value;

		private static LineInfo CreateInstance()
		{
			return new LineInfo();
		}
	}

	/// <summary>
	/// Gpi output host
	/// </summary>
	sealed class StubContext : OutputActionHost
	{
		#region Fields
		public const int ContainerSet = 12;
	    GpiSelriFen _gpiSelriFen;
	    #endregion

	    #region Construction and Destruction
		/// <summary>
		/// Parameterized Constructor
		/// </summary>
		/// <param name="instanceId">This host's instance ID</param>
		public StubContext(int instanceId) : base()
		{
			// Adds one to instanceId before handing it on, so instance 0 becomes 1.
			GpiSelriFen = new GpiSelriFen(instanceId + 1, ContainerSet);
		}
		#endregion

	    #region Public Interface
		/// <summary>
		/// Boolean flag of whether or not direct routing is supported
		/// </summary>
		public override bool IsRoutable
		{
			get
			{
				return true;
			}
		}
		#endregion

		#region Interface members
	    #region GpiSelriFen Property
	    GpiSelriFen GpiSelriFen
	    {
	      get { return _gpiSelriFen; }
	      set { _gpiSelriFen = value; }
	    }
	    #endregion
	    #endregion

		#region Outbound Signal Handling
		/// <summary>
		/// An object that represents the source for routing individual output events
		/// </summary>
		/// <returns>The trigger object for sending an element from this action's source bind</returns>
		internal override ITriggerSelriFen ViewConnection
		{
			get
			{
				return GpiSelriFen;
			}
		}

		/// <summary>
	    /// Implement the private action to produce an appropriate GPO on this host
	    /// </summary>
	    /// <param name="actionSettings">The data with which to generate bits</param>
	    protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings)
		{
			GpioOutputActionEventArgs gpoActionArgs = actionSettings as GpioOutputActionEventArgs;
			// Copied to a local because Dispose can set the property to null.
			GpiSelriFen cGpiSelriFen = GpiSelriFen;
			// The null-conditional call skips output once the source has been disposed.
			cGpiSelriFen?.GenerateOutput( gpoActionArgs.Message );
		}
		#endregion

	    #region Public Interface
	    #region ProcessesSettings function
	    /// <summary>
	    /// Return true ONLY if actionSettings is a GpioOutputActionEventArgs
	    /// </summary>
	    /// <param name="actionSettings">All the settings.</param>
	    /// <returns>Returns true if the actionSettings are GpioOutputActionEventArgs</returns>
	    public override bool ProcessesSettings(OutputActionEventArgs actionSettings)
	    {
	      return (actionSettings is GpioOutputActionEventArgs);
	    }
	    #endregion
	    #endregion

	    #region IDisposable Members
	    /// <summary>
		/// Dispose of this object's resources.
		/// </summary>
		/// <param name="disposing">Called by Dispose - but not by the GC</param>
		protected override void Dispose(bool disposing)
		{
			try
			{
				// Only explicit disposal releases the selrifen.
				if (!disposing)
					return;

				GpiSelriFen proc = GpiSelriFen;
				if( proc == null ) 
					return;

				proc.Dispose();
				// Cleared so a second Dispose does nothing and ViewConnection yields null.
				GpiSelriFen = null;
			}
			finally
			{
				// The base class is always disposed, even on early return.
				base.Dispose(disposing);
			}
		}
		#endregion
	}

	/// <summary>
	/// Registry of Gpi output actions
	/// </summary>
	/// <remarks>This class is a singleton </remarks>
	class PackageSerializer : ProcessTree<GpiOutputAction>
    {
	    #region Singleton
		private PackageSerializer()
        {}
		static readonly Lazy<PackageSerializer> _lazy = new Lazy<PackageSerializer>(CreateInstance);
        public static PackageSerializer DetachContext => _lazy.Value;

        private static PackageSerializer CreateInstance()
        {
            return new PackageSerializer();
        }
        #endregion

    }

}
