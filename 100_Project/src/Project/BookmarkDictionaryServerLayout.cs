/*
 * Resolves data contract type names during deserialization, sending one contract name to a single
 * fixed assembly-qualified type whichever of its two accepted namespaces it arrives under. Every
 * other name, and every type-to-name lookup when serializing, is handed to the supplied known-type
 * resolver, with null passed as that resolver's own fallback.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml;
using PRIRORA.Severity;

namespace Project
{
    internal class BookmarkDictionaryServerLayout : DataContractResolver
    {
        private static readonly SeverityTraceSource Tracer =
            new SeverityTraceSource("DataResolver", SourceLevels.Warning);

        public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
        {
            // Both branches match the same contract name and differ only in namespace, so either
            // namespace maps to one type. Type.GetType with this string returns null rather than
            // throwing if that assembly cannot be loaded.
            if (typeName == "MasterFaderPathMemento" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes" ||
                typeName == "MasterFaderPathMemento" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib")
            {
                Tracer.TraceEvent(TraceEventType.Information, 0,
                    "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);

                return Type.GetType("PRIRORA.GraphicsAssignerLib.MasterFaderPathMemento, " +
                                    "GraphicsAssigner, Version=0.5.0.0, " +
                                    "Culture=neutral, " +
                                    "PublicKeyToken=null");
            }

            // Names other than the special one are left to the default known-type resolution.
            return knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null);
        }

        public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver,
            out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace) =>
            knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace);
    }
}
