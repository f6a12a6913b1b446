/*
 * Maps a fixed set of data contract names read from serialized XML onto specific CLR types, so a
 * serializer using this resolver deserializes them the same way whichever of two contract
 * namespaces the XML records. ResolveName tests four type names in turn and returns a hard-coded
 * assembly-qualified type for the first match. Anything unmatched goes to the serializer's own
 * known-type resolver. TryResolveType, used when writing, always delegates unchanged, so output
 * keeps the default names and only reading is affected.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml;

using PRIRORA.Severity;


// This class resolves the assembly names in serialized XML data...
// It came about because we moved the GraphicsAssigner library classes 
// from one library to another.

namespace Project
{
    /// <summary>
    /// Resolves classes - used to remap renamed data contract classes.
    /// </summary>
    class XmlFileServiceMethodTree : DataContractResolver
    {
        private static readonly SeverityTraceSource s_log =
            new SeverityTraceSource("DataResolver", SourceLevels.Warning);

        public override Type ResolveName(
            string typeName,
            string typeNamespace,
            Type declaredType,
            DataContractResolver knownTypeResolver)
        {
            // Each test needs the exact, case-sensitive type name and one of the two namespaces;
            // MasterFaderPathMemento under either namespace resolves to the GraphicsAssigner type.
            if ((typeName == "MasterFaderPathMemento") &&
                ((typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") ||
                 (typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib")))
            {
                s_log.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "resolving typeName {0} typeNamespace {1}...",
                    typeName,
                    typeNamespace);
                // Type.GetType returns null rather than throwing if this name cannot be loaded,
                // and that null goes straight back to the serializer without trying the fallback
                // at the end.
                return Type.GetType("PRIRORA.GraphicsAssignerLib.MasterFaderPathMemento, GraphicsAssigner, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }

            // Example: LayerMetadata recorded under the GraphicsAssignerLib namespace and under
            // the NetworkTypes namespace both resolve to the same NetworkTypes type.
            if ((typeName == "LayerMetadata") &&
                ((typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") ||
                 (typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib")))
            {
                s_log.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "resolving typeName {0} typeNamespace {1}...",
                    typeName,
                    typeNamespace);
                return Type.GetType("PRIRORA.NetworkTypes.LayerMetadata, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }

            if ((typeName == "BankMetadata") &&
                ((typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") ||
                 (typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib")))
            {
                s_log.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "resolving typeName {0} typeNamespace {1}...",
                    typeName,
                    typeNamespace);
                return Type.GetType("PRIRORA.NetworkTypes.BankMetadata, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }

            // A matching name under any other namespace skips all four tests and reaches the
            // default lookup below.
            if ((typeName == "SwapMetaData") &&
                            ((typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") ||
                             (typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib")))
            {
                s_log.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "resolving typeName {0} typeNamespace {1}...",
                    typeName,
                    typeNamespace);
                return Type.GetType("PRIRORA.NetworkTypes.SwapMetaData, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }

            // Default resolution for every other name, with null passed as its own resolver
            // argument so it has no further resolver to chain to.
            return knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null);
        }

        public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
        {
            // Writing always uses the known-type resolver's contract name and namespace, so XML
            // written with this resolver carries the default names.
            return knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace);
        }
    }
}
