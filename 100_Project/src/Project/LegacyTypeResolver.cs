/*
 * Maps data contract type names to CLR types during deserialization, so that four type names
 * recorded under either of two older contract namespaces resolve to fixed types given by
 * assembly-qualified name. Any other name, and all type-to-name resolution during serialization,
 * is passed through to the known-type resolver. Each legacy match is traced at Information level.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;
using PRIRORA.Severity;

namespace Project
{
    class LegacyTypeResolver : DataContractResolver
    {
        public LegacyTypeResolver() { }

        static readonly SeverityTraceSource trace = new SeverityTraceSource("DataResolver", System.Diagnostics.SourceLevels.Warning);
        /// <summary>
        /// Each branch accepts one type name under either of the same two namespace strings, so
        /// data stored under either namespace resolves to the same type. Type.GetType returns null
        /// when the named type cannot be found, and that null is what the serializer receives.
        /// </summary>
        public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
        {
            if ((typeName == "MasterFaderPathMemento" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") ||
                (typeName == "MasterFaderPathMemento" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
                // This first name maps into the graphics assigner assembly; the other three map
                // into the network types assembly whichever namespace they were stored under.
                return Type.GetType("PRIRORA.GraphicsAssignerLib.MasterFaderPathMemento, GraphicsAssigner, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }
            if ((typeName == "LayerMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") ||
                (typeName == "LayerMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
                return Type.GetType("PRIRORA.NetworkTypes.LayerMetadata, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }
            if ((typeName == "BankMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") ||
                (typeName == "BankMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
                return Type.GetType("PRIRORA.NetworkTypes.BankMetadata, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }
            if ((typeName == "SwapMetaData" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") ||
                (typeName == "SwapMetaData" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
                return Type.GetType("PRIRORA.NetworkTypes.SwapMetaData, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }

            // null is passed as the inner resolver, the usual way to call the built-in known-type
            // resolver from a custom one.
            return knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null);
        }

        /// <summary>
        /// No renaming is needed when writing, so every type keeps the name the known-type resolver
        /// gives it.
        /// </summary>
        public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
        {
            return knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace);
        }
    }
}
