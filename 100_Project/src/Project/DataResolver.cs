/*
 * A DataContractResolver that, during deserialization, maps four contract names to fixed
 * assembly-qualified CLR types. Each name is accepted under either of two data-contract
 * namespaces, and every other name goes to the known-type resolver. Serialization passes straight
 * through to the known-type resolver, so written names are never rewritten.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

using PRIRORA.Severity;
using System.Xml;

namespace PRIRORA.ProjectLib
{
    class DataResolver : DataContractResolver
    {
        static readonly SeverityTraceSource lastLog =
            new SeverityTraceSource("DataResolver", SourceLevels.Warning);

        public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
        {
            // Both namespaces resolve to the same type, so data written under either contract
            // namespace reads back as one CLR type.
            if ((typeName == "MasterFaderPathMemento" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") ||
                (typeName == "MasterFaderPathMemento" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
            {
                lastLog.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...",
                                typeName, typeNamespace);
                // Unlike the other three names, this one resolves to a type in the
                // GraphicsAssigner assembly, not NetworkTypes.
                return Type.GetType("PRIRORA.GraphicsAssignerLib.MasterFaderPathMemento, GraphicsAssigner, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }

            if ((typeName == "LayerMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") ||
                (typeName == "LayerMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
            {
                lastLog.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...",
                                typeName, typeNamespace);
                // The result of Type.GetType is returned as it is. If it is null, the known-type
                // resolver is not consulted for this name.
                return Type.GetType("PRIRORA.NetworkTypes.LayerMetadata, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }

            if ((typeName == "BankMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") ||
                (typeName == "BankMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
            {
                lastLog.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...",
                    typeName, typeNamespace);
                return Type.GetType("PRIRORA.NetworkTypes.BankMetadata, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }

            if ((typeName == "SwapMetaData" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") ||
                (typeName == "SwapMetaData" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
            {
                lastLog.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...",
                    typeName, typeNamespace);
                return Type.GetType("PRIRORA.NetworkTypes.SwapMetaData, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }

            // Otherwise, defer to the known type resolver
            return knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null);
        }

        /// <summary>
        /// Null is passed as the resolver argument, so the known-type resolver uses only its own
        /// lookup and emits each type under its normal contract name and namespace.
        /// </summary>
        public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
        {
            return knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace);
        }
    }
}
