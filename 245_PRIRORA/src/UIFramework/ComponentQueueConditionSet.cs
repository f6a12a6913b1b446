using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;

namespace UIFramework
{
    // This class manages the queueing and dequeueing of updates to be made on the UI component from the
    // DeManager, Comm, and display threads.
    internal class ComponentQueueConditionSet : IDisposable
    {
        /*
         * DELEGATES
         */

        public delegate void AddinTokenConditionSet(Type stateType, int id, object state);

        /*
         * FIELDS
         */

        private static readonly SeverityTraceSource mLog = new SeverityTraceSource("StateApplier");
        private Dispatcher mDispatcher;
        private bool mDisposed;
        private readonly Dictionary<Type, SelectionEditorConditionSet> mNextMessageDict;
        private Action<object, object> mPendingOutput;
        private AddinTokenConditionSet mUpdateContainer;

        /*
         * CONSTRUCTORS
         */

        /// <summary>
        /// Create a queue to manage the transition of data packets from the communications thread to the UI thread
        /// </summary>
        /// <param name="updateAction">the action to invoke when data is available</param>
        /// <param name="initSize">Initial size of queue</param>
        public ComponentQueueConditionSet(AddinTokenConditionSet updateAction, int initSize = 2)
        {
            mUpdateContainer = updateAction;
            mNextMessageDict = new Dictionary<Type, SelectionEditorConditionSet>(initSize);
            mPendingOutput = HandleDispatcherCallback;
            // Application.Current must exist when the queue is built; GenerateProject can replace
            // this dispatcher later.
            mDispatcher = Application.Current.Dispatcher;
        }

        /*
         * PROPERTIES
         */

        public Dispatcher InsertBuilder
        {
            get { return mDispatcher; }
        }

        /*
         * METHODS
         */

        /// <summary>
        ///     Sets the dispatcher used to process the queued data.
        /// </summary>
        /// <param name="dispatcher">the dispatcher of the UI thread</param>
        public void GenerateProject(Dispatcher dispatcher)
        {
            mDispatcher = dispatcher;
        }

        /// <summary>
        ///     Attempts to queue the data being passed in for processing on the 
        ///     UI thread.
        /// 
        ///     If the user interface window itself is closed and/or if the display resources were disposed of,
        ///     processing of the data is skipped since the display no longer exists.
        /// </summary>
        /// <param name="newInfo">the state to apply</param>
        /// <param name="id">identifier of the state</param>
        public bool ResolveSymbol<TStateType>(TStateType newInfo, int id, bool background, bool forceQueue = false)
            where TStateType : class
        {
            Type stateType = typeof(TStateType);

            lock (mNextMessageDict)
            {
                // the display resources were disposed of, so the update is skipped
                if ( null == mUpdateContainer || null == mPendingOutput )
                {
                    return false;
                }

                // unless queueing is forced, if we're already in the UI thread
                // then just do the work inline instead of using a dispatcher
                if ( !forceQueue && InsertBuilder.CheckAccess() )
                {
                    mNextMessageDict.Remove(stateType);
                    mUpdateContainer(stateType, id, newInfo);

                    return true;
                }

                // only post a new dispatcher event if this is not a redundant event
                bool needPost = !mNextMessageDict.ContainsKey(stateType) ||
                                mNextMessageDict[stateType].Id != id;

                // Only the latest update per state type is kept, so an earlier state of the same
                // type that was not yet applied is dropped.
                mNextMessageDict[stateType] = new SelectionEditorConditionSet(id, newInfo);

                if ( needPost )
                {
                    // The type and id travel with the post so the callback can tell whether its
                    // entry is still the current one; background updates wait for ApplicationIdle.
                    mDispatcher.BeginInvoke(mPendingOutput, background ? DispatcherPriority.ApplicationIdle : DispatcherPriority.Normal, stateType, id);
                }
            }

            return true;
        }

        /*
         * FUNCTIONS
         */

        private void HandleDispatcherCallback(object stateType, object id)
        {
            try
            {
                Type type = stateType as Type;
                int? tagId = id as int?;

                lock (mNextMessageDict)
                {
                    SelectionEditorConditionSet tagState;

                    // A callback whose id no longer matches the stored entry returns without
                    // applying anything, because a newer post for the replacing id is already
                    // queued.
                    if (mNextMessageDict.TryGetValue(type, out tagState)
                        && tagId.HasValue
                        && null != tagState
                        && tagId.Value == tagState.Id)
                    {
                        // Removing the entry before applying it lets the next update of this type
                        // post a fresh callback.
                        mNextMessageDict.Remove(type);
                    }
                    else
                    {
                        return;
                    }

                    // The update runs while holding the lock, so workers calling ResolveSymbol
                    // block until it returns.
                    mUpdateContainer(type, tagState.Id, tagState.State);
                }
            }
            catch (Exception e)
            {
                mLog.TraceEvent(TraceEventType.Error, 0, "DispatcherCallback: Encountered exception " +
                                                         $"{e}");

                // When the process is not set to terminate on unhandled exceptions, the error is
                // only logged and the dispatcher keeps running.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    // letting our handler throw this is good because it focuses our
                    // attention on what happened - this and a file line number is needed.
                    // the bad thing is that the hosting application has no idea why it crashed
                    throw;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing && !mDisposed)
            {
                lock (mNextMessageDict)
                {
                    // Clearing the entries makes any callback still queued find nothing and return
                    // without calling the cleared update action.
                    mPendingOutput = null;
                    mUpdateContainer = null;
                    mNextMessageDict.Clear();
                }
                mDisposed = true;
            }
        }

        /*
         * CLASSES
         */

        private class SelectionEditorConditionSet
        {
            private readonly int mId;
            private readonly object mState;

            public SelectionEditorConditionSet(int id, object state)
            {
                mId = id;

                mState = state;
            }

            public int Id
            {
                get { return mId; }
            }

            public object State
            {
                get { return mState; }
            }
        }
    }
}
