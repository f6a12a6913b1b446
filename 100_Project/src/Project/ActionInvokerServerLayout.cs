/*
 * Keeps one list of registered callback objects for each callback operation type, with all access
 * guarded by a single lock. The constructor creates an empty list for every enum value.
 * SearchPartition adds a callback to one type's list, and DeployIcon returns a copy of that list
 * taken under the lock, so callers can iterate it while other threads keep registering.
 */
using System.Collections.Generic;
using System.Threading;

namespace Project
{
    public class ActionInvokerServerLayout
    {
        readonly object syncRoot = new object();
   
        readonly Dictionary<PRIRORA.ProjectLib.CallbackOpType, List<FormCollectionServerLayout>> callbacks = new Dictionary<PRIRORA.ProjectLib.CallbackOpType, List<FormCollectionServerLayout>>();

        public ActionInvokerServerLayout()
        {
            // Because a list exists for every defined enum value, TryGetValue fails only for
            // values outside the enum, such as an integer cast to the enum type.
            System.Array opTypes = System.Enum.GetValues(typeof(PRIRORA.ProjectLib.CallbackOpType));
            foreach(object val in opTypes)
            {
                callbacks.Add((PRIRORA.ProjectLib.CallbackOpType)val, new List<FormCollectionServerLayout>());
            }
        }

        public void SearchPartition(PRIRORA.ProjectLib.CallbackOpType opType, FormCollectionServerLayout callback)
        {
            List<FormCollectionServerLayout> list;
            bool lockTaken = false;
            try
            {
                // Taking the lock through the lockTaken overload lets the finally block release it
                // only if it was actually acquired.
                Monitor.Enter(this.syncRoot, ref lockTaken);

                if (this.callbacks.TryGetValue( opType,  out list))
                {
                    // Contains uses equality, so registering the same callback twice leaves a
                    // single entry.
                    if (!list.Contains(callback))
                    {
                        list.Add( callback );
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.syncRoot);
                }
            }
        }

        internal List<FormCollectionServerLayout> DeployIcon(PRIRORA.ProjectLib.CallbackOpType opType)
        {
            List<FormCollectionServerLayout> list;
            bool lockTaken = false;
            List<FormCollectionServerLayout> result;
            try
            {
                Monitor.Enter(this.syncRoot, ref lockTaken);
                
                // The caller gets a snapshot copy, so later registrations don't change it, or null
                // for an op type that has no entry.
                result = this.callbacks.TryGetValue( opType,  out list ) ? new List<FormCollectionServerLayout>( list ) : null;
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.syncRoot);
                }
            }

            return result;
        }
    }
}
