using System;
using System.Diagnostics;
using System.Runtime.Serialization;

using PRIRORA.Severity;

namespace Project
{
    /// <summary>
    /// This is the DataContract resolver, which supplies the appropriate type for a rack entry
    /// when converting from XML to C#, to allow defined constructors to be used/handler setup
    /// to be done.
    /// </summary>
    class CustomResolver : DataContractResolver
    {
        /// <summary>
        /// This is a 'hard-coded' resolver, where we know the types coming in from the Processing
        /// side in advance, and can hard-code that knowledge here.
        /// </summary>
        public CustomResolver()
        {
        }



        /// <summary>
        /// Only warnings and above are logged by default, so the Information traces in ResolveName
        /// are normally silent.
        /// </summary>
        static readonly SeverityTraceSource log
            = new SeverityTraceSource("DataResolver", SourceLevels.Warning);

        /// <summary>
        /// This code resolves a given XML type/namespace pair, and converts
        /// it to an object suitable for serialization. However the code (as shown below) is somewhat
        /// tie to GraphicsAssigner for certain types.
        /// </summary>
        public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
        {
            // Hard coded for GA-only types.
            if ((typeName == "MasterFaderPathMemento" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") ||
              (typeName == "MasterFaderPathMemento" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
            {
                log.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...",
                                                                 typeName, typeNamespace);

                // Type.GetType returns null if the named assembly or version cannot be loaded, and
                // the serializer then has no type for this element. MasterFaderPathMemento is the
                // only one resolved from the GraphicsAssigner assembly, while the others come from
                // NetworkTypes.
                return Type.GetType("PRIRORA.GraphicsAssignerLib.MasterFaderPathMemento, GraphicsAssigner, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }
            if ((typeName == "LayerMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") ||
                (typeName == "LayerMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
            {
                log.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...",
                                                                 typeName, typeNamespace);
                return Type.GetType("PRIRORA.NetworkTypes.LayerMetadata, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }
            if ((typeName == "BankMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") ||
                (typeName == "BankMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
            {
                log.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...",
                                                                 typeName, typeNamespace);
                return Type.GetType("PRIRORA.NetworkTypes.BankMetadata, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }
            if ((typeName == "SwapMetaData" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") ||
                (typeName == "SwapMetaData" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
            {
                log.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...",
                                                                 typeName, typeNamespace);
                return Type.GetType("PRIRORA.NetworkTypes.SwapMetaData, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }

            // Null is passed as the inner resolver, matching how the serializer calls the
            // known-type resolver when no custom resolver is involved.
            return knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null);
        }

        // Need to implement something here, so call the default
        // version that would have been called without this resolver in place.
        public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out System.Xml.XmlDictionaryString typeName, out System.Xml.XmlDictionaryString typeNamespace)
        {
            // Writing is left entirely to the default resolver, so the names emitted for these
            // types are their normal data contract names.
            return knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace);
        }
    }
}
