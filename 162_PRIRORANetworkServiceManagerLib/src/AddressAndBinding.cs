/*
 * Pairs a service address URI with a WCF channel binding; both are set once by the constructor and
 * are read-only from outside.
 */
using System;
using System.ServiceModel.Channels;

namespace PRIRORA.NetworkServiceManagerLib
{
    public class AddressAndBinding
    {
        public AddressAndBinding(Uri address, Binding binding)
        {
            Address = address;
            Binding = binding;
        }

        public Uri Address { get; private set; }

        public Binding Binding { get; private set; }
    }
}
