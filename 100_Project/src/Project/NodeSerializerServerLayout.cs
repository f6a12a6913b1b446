/*
 * Event arguments that wrap one RegistryProviderServerLayout; ToString returns the wrapped data's
 * text and throws if Data is null.
 */
using System;

namespace Project
{
    public class NodeSerializerServerLayout : EventArgs
    {
        public NodeSerializerServerLayout(RegistryProviderServerLayout data)
        {
            Data = data;
        }
        public RegistryProviderServerLayout Data { get; private set; }
        public override string ToString()
        {
            return Data.ToString();
        }
    }
}
