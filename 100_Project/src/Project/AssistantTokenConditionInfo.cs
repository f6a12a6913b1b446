/*
 * Resolves type names during data contract deserialization so that four contract names, whether
 * written under the PRIRORA.NetworkTypes or the PRIRORA.GraphicsAssignerLib contract namespace,
 * load as one fixed CLR type each. MasterFaderPathMemento maps to the GraphicsAssignerLib type in
 * the GraphicsAssigner assembly, while LayerMetadata, BankMetadata and SwapMetaData map to types
 * in the NetworkTypes assembly. Every other name, and every lookup made while writing, is handed
 * to the known-type resolver that the serializer supplies, so serialized output keeps the default
 * names.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;


namespace Project
{
    class AssistantTokenConditionInfo : DataContractResolver
    {
        #region fields
        /// <summary>
        /// Static, so one trace source is shared by every resolver instance; the resolve messages
        /// below are logged at Information level.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DataResolver", SourceLevels.Warning);
        #endregion

        #region constructors
        public AssistantTokenConditionInfo()
		{
		}
		#endregion

		#region methods
        /// <summary>
        /// Matching is exact and case-sensitive on both name and namespace, and either of the two
        /// namespaces is accepted for each of the four names. Type.GetType returns null when the
        /// named type cannot be found, so that case reaches the serializer as a null result rather
        /// than an exception from this method.
        /// </summary>
        public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
        {
            if ((typeName == "MasterFaderPathMemento" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") || (typeName == "MasterFaderPathMemento" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
                return Type.GetType("PRIRORA.GraphicsAssignerLib.MasterFaderPathMemento, GraphicsAssigner, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }
            if ((typeName == "LayerMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") || (typeName == "LayerMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
                return Type.GetType("PRIRORA.NetworkTypes.LayerMetadata, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }
            if ((typeName == "BankMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") || (typeName == "BankMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
                return Type.GetType("PRIRORA.NetworkTypes.BankMetadata, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }
            if ((typeName == "SwapMetaData" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") || (typeName == "SwapMetaData" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
                return Type.GetType("PRIRORA.NetworkTypes.SwapMetaData, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }
            // Any unmatched pair falls through to the serializer's resolver, with null passed as
            // its own knownTypeResolver argument.
            return (knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null));
        } // end ResolveName

        /// <summary>
        /// Writing is not remapped: types are named exactly as the default resolver names them, so
        /// the aliases above take effect only when reading.
        /// </summary>
        public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
        {
            return knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace);
        } // end TryResolveType
		#endregion
	}
}
