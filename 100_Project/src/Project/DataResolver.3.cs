/*
 * Maps four serialized type names onto fixed assembly-qualified types during data contract
 * deserialization, accepting each name under either of two contract namespaces. ResolveName tests
 * the names in turn and returns on the first match, so only the name and namespace decide the
 * result, never the declared type. Everything unmatched, and all writing, is handed to the known
 * type resolver supplied by the serializer.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml;

using PRIRORA.Severity;

namespace Project
{
    /// <summary>
    /// Used as the resolver of a DataContractSerializer; it changes only how incoming names are
    /// read.
    /// </summary>
    internal class DataResolver : DataContractResolver
    {
        private static readonly SeverityTraceSource log =
            new SeverityTraceSource("DataResolver", SourceLevels.Warning);

        
        public override Type ResolveName(string typeName, string typeNamespace, Type declaredType,
                DataContractResolver knownTypeResolver)
        {

            // A MasterFaderPathMemento written under either the NetworkTypes or the
            // GraphicsAssignerLib contract namespace is read as the one GraphicsAssignerLib type.
            if ((typeName == "MasterFaderPathMemento")
                && ((typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes")
                    || (typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib")))
            {
                log.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
                // Type.GetType returns null when the named type or assembly cannot be found, and
                // that null goes straight back to the serializer.
                return Type.GetType("PRIRORA.GraphicsAssignerLib.MasterFaderPathMemento, GraphicsAssigner, " +
                                    "Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }


            // LayerMetadata, BankMetadata and SwapMetaData from either namespace all resolve to
            // types in the NetworkTypes assembly.
            if ((typeName == "LayerMetadata")
                && ((typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes")
                    || (typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib")))
            {
                log.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
                return Type.GetType("PRIRORA.NetworkTypes.LayerMetadata, NetworkTypes, " +
                                    "Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }


            if ((typeName == "BankMetadata")
                && ((typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes")
                    || (typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib")))
            {
                log.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
                return Type.GetType("PRIRORA.NetworkTypes.BankMetadata, NetworkTypes, " +
                                    "Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }

            // The string comparisons are ordinal and case-sensitive, so this name must be spelled
            // SwapMetaData, with a capital D, exactly as in the incoming XML.
            if ((typeName == "SwapMetaData")
                && ((typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes")
                || (typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib")))
            {
                log.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
                return Type.GetType("PRIRORA.NetworkTypes.SwapMetaData, NetworkTypes, " +
                                    "Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }
            // Any other name, or a matching name under a third namespace, goes to the serializer's
            // own resolver; null is passed as that resolver's fallback because it is the end of
            // the chain.
            return knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null);
        }

        public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver,
                out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
        {
            // Writing is not remapped: each type gets whatever name and namespace the known type
            // resolver gives it, so the aliases above affect reading only.
            return knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace);
        }
    }
}
