// Stand-in for the agent pipeline of the #SNMP library (Lextm.SharpSnmpLib.Pipeline), which no package
// registry here serves: scalar and table objects, the object store that finds them by OID (an exact
// match for GET, the next OID in order for GET NEXT), the request context and the logger contract.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using Lextm.SharpSnmpLib.Messaging;

namespace Lextm.SharpSnmpLib.Pipeline
{
    /// <summary>
    /// An object of the agent: a scalar or a table of scalars.
    /// </summary>
    public interface ISnmpObject
    {
        ScalarObject MatchGet(ObjectIdentifier id);

        ScalarObject MatchGetNext(ObjectIdentifier id);
    }

    /// <summary>
    /// Thrown by an object whose value may not be read or written.
    /// </summary>
    public class AccessFailureException : Exception
    {
        public AccessFailureException()
            : base("Access to the object is not allowed.")
        {
        }
    }

    /// <summary>
    /// One OID and its value.
    /// </summary>
    public abstract class ScalarObject : ISnmpObject
    {
        protected ScalarObject(ObjectIdentifier id)
        {
            Id = id ?? throw new ArgumentNullException(nameof(id));
        }

        protected ScalarObject(string dots)
            : this(new ObjectIdentifier(dots))
        {
        }

        /// <summary>
        /// The OID <paramref name="dots"/> with {0} replaced by <paramref name="index"/>.
        /// </summary>
        protected ScalarObject(string dots, int index)
            : this(new ObjectIdentifier(string.Format(CultureInfo.InvariantCulture, dots, index)))
        {
        }

        public ObjectIdentifier Id { get; }

        public abstract ISnmpData Data { get; set; }

        public Variable Variable => new Variable(Id, Data);

        public ScalarObject MatchGet(ObjectIdentifier id) => Id == id ? this : null;

        public ScalarObject MatchGetNext(ObjectIdentifier id) => Id.CompareTo(id) > 0 ? this : null;
    }

    /// <summary>
    /// A table: its cells are the scalar objects it lists, read afresh on every lookup.
    /// </summary>
    public abstract class TableObject : ISnmpObject
    {
        protected abstract IEnumerable<ScalarObject> Objects { get; }

        public ScalarObject MatchGet(ObjectIdentifier id) => Objects.FirstOrDefault(cell => cell.Id == id);

        public ScalarObject MatchGetNext(ObjectIdentifier id)
        {
            return Objects.Where(cell => cell.Id.CompareTo(id) > 0).OrderBy(cell => cell.Id).FirstOrDefault();
        }
    }

    /// <summary>
    /// The objects an agent serves.
    /// </summary>
    public class ObjectStore
    {
        private readonly List<ISnmpObject> objects = new List<ISnmpObject>();

        public void Add(ISnmpObject newObject)
        {
            if (newObject == null)
            {
                throw new ArgumentNullException(nameof(newObject));
            }

            objects.Add(newObject);
        }

        /// <summary>
        /// The object at exactly <paramref name="id"/>, or null.
        /// </summary>
        public ScalarObject GetObject(ObjectIdentifier id)
        {
            return objects.Select(o => o.MatchGet(id)).FirstOrDefault(o => o != null);
        }

        /// <summary>
        /// The object with the smallest OID after <paramref name="id"/>, or null past the last.
        /// </summary>
        public ScalarObject GetNextObject(ObjectIdentifier id)
        {
            return objects.Select(o => o.MatchGetNext(id)).Where(o => o != null).OrderBy(o => o.Id).FirstOrDefault();
        }
    }

    /// <summary>
    /// The local end a request arrived on.
    /// </summary>
    public sealed class ListenerBinding
    {
        public ListenerBinding(IPEndPoint endpoint)
        {
            Endpoint = endpoint ?? throw new ArgumentNullException(nameof(endpoint));
        }

        public IPEndPoint Endpoint { get; }
    }

    /// <summary>
    /// One request handled by the agent, with its response once there is one.
    /// </summary>
    public interface ISnmpContext
    {
        ListenerBinding Binding { get; }

        ISnmpMessage Request { get; }

        ISnmpMessage Response { get; }

        IPEndPoint Sender { get; }

        DateTime CreatedTime { get; }
    }

    /// <summary>
    /// Logs the requests the agent handles.
    /// </summary>
    public interface ILogger
    {
        void Log(ISnmpContext context);
    }
}
