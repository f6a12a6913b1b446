/*
 * Maps serialized data-contract names back to .NET types during deserialization. ResolveName
 * checks four type names (MasterFaderPathMemento, LayerMetadata, BankMetadata, SwapMetaData), each
 * under either the PRIRORA.NetworkTypes or the PRIRORA.GraphicsAssignerLib contract namespace, and
 * returns one fixed assembly-qualified type per name, so data written under either namespace loads
 * as the same class. Every other name, and all type-to-name work during writing, is passed to the
 * serializer's known-type resolver.
 */
namespace Project
{
    // This code workaround is necessary because the GraphicsAssigner project has an outdated GraphicsAssigner.cs
    // containing old PRIRORA.GraphicsAssignerLib.MasterFaderPathMemento etc classes. The GraphicsAssigner creates a new
    // DataContractSerializer(typeof(Memento)) therefore it cannot recognize any other kind of object, 
    // even though it inherits from MasterFaderPathMemento

    // http://msdn.microsoft.com/en-us/library/system.runtime.serialization.datacontractresolver.resolvename

    using System;
    using System.Xml;
    using System.Runtime.Serialization;
    using PRIRORA.Severity;
    using System.Diagnostics;

    class DataResolver : DataContractResolver
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("DataResolver", SourceLevels.Warning);

        /// <summary>
        /// The pairs are tested in order and the first match returns. String == is an exact,
        /// case-sensitive ordinal comparison, so any difference in case or a trailing slash in the
        /// namespace falls through to the known-type resolver. Type.GetType(string) returns null
        /// when the named assembly or type cannot be loaded, so a matched name can yield null
        /// instead of falling through.
        /// </summary>
        public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
        {
            // For MasterFaderPathMemento, both namespaces resolve to the GraphicsAssignerLib
            // class, including data written under the NetworkTypes namespace.
            if (typeName == "MasterFaderPathMemento" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes")
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
                return Type.GetType("PRIRORA.GraphicsAssignerLib.MasterFaderPathMemento, GraphicsAssigner, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }
            if (typeName == "MasterFaderPathMemento" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib")
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
                return Type.GetType("PRIRORA.GraphicsAssignerLib.MasterFaderPathMemento, GraphicsAssigner, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }
            // The metadata types map the other way: the NetworkTypes and GraphicsAssignerLib
            // namespaces both resolve to the class in the NetworkTypes assembly.
            if (typeName == "LayerMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes")
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
                return Type.GetType("PRIRORA.NetworkTypes.LayerMetadata, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }
            if (typeName == "LayerMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib")
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
                return Type.GetType("PRIRORA.NetworkTypes.LayerMetadata, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }
            if (typeName == "BankMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes")
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
                return Type.GetType("PRIRORA.NetworkTypes.BankMetadata, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }
            if (typeName == "BankMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib")
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
                return Type.GetType("PRIRORA.NetworkTypes.BankMetadata, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }
            // The name is matched with a capital D in "MetaData", unlike LayerMetadata and
            // BankMetadata, so the serialized name must use the same spelling.
            if (typeName == "SwapMetaData" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes")
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
                return Type.GetType("PRIRORA.NetworkTypes.SwapMetaData, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }
            if (typeName == "SwapMetaData" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib")
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
                return Type.GetType("PRIRORA.NetworkTypes.SwapMetaData, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }
            // Passing null as the known-type resolver's own fallback ends the chain there, so this
            // resolver is not called again for the same name.
            return knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null);
        }

        /// <summary>
        /// Writing is not remapped: each type gets whatever contract name and namespace the
        /// known-type resolver assigns, and only reading goes through the custom mapping above.
        /// </summary>
        public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
        {
            return knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace);
        }
    }
}
