namespace SolteRen {
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// A thread-safe collection of requests, which is used to hold references to pending
    /// commands that are under execution by the library.
    /// <seealso cref="Request"/>
    /// </summary>
    /// <typeparam name="TRequest">Request Type</typeparam>
    public class RequestCollection<TRequest> where TRequest : Request {
        /// <summary>
        /// Every operation that changes or scans the list takes a Lock on this same list object;
        /// code using Requests must do the same.
        /// </summary>
        private List<TRequest> m_requests;

        /// <summary>
        /// Constructs a request collection with the default limit
        /// </summary>
        public RequestCollection() {
            // Capacity and limit both start at DefaultLimit, which is 40.
            this.DefaultLimit = 40;
            this.m_requests = new List<TRequest>(40);
            this.m_requestLimit = this.DefaultLimit;
        }

        /// <summary>
        /// Constructs a request collection with a set limit
        /// </summary>
        /// <param name="requestLimit">Request limit</param>
        public RequestCollection(UInt16 requestLimit) {
            this.DefaultLimit = 40;
            // A limit of 0 is accepted; Headroom then wraps to a large value as soon as one
            // request is present.
            this.m_requests = new List<TRequest>(requestLimit);
            this.m_requestLimit = requestLimit;
        }

        /// <summary>
        /// The number of requests currently within this collection.
        /// </summary>
        public UInt16 Count {
            get { return (UInt16)this.m_requests.Count; }
        }

        private UInt16 m_requestLimit;

        /// <summary>
        /// The default limit on the number of requests for this collection
        /// </summary>
        public UInt16 DefaultLimit;

        /// <summary>
        /// The remaining capacity within the request collection
        /// </summary>
        public UInt16 Headroom {
            // The limit is not enforced by Add, so a count above the limit wraps, for example 40 -
            // 41 gives 65535.
            get { return (UInt16)(this.m_requestLimit - this.m_requests.Count); }
        }

        /// <summary>
        /// All of the requests in this collection
        /// </summary>
        public List<TRequest> All {
            get {
                using (Lock l = new Lock(this.m_requests)) {
                    // Returns a snapshot copy taken under the lock, so callers can iterate it
                    // while other threads change the collection.
                    return new List<TRequest>(this.m_requests);
                }
            }
        }

        /// <summary>
        /// The requests in this collection
        /// </summary>
        /// <remarks>
        /// <b>Warning:</b> this method allows raw access to the underlying collection without use of the lock.
        /// Manual use of the provided request collection lock within the Dante API collections is required when making use of this collection of requests.
        /// It is reccomended to make use of the <see cref="All"/> method to get a copy of the request collection without the need for a user to handle the lock.
        /// (See <see cref="Lock"/>
        /// </remarks>
        public List<TRequest> Requests {
            get { return this.m_requests; }
        }

        /// <summary>
        /// Formats values of this RequestCollection for debugging purposes.
        /// </summary>
        /// <returns>A string representation of this RequestCollection.</returns>
        public override String ToString() {
            using (Lock l = new Lock(this.m_requests)) {
                if (this.m_requests.Count == 0)
                    return "No requests";
                StringBuilder debugStringBuilder = new StringBuilder();
                ushort len = (ushort)this.m_requests.Count;
                debugStringBuilder.Append("Num requests: ").Append(len).AppendLine();
                foreach (Request req in this.m_requests) {
                    debugStringBuilder.AppendLine(req.ToString());
                }
                return debugStringBuilder.ToString();
            }
        }

        /// <summary>
        /// Add a prepared request to the request collection.
        /// </summary>
        /// <param name="request">The request to add.</param>
        internal unsafe void Add(TRequest request) {
            void* id;
            using (Lock l = new Lock(this.m_requests)) {
                // The request must have been given a native ID before it is stored, because
                // lookups match by ID only.
                if ((id = request.Id) == null) {
                    throw new System.ArgumentException("Request should already have a valid ID", "request");
                }
                // Uses the lock-free core while the lock is already held, so the duplicate check
                // and the insert happen as one atomic step.
                TRequest match = this.GetByIdCore(id);
                if (match != null) {
                    throw new System.ArgumentException(String.Format("{0} clashes by ID with {1}", request, match), "request");
                }
                this.m_requests.Add(request);
            }
        }

        /// <summary>
        /// Remove a specific request from the request collection.
        /// </summary>
        /// <param name="request">The request to remove.</param>
        internal Boolean Remove(TRequest request) {
            using (Lock l = new Lock(this.m_requests)) {
                return this.m_requests.Remove(request);
            }
        }

        /// <summary>
        /// Clear all requests from the request collection.
        /// </summary>
        internal void Clear() {
            using (Lock l = new Lock(this.m_requests)) {
                this.m_requests.Clear();
            }
        }

        /// <summary>
        /// Lookup a request in the request collection by its ID.
        /// </summary>
        /// <param name="id">The request ID.</param>
        internal unsafe TRequest GetById(void* id) {
            using (Lock l = new Lock(this.m_requests)) {
                return this.GetByIdCore(id);
            }
        }

        /// <summary>
        /// The caller must hold the lock; this is a linear scan by pointer identity and returns
        /// null if nothing matches.
        /// </summary>
        private unsafe TRequest GetByIdCore(void* id) {
            foreach (TRequest request in this.m_requests) {
                if (request.Id == id) {
                    return request;
                }
            }
            return null;
        }
    }
}
