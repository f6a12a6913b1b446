using System;
using PRIRORA.TalbeVik;

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Base class for stereo process blocks. Because ALL stereo process
    /// blocks have a single parameter (2 input routes). This class 
    /// implements that parameter & the routing functions.
    /// </summary>
    public abstract class StereoProcessBlock : ProcessBlock
    {
        /// <summary>
        /// The message code sent when an input route is assigned
        /// </summary>
        private readonly int _setRouteMessageCode;

        /// <summary>
        /// This is the base number for indicating the outputs of a stereoblock
        /// is changes according to the index, and the StartSlot
        /// </summary>
        private readonly int _outputStartSlot;

        /// <summary>
        /// m_inputRoute -- inputroute for the stereoblock is kept in m_InputRoute[index];
        /// </summary>
		protected int[]		m_inputRoute	= new int[ 2 ];     // Input Route Assignments

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connections">Connections</param>
        /// <param name="num">Number of this process block</param>
        /// <param name="setRouteMessageCode">The message sent when an input route is assigned</param>
        /// <param name="outputStartSlot">The first output slot of this kind of block</param>
        protected StereoProcessBlock(ISendsToConnections connections, int num, int setRouteMessageCode, int outputStartSlot)
            : base(connections, num)
        {
            // Each derived block type supplies its own route message code and output slot base, so
            // blocks of different types never share slots.
            _setRouteMessageCode           = setRouteMessageCode;
            _outputStartSlot            = outputStartSlot;
        }
        #endregion Constructor



        #region IProcessBlock implementation (position 4 & above)

        /// <summary>
        /// return number of outputs, always 2
        /// </summary>
        public sealed override int NumOutputs
        {
            get { return 2; }
        }

        //-------------------------------------------------------------------
        /// <summary>
        ///  return number of inputs, always 2
        /// </summary>
        public sealed override int NumInputs 
        { 
            get { return 2; }
        }
        #endregion IProcessBlock implementation (position 4 & above)
        
        #region Interface operations (pass to sub-block)
        //-------------------------------------------------------------------

        /// <summary>
        /// Assign the 'route' to the designated input. This value will get 
        /// sent to the DSP to change the input mux of the designated input.
        /// </summary>
        /// <param name="input">Index of the input to change</param>
		/// <param name="route">Index of the route to assign</param>
		public override void SetInputRoute( int input, int route ) 
        {
            lock (m_lock) 
            {
                // Input must be 0 or 1; any other value throws IndexOutOfRangeException before a
                // message is sent.
                m_inputRoute[ input ] = route;
                // The message carries both the input index and the route, so the DSP knows which
                // of the two muxes to change.
                SendIntIntMessage( _setRouteMessageCode, input, m_inputRoute[ input ] ); 
            }
        }

 		//-------------------------------------------------------------------
		/// <summary>
        /// Return the assigned route on the designated input.
		/// </summary>
		/// <param name="input">Index of the input to return</param>
		/// <returns>The route indexed for that input (0 is silence)</returns>
        public override int GetInputRoute(int input) 
        {
            int retval;
            lock (m_lock) 
            {
                retval = m_inputRoute[ input ];
            }
            return retval;
        }
        #endregion Interface operations (pass to sub-block)


		//-------------------------------------------------------------------
		// Get output slot
        /// <summary>
        /// Returns the output slot for the designate output.
        /// </summary>
        /// <param name="output">The index of the output</param>
		/// <returns>Returns the output slot for the designate output.</returns>
        public override int GetOutputSlot(int output) 
        {
            // Each block owns two consecutive slots; for example, with start slot 100, block 3
            // output 1 is 100 + 6 + 1 = 107.
            return _outputStartSlot + (2 * Num) + output;
        }

    }


}
