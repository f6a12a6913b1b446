/*
 * Base for serializable work requests that run on a client; each one gets a random id, input and
 * output lists, and a status. Execute runs the subclass's DoTheClientWork and turns its outcome
 * into Status, StatusString and ExceptionDetailsString instead of letting exceptions escape.
 * UpdateResult instead copies a finished result in wholesale.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading;

namespace PRIRORA.NetworkTypes.DirectData
{
    [DataContract]
    public abstract class ClientWorkRequestEventArgs : DirectDataEventArgs
    {
        /// <summary>
        /// One Random is shared by all instances, so ids come from a single sequence instead of
        /// each instance seeding its own.
        /// </summary>
        private static readonly Random s_randomId = new Random();

        protected ClientWorkRequestEventArgs(string proxyTagName)
        {
            // Random.Next gives a non-negative int.
            RequestId = s_randomId.Next();

            ProxyClientTagName = proxyTagName;

            InputData = new List<WorkElementData>();
            OutputData = new List<WorkElementData>();
        }

        [DataMember]
        public int RequestId { get; private set; }

        [DataMember]
        public RequestStatus Status { get; private set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string StatusString { get; set; }

        [DataMember]
        public string ExceptionDetailsString { get; set; }

        [DataMember]
        public string ProxyClientTagName { get; protected set; }

        [DataMember]
        public List<WorkElementData> InputData { get; protected set; }

        [DataMember]
        public List<WorkElementData> OutputData { get; protected set; }

        [DataMember]
        public ThreadPriority? Priority { get; set; }

        /// <summary>
        /// Replaces OutputData with the given list instead of merging it.
        /// </summary>
        public void UpdateResult(List<WorkElementData> outputData, RequestStatus status, string statusString, string exceptionString)
        {
            OutputData = outputData;
            Status = status;
            StatusString = statusString;
            ExceptionDetailsString = exceptionString;
        }

        public void Execute( IProjectClient client )
        {
            try
            {
                DoTheClientWork(client);
                // Set only when DoTheClientWork returns; if it throws, the catch blocks below set
                // the error status.
                Status = RequestStatus.ExecutedOk;
            }
            catch( WorkRequestInvalidOperationException wex )
            {
                // For this exception type the message reaches StatusString; any other exception
                // gets the generic text below.
                StatusString = wex.Message;
                ExceptionDetailsString = string.Format("Exception details from client {0} : {1}", ProxyClientTagName, wex);
                Status = RequestStatus.ExecutedWithError;
            }
            catch (Exception ex)
            {
                StatusString = "System error";
                ExceptionDetailsString = string.Format("Exception details from client {0} : {1}", ProxyClientTagName, ex);
                Status = RequestStatus.ExecutedWithError;
            }
        }
        protected abstract void DoTheClientWork( IProjectClient client );

        public override string ToString()
        {
            // GetType gives the concrete subclass, so the text shows which kind of request this
            // is.
            return string.Format(@"id={0} type={1}", RequestId, GetType());
        }
    }
}
