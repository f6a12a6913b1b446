/*
 * Abstract base for query-service callbacks in which derived classes must supply ProcessMessage,
 * while every other callback is an empty method, so query results, refreshed or removed results,
 * refreshed subjects and busy-state changes are ignored.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.RemotingFramework;
using PRIRORA.NetworkTypes.Routing;
using Object = System.Object;
namespace PRIRORA.Routing.Remote.Querying
{
    internal abstract class QueryServiceCallbackContract : IQueryServiceCallback
    {
        protected QueryServiceCallbackContract()
        {
        }
        public abstract void ProcessMessage(MsgEventArgs message);
        /// <summary>
        /// These handlers are not virtual, so a derived class cannot override them; it can only
        /// hide them with new.
        /// </summary>
        public void HandleQueryResults(SubjectCollection subjects, SubjectAndQueryResults[] queryResults)
        {
        }
        public void HandleRefreshedResults(SubjectAndQueryResults[] refreshedResults)
        {
        }
        public void HandleRemovedResults(SubjectAndQueryResults[] removedResults)
        {
        }
        public void HandleRefreshedSubjects(SubjectCollection subjects)
        {
        }
        public void HandleIsSessionBusyChanged(bool isSessionBusy)
        {
        }
    }
}
