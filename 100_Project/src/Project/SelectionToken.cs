using System;
using System.Collections.Generic;
using System.Threading;
using PRIRORA.ProjectLib;


namespace Project
{
    /// <summary>
    /// Keeps a list of network tokens for each callback operation type.
    /// </summary>
    public class SelectionToken
    {
		#region Private Members
		private readonly object syncObject = new object ();
		/// <summary>
		/// Every enum value gets a list in the constructor, so a lookup only misses if the opType
		/// is not a defined CallbackOpType value.
		/// </summary>
		private readonly Dictionary<CallbackOpType, List<NetworkToken>> opQueues = new Dictionary<CallbackOpType, List<NetworkToken>> ();

		#endregion Private Members

		#region Construction and Initialization

		/// <summary>
		/// Initializes a new instance of the <see cref="SelectionToken"/> class.
		/// </summary>
		public SelectionToken ()
		{
			// Enum.GetValues yields each defined value once; duplicate underlying values would
			// make Add throw.
			foreach (CallbackOpType opType in Enum.GetValues (typeof (CallbackOpType)))
			{
				// create an empty queue for each member type
				opQueues.Add (opType, new List<NetworkToken> ());
			}
		}

		#endregion Construction and Initialization

		#region Public Methods

		/// <summary>
		/// Registers a token for an operation type.
		/// </summary>
		/// <param name="opType">the signal operation type</param>
		/// <param name="token">the token to register</param>
		public void ReduceSelection (CallbackOpType opType, NetworkToken token)
        {
            bool lockTaken = false;
            try
            {
                // Monitor.Enter with lockTaken ensures Exit runs only when the lock was really
                // acquired, even if an exception interrupts the Enter.
                Monitor.Enter (syncObject, ref lockTaken);

                List<NetworkToken> select;
                if (opQueues.TryGetValue (opType, out select))
                {
                    // A token is registered at most once per operation type; registering it again
                    // does nothing.
                    if (!select.Contains (token))
                    {
                        select.Add (token);
                    }
                }
            }
            finally
            {
                if (lockTaken) Monitor.Exit(syncObject);
            }
		}

		/// <summary>
		/// Gets a copy of the tokens registered for an operation type.
		/// </summary>
		/// <param name="opType">the signal operation type</param>
		/// <returns>A list of registered tokens</returns>
		internal List<NetworkToken> PublishClient (CallbackOpType opType)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter (syncObject, ref lockTaken);
		
				// Callers get a copy taken under the lock, so they can enumerate it while other
				// threads register tokens. An undefined opType gives null, not an empty list.
				List<NetworkToken> opQueue = opQueues.TryGetValue (opType, out opQueue) ? new List<NetworkToken> (opQueue) : null;
				return opQueue;
			}
			finally
			{
			    if (lockTaken) Monitor.Exit (syncObject);
			}
		}

		#endregion Public Methods
	}
}
