using System;
using PRIRORA.AudioEngineLib;

namespace PRIRORA.AudioEngineLib
{
	
    /// <summary>
    /// A process block that feeds a single input route to a meter.
	/// </summary>
	public class SampleMeter : MeteredProcessBlock
	{
        private const int SampleMeterMessageCode = 200;
        private const int StandardMessageFlags = 128;
        private const int InputAssignMessageCode = 202;
        private const int InputAssignCheckCode = 203;

        ///<summary>
        /// The input route of the meter.
        ///</summary>
        private int _inputRoute;

		///<summary>
		/// Constructor
		///</summary>
		public SampleMeter(ISendsToConnections connections, int meterNum) 
            : base(connections, meterNum, new MeterID(0, meterNum)) 
		{
			// Constructing the meter starts it on the silence route, the same state that Allocate
			// and Free restore.
			Init();
		}

        /// <summary>
        /// Used by eBlocks and WE
        /// </summary>
        public override void Init()
        {
			_inputRoute = FixedRoutes.SILENCE;
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Called by connection actions, to make the list of messages to be
        /// sent over each connection
        /// </summary>
        /// <param name="connectionsForResend">The connections to send the messages to</param>
        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
            // The lock keeps the number and route in this message consistent with a concurrent
            // SetInputRoute.
            lock (m_lock) 
            {
			    TxMessage msg = TxMessage.Allocate(SampleMeterMessageCode, StandardMessageFlags); 
				msg.AddInt( Num );
				// Only one route is stored, so the input index passed to the route methods is
				// ignored.
				msg.AddInt( _inputRoute );
                connectionsForResend.SendMessage(msg, false);
            }
        }

        #region Inputs / Outputs

        /// <summary>
        /// No outputs.
        /// </summary>
        public override int NumOutputs
        {
            get { return 0; }
        }

        /// <summary>
        /// One input.
        /// </summary>
        public override int NumInputs
        {
            get { return 1; }
        }
        #endregion Inputs / Outputs

        #region Interface operations (pass to sub-block)
        //-------------------------------------------------------------------
		
		/// <summary>
		/// Called by other System classes
		/// </summary>
		/// <param name="input">Index of the input</param>
		/// <param name="route">Index of the route to assign</param>
		public override void SetInputRoute( int input, int route ) 
        {
            lock (m_lock) 
            {
				_inputRoute = route;
    			// Sent while still holding the lock, so route changes reach the DSP in the order
    			// they were stored.
    			SendIntMessage( InputAssignMessageCode, _inputRoute );
            }
        }
        
        /// <summary>
        /// Called by other System classes
        /// </summary>
        /// <param name="input">Index of the input</param>
        /// <returns>The assigned route</returns>
        public override int GetInputRoute( int input ) 
        {
            int retval;
            lock (m_lock) 
            {
                retval = _inputRoute;
            }
            return retval;
        }

        //-------------------------------------------------------------------
        #endregion Interface operations (pass to sub-block)

		//-------------------------------------------------------------------
		/// <summary>
        /// check
        /// </summary>
        /// <param name="connection">The connection to check</param>
        /// <returns>True if the input route matches</returns>
		public override bool Check( Connection connection )
		{
			// Compares the route held here with the connection's state under its own check code,
			// which differs from the assign code.
			return CheckInt( connection, InputAssignCheckCode, "sample meter input route", _inputRoute);
		}
	}
}
