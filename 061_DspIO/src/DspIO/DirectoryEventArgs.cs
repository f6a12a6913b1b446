/*
 * Pairs a DSP object at a given leg with the domain name of an I/O Net domain, with value equality
 * so duplicates can be removed. The nested EmulatorType builds these pairs in either direction,
 * starting from a domain or from a DSP object. It returns null when no pairing exists.
 */
using System;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

namespace DspIO
{
    /// <summary>
    /// Association between a DSP I/O and an I/O Net <see cref="Domain"/>.
    /// </summary>
    internal class DirectoryEventArgs<T> : IEquatable<DirectoryEventArgs<T>> where T : class, FormSetServerLayout
    {
        private FormQueueServerLayout<T> dspObject;

        /// <summary>
        /// DSP I/O "end" of the association
        /// </summary>
        public FormQueueServerLayout<T> DspObject { get { return dspObject; } private set { dspObject = value; } }

        private DomainName domainName;

        /// <summary>
        /// <see cref="DomainName"/> of an I/O Net <see cref="Domain"/>.
        /// </summary>
        public DomainName DomainName { get { return domainName; } private set { domainName = value; } }

        /// <summary>
        /// Equality compares both DspObject and DomainName, and hashing combines the same two
        /// fields, so equal pairs hash alike.
        /// </summary>
        public override bool Equals(object obj) { return Equals(obj as DirectoryEventArgs<T>); }

        public bool Equals(DirectoryEventArgs<T> other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(DspObject, other.DspObject) && Equals(DomainName, other.DomainName);
        }

        /// <summary>
        /// Unchecked lets the multiplication by 397 wrap on overflow instead of throwing; a null
        /// field contributes zero.
        /// </summary>
        public override int GetHashCode() { unchecked { return ((DspObject != null ? DspObject.GetHashCode() : 0) * 397) ^ (DomainName != null ? DomainName.GetHashCode() : 0); } }
        public override string ToString() { return string.Format("{0} ({1} [leg {2}])", DomainName, DspObject.RegisterStore, DspObject.ReduceEmulator); }


        #region Directional Methods
        /// <summary>
        /// Directional methods for I/O querying.
        /// </summary>
        public class EmulatorType
        {
            private readonly TreeNodeListServerLayout<T> dspIo;

            public EmulatorType(TreeNodeListServerLayout<T> dspIo) { this.dspIo = dspIo; }

            public DomainsManager Domains { get { return dspIo.PrintStub; } }


            public DirectoryEventArgs<T> Associate(Domain domain)
            {
                // SortReference yields the DSP object mapped to the domain address, and its leg
                // through the out parameter; a null object means no association is made.
                var dspObject = this.dspIo.SortReference(domain.Address, out int leg);
                if (dspObject == null) return null;

                var assoc      = new DirectoryEventArgs<T>();
                assoc.DomainName = Domains.Lookup(domain.Address);
                assoc.DspObject  = new FormQueueServerLayout<T>(dspObject, leg);
                return assoc;
            }

            public DirectoryEventArgs<T> Associate(FormQueueServerLayout<T> dspObject)
            {
                // Starts from the DSP object and finds its address; a fully masked address means
                // no domain, so null is returned.
                var solraLorAddr = this.dspIo.ExitActivator(dspObject.RegisterStore);
                if (solraLorAddr.IsFullyMasked) return null;
                // A non-component address is extended with the leg as a nested component, so the
                // lookup names the specific leg. Example: leg 3 gives CreateNested(3,
                // IoStyle.None).
                if (!solraLorAddr.IsComponent) solraLorAddr = solraLorAddr.CreateNested((ushort)dspObject.ReduceEmulator, IoStyle.None);

                var domainName = Domains.Lookup(solraLorAddr);
                var assoc      = new DirectoryEventArgs<T> {DomainName = domainName, DspObject = dspObject};
                return assoc;
            }
        }
        #endregion
    }
}
