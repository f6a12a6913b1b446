using System.Collections.Generic;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.TempestDante.JalveVik.Ownership;

namespace PRIRORA.TempestDante.IODevice.Ownership
{
    /// <summary>
    /// Returning true stops automatic local ownership of the address from moving to the desired
    /// state.
    /// </summary>
    public interface IInhibitsAutomaticLocalOwnership
    {
        bool InhibitsAutomaticOwnership(Address addressSubjectToOwnership, OwnershipState desiredState);
    }

    /// <summary>
    /// This interface is meant to be implemented by a class that supports looking up <see cref="IOwnershipContext"/>
    /// instances by <see cref="Address"/> instances (presumably it has some means of acquiring the data needed to
    /// produce them, otherwise the utility of this interface is non-existent). Conforming classes are free to use
    /// whatever mechanism they see fit to look up a <see cref="IOwnershipContext"/> by an <see cref="Address"/>. 
    /// </summary>
    /// <seealso cref="PRIRORA.SolraLor.Addressing.IAddressLookup{T}"/>
    public interface ILooksUpOwnershipContext
    {
        /// <summary>
        /// Gets the <see cref="IOwnershipContext"/> with the specified <paramref name="address"/>, constructing it
        /// if there is not one already. 
        /// </summary>
        /// <param name="address">
        /// The <see cref="Address"/> to get an <see cref="IOwnershipContext"/> for.  
        /// </param>
        /// <returns>
        /// A <see cref="IOwnershipContext"/> for the given <paramref name="address"/>. The instance returned is
        /// guaranteed to be non-<c>null</c>.
        /// </returns>
        IOwnershipContext GetOwnershipContext(Address address);
    }

    /// <summary>
    /// This interface is meant to be implemented by a class that should be retrievable via an 
    /// <see cref="Ownership.IOwnershipContext"/> property. This enables components that reference the owning instance
    /// to determine whether or not that instance supports manipulation by the host instance's ownership logic. 
    /// </summary>
    public interface IOwnable
    {
        /// <summary>
        /// The context that decides whether ownership logic may act on this instance.
        /// </summary>
        IOwnershipContext OwnershipContext { get; }
    }

    /// <summary>
    /// This interface is meant to be implemented by a class that governs the <see cref="OwnershipState"/> (and thus,
    /// ownership logic) of client components (a.k.a. "subjects"). 
    /// </summary>
    /// <remarks>
    /// The most complicated aspect of this interface is the constraint on <see cref="SubjectDomains"/> that each
    /// item in the enumerable must be accompanied by a <i>distinct</i> <see cref="Address"/>. There are two cases
    /// in which one could violate this constraint: <list type="number">
    /// <item>There are two different types of subjects of ownership, subject only to ownership by a single
    /// <see cref="IOwnershipContext"/> instance, with different implementations of <see cref="IProvidesChannelDomains"/>
    /// but sharing an <see cref="Address"/>. The two types must be differentiated in some way other than their
    /// <see cref="Address"/> between one <see cref="Domains.Io"/> and a <i>complete</i> <see cref="Component"/>
    /// collection in the bulk of the system implementation. This is necessary to avoid ambiguity during lookup of
    /// an <see cref="IOwnershipContext"/> indirectly--through an <see cref="Address"/>--via an
    /// <see cref="ILooksUpOwnershipContext"/> instance. </item>
    /// <item>There are two different types of subjects of ownership, subject only to ownership by a single 
    /// <see cref="IOwnershipContext"/> instance, with different implementations of <see cref="IProvidesChannelDomains"/>
    /// but sharing a subset of their <see cref="Component"/> collection in their em <see cref="Domains.Io"/> and 
    /// em <see cref="Domains.Component"/> domains. The two types must be differentiated in some way other than their
    /// <see cref="Address"/> between one <see cref="Domains.Io"/> and the shared subset of <see cref="Component"/> 
    /// collection in the bulk of the system implementation. This is necessary to avoid ambiguity during lookup of
    /// an <see cref="IOwnershipContext"/> indirectly--through an <see cref="Address"/>--via an
    /// <see cref="ILooksUpOwnershipContext"/> instance. </item>
    /// </list>
    /// </remarks>
    public interface IOwnershipContext
    {
        /// <summary>
        /// <c>true</c> if ownership logic should treat the context as owning all of its objects of ownership; 
        /// <c>false</c> otherwise. 
        /// </summary>
        bool LocalHostIsOwner { get; }

        /// <summary>
        /// The set of <see cref="Domain"/>s to use get the <see cref="DeviceParameter"/>s that are subject to 
        /// ownership through this context, as well as the <see cref="LocalOwnershipStateDeviceParameter"/> instance
        /// used to store the current state of ownership and dictate automatic ownership. <b>Must be &lt;
        /// <see cref="Domains.Physical.Physical.Sdp"/>, <see cref="Domains.Io"/>, 
        /// <see cref="Domains.Component"/>, <see cref="Domains.Derived.Derived.Meta"/> </b> &gt; to adhere to the rules
        /// of ownership state hierarchy. Additionally, for each item in this enumerable an 
        /// <see cref="Ownership.ILooksUpOwnershipContext"/> instance must return this <see cref="IOwnershipContext"/>
        /// for its <see cref="Address"/>.
        /// </summary>
        IEnumerable<Domain> SubjectDomains { get; }

        /// <summary>
        /// Stores the current ownership state and drives automatic ownership for the subject
        /// domains.
        /// </summary>
        LocalOwnershipStateDeviceParameter LocalOwnershipStateParameter { get; }

        /// <summary>
        /// The parameters whose control is governed by this context's ownership state.
        /// </summary>
        IEnumerable<DeviceParameter> ParametersSubjectToOwnership { get; }
    }
}
