using System;
using System.Collections.Generic;

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Class used by eBlocks to create a pool of a specific
    /// processblock class to expose Allocate and Free functions 
    /// to the clients
    /// 
    /// Creates a list of the specified type in the contructor
    /// </summary>
    /// <typeparam name="T">Type of processblock to create</typeparam>
	public class ProcessStore<T> where T : ProcessBlock 
	{
        /// <summary>
        /// The list of processblocks created by this store
        /// </summary>
        private readonly List<T> _processes;

        /// <summary>
        /// So we can resend the process blocks to connections when they
        /// are freed.
        /// </summary>
        private readonly ISendsToConnections _connections;

        /// <summary>
        /// Constructor - create an instance of the initial list of ProcessBlocks
        /// </summary>
        /// <param name="connections">connections argument that will be passed to the 
        /// constructor of the ProcessBlock</param>
        /// <param name="num">The number of process blocks to create</param>
        internal ProcessStore(ISendsToConnections connections, int num)
        {
            // Kept for Allocate and Free, which resend a block's state over these connections;
            // ResendMessages takes its own connections instead.
            _connections = connections;
            _processes = new List<T>( num );

            // Block i is built with i as its number, so a block's number always equals its index
            // in the list and Get(n) returns block n.
            for (int i=0; i < num; i++)
            {
                // construct a processblock (of type T) passing in connections and i as ctor args, 
                // cast the result to T and add it into our list.
                T p = (T)Activator.CreateInstance(typeof(T), new object[]{connections, i});
                // T must have a public constructor taking (ISendsToConnections, int); otherwise
                // Activator throws here and the store is never built.
                _processes.Add( p );
            }
        }
        
        //-------------------------------------------------------------------
        // Called by other System classes using Process = GetProcess()
        //-------------------------------------------------------------------

        /// <summary>
        /// Used mainly by the DSP classes to find a process block
        /// </summary>
        /// <param name="num">the index of the required process block</param>
        /// <returns>the process block at the index</returns>
        internal T Get(int num) 
        { 
            // No bounds check: an index below zero or at least GetCount() throws
            // ArgumentOutOfRangeException, so callers compare against GetCount() first.
            return _processes[num]; 
        }

        /// <summary>
        /// Determines the number of Process control blocks, includes used and unused
        /// </summary>
        /// <returns>The total number of used and unused process blocks</returns>
        internal int GetCount() 
        { 
            return _processes.Count; 
        }


        //-------------------------------------------------------------------
        // Called by other System classes
        //-------------------------------------------------------------------

        
        /// <summary>
        /// Called by eBlock system - local implementation in eBlocks is AllocateProcess()
        /// returns the first unused processblock configured appropriately, or null
        /// if none are available.
        /// </summary>
        /// <returns>The process - or null if unavailable</returns>
        public T Allocate()
        {
            // Linear scan, so the lowest-numbered free block is always the one handed out; with no
            // free block the result is null and callers must check for it.
            for(int i = 0; i < _processes.Count; i++)
            {
                if (!_processes[i].Used)
                {
                    // Reset the block before marking it used and resending, so the connections
                    // receive the default state rather than what the last user left behind.
                    _processes[i].Init();
                    _processes[i].Used = true;
                    _processes[i].ResendMessages(_connections);
                    return _processes[i];
                }
            }
            return null;
        }


        //-------------------------------------------------------------------
        
        /// <summary>
        /// Called by eBlock system
        /// </summary>
        /// <param name="process">The process block to free</param>
        public void Free(T process)
        {
            // No check that the block came from this store or is currently used; freeing twice
            // simply resets and resends it again.
            process.Init();
            process.Used = false;
            process.ResendMessages(_connections);
        }


        ///<summary>
        /// Called by derived classes
        /// </summary>
        internal void ResendMessages(ISendsToConnections connections)
        {
            for(int i = 0; i < _processes.Count; i++)
            {
				// Resends every block, used or not, so the connection sees the reset state of free
				// blocks as well.
				_processes[i].ResendMessages(connections);
			}
		}


		/// <summary>
		/// Check the process blocks, to determine whether to resend them over
		/// all our connections
		/// 
		/// Called when a connection becomes active, and tells it specifically 
		/// to resend
		/// </summary>
		/// <param name="directive">the connection, whose state changed</param>
		/// <returns>True if all was OK</returns>
		internal bool Check(Connection directive) 
        { 
            bool retval = true;

			for (int i = 0; i < _processes.Count; i++)
			{
				// Only used blocks are checked; &= keeps going after a failure, so every used
				// block is still checked and any single false makes the result false.
				if( _processes[i].Used ) retval &= _processes[i].Check( directive );
			}

			return retval;
        }
    }
}
