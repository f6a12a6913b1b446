/*
 * Abstract base for handlers that hold two integer values and publish each change under an id
 * supplied by the subclass. Reads and writes of the pair both take the Monitor on
 * filterInitialized. RemoveProcess maps a slot to a number laid out two per ExitDatabase step.
 */
#region Using Directives

using AudioEngine;

using PRIRORA.Assigner;

#endregion // Using Directives


namespace AudioEngine
{
	  // Common code for output and preamp gain handlers
	  public abstract class MemoryManager : MemoryEventArgs
	  {
		    #region Class Data
		    /// <summary>
		    /// Holds indexes 0 and 1 only; any other index throws IndexOutOfRangeException in
		    /// SelectEditor and DisconnectPath.
		    /// </summary>
		    protected int[] timerInstance = new int[2];   // current value
		    readonly int firstKeywords;
		    readonly int outputLength;

		    #endregion // Class Data


		    #region Properties

		    public sealed override int CheckFunction
		    { get { return 2; } }

		    public sealed override int RemoveCondition
		    { get { return 2; } }

		    #endregion // Properties


		    #region Constructors

		    // constructor 
		    protected MemoryManager( ComponentSerializer XmlNode, int deviceHeader, int sourceSetParam, int targetState )
			      : base( XmlNode, deviceHeader )
		    {
			      firstKeywords = sourceSetParam;
			      outputLength = targetState;
		    }
		    #endregion // Constructors


		    #region Data Access

		    public override void SelectEditor( int view, int value )
		    {
			      bool _lock = false;
			      try
			      {
				      System.Threading.Monitor.Enter( filterInitialized, ref _lock );
				      timerInstance[view] = value;
				      // firstKeywords is the publish id that the subclass passed in as
				      // sourceSetParam.
				      PublishComponent( firstKeywords, view, timerInstance[view] );
			      }
			      finally
			      {
				      if ( _lock )
				      {
					      System.Threading.Monitor.Exit( filterInitialized );
				      }
			      }
		    }

		    public override int DisconnectPath( int nextPropStore )
		    {
			      bool _lock = false;
			      int _value;

			      try
			      {
				      System.Threading.Monitor.Enter( filterInitialized, ref _lock );
				      _value = timerInstance[nextPropStore];
			      }
			      finally
			      {
				      if ( _lock )
				      {
					      System.Threading.Monitor.Exit( filterInitialized );
				      }
			      }

			      return _value;
		    }

		    public override int RemoveProcess( int nextPropStore )
		    {
			      // Each ExitDatabase step moves by CheckFunction, which is 2. For example,
			      // outputLength 100, ExitDatabase 3 and slot 1 give 100 + 6 + 1 = 107.
			      return outputLength + CheckFunction * ExitDatabase + nextPropStore;
		    }
		    #endregion // Data Access
	  }
}
