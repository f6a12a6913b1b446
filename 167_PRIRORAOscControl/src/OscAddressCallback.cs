using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.PriroraRugOsc.Core;

namespace PRIRORA.OscControl
{
    /// <summary>
    /// Brings together and owns respective OSC address and ParameterId.
    /// </summary>
    public class OscAddressCallback : IEquatable<OscAddressCallback>
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("OscAddressCallback");
        private readonly ParameterLinkRegistry m_parameterLinkRegistry;
        /// <summary>
        /// A set, so a delegate added twice is still invoked only once per message.
        /// </summary>
        private readonly HashSet<Callback> m_callbacks = new HashSet<Callback>();
        private readonly object m_lock = new object();

        /// <summary>
        /// This is the means via which OscAddresses are actually called. They have some override functionality in
        /// that an IParameterIdAddress will result in the Callback being given the argument required by
        /// that parameter ID. If nothing is known about the DeviceparameterId, everything is passed.
        /// </summary>
        public delegate void Callback(OscMessage argument);

        /// <summary>
        /// ctor
        /// </summary>
        public OscAddressCallback(string address, DeviceParameterId deviceParameterId, ParameterLinkRegistry linkRegistry, Callback callback = null)
        {
            Address = address;
            DeviceParameterId = deviceParameterId;
            m_parameterLinkRegistry = linkRegistry;
            if (callback != null)
            {
                AddCallback(callback);
            }
        }

        /// <summary>
        /// ctor
        /// </summary>
        public OscAddressCallback(string address, DeviceParameterId deviceParameterId, HashSet<Callback> callbacks)
        {
            Address = address;
            DeviceParameterId = deviceParameterId;
            foreach (var callback in callbacks)
            {
                AddCallback(callback);
            }
        }

        /// <summary>
        /// The OSC Address.
        /// </summary>
        public string Address { get; }

        /// <summary>
        ///The Parameter Id.
        /// </summary>
        public DeviceParameterId DeviceParameterId { get; }

        /// <summary>
        /// A snapshot taken under the lock, so callers can enumerate it while other threads add or
        /// remove callbacks.
        /// </summary>
        public HashSet<Callback> CallbacksCopy
        {
            get
            {
                lock (m_lock)
                {
                    return new HashSet<Callback>(m_callbacks);
                }
            }
        }
        /// <summary>
        /// Add a callback or multiple callbacks for the effect to occur when the OSC message arrives.
        /// Thread-safe.
        /// </summary>
        /// <param name="callback"></param>
        /// <returns>True if the callback is not a duplicate that has been ignored; false if the callback was ignored.</returns>
        public bool AddCallback(Callback callback)
        {
            lock (m_lock)
            {
                return m_callbacks.Add(callback);
            }
        }

        /// <summary>
        /// Remove the specified callback.
        /// Thread-safe.
        /// </summary>
        /// <param name="callback"></param>
        /// <returns>True if the callback is found and removed; false if it was not found and nothing was removed.</returns>
        public bool RemoveCallback(Callback callback)
        {
            lock (m_lock)
            {
                return m_callbacks.Remove(callback);
            }
        }

        /// <summary>
        /// This is the delegate we subscribe to the OscListener with (which listens on the Address, and calls this),
        /// but it exepcts only one argument, whilst OSC addresses can have any number.  So we need to convert the
        /// message given us by the listener, using information we have about the Address and the parameter it holds.
        /// </summary>
        /// <param name="oscMessage"></param>
        public void InvokeHandlers(OscMessage oscMessage)
        {
            s_trace.TraceEvent(TraceEventType.Verbose, "Received OscMessage: {0}", oscMessage);
            
            var message = oscMessage;
            
            //is it a parameter that is locally linked?
            if (m_parameterLinkRegistry != null && m_parameterLinkRegistry.ParameterIslinked(DeviceParameterId))
            {
                var link = m_parameterLinkRegistry.GetLink(DeviceParameterId);
                var arg = link.ExtractArgumentForParameter(oscMessage, DeviceParameterId);

                message = new OscMessage(oscMessage.Address, arg);
            }
            else
            {
                //if we have a one to many relationship, we need to get the appropriate argument

                //check to see if it's a parameter that does allow aliasing
                if (DeviceParameterId is ParameterIds.AliasedDeviceParameterId aliasedParameterId)
                {
                    // For example, ArgumentIndex 2 needs at least three arguments. A single
                    // argument is treated as a broadcast to every alias. With two arguments, the
                    // original message passes through untouched.
                    var argumentCount = oscMessage.Count;
                    
                    if (argumentCount > aliasedParameterId.ArgumentIndex)
                    {
                        message = new OscMessage(oscMessage.Address, oscMessage[aliasedParameterId.ArgumentIndex]);
                    }
                    else if (argumentCount == 1) //if we only have 1 argument, assume the user only sent one argument as a parameter broadcast
                    {
                        message = new OscMessage(oscMessage.Address, oscMessage[0]);
                    }
                }
                else if (oscMessage.Count > 0) //it isn't a multi-parameter address, so assume 0 only
                {
                    message = new OscMessage(oscMessage.Address, oscMessage[0]);
                }
            }
            
            // Handlers run on a copy taken under the lock and are invoked outside it. A handler
            // can therefore add or remove callbacks without deadlock and without a
            // modified-collection exception.
            Callback[] handlersCopy;
            lock (m_lock)
            {
                handlersCopy = m_callbacks.ToArray();
            }

            foreach (var handler in handlersCopy)
            {
                handler(message);
            }
        }

        /// <summary>
        /// Identity is the address plus the parameter ID only. The callback sets are not compared,
        /// so wrappers holding different handlers are still equal.
        /// </summary>
        public bool Equals(OscAddressCallback other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return string.Equals(Address, other.Address) && DeviceParameterId.Equals(other.DeviceParameterId);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            if (obj.GetType() != GetType())
                return false;

            return Equals((OscAddressCallback) obj);
        }

        public override int GetHashCode()
        {
            // Multiplying the address hash before the XOR keeps an address hash and an ID hash
            // from cancelling out when they coincide.
            return Address.GetHashCode() * 397 ^ DeviceParameterId.GetHashCode();
        }
    }
}
