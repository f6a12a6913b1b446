/*
 * Resolves data-contract type names during deserialization. Four contract names are each accepted
 * under either of two schema namespaces and mapped to fixed assembly-qualified CLR types; every
 * other name goes to the known-type resolver supplied by the serializer. The serialization
 * direction adds no mapping and only delegates, so written contracts keep their default names.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;

namespace Project
{
	internal class ClientTokenRegistryTree : DataContractResolver
	{
		private static readonly SeverityTraceSource urlList = new SeverityTraceSource("DataResolver", System.Diagnostics.SourceLevels.Warning, true, false);

        public ClientTokenRegistryTree() { }

		/// <summary>
		/// Each of the four names maps to one target type no matter which of the two namespaces it
		/// arrives in. For example, LayerMetadata under the GraphicsAssignerLib namespace still
		/// resolves to the NetworkTypes type. MasterFaderPathMemento is the one name resolved into
		/// the GraphicsAssigner assembly.
		/// </summary>
		public override Type ResolveName(string typeName, string typeNamespace, Type declaredType,
		                                 DataContractResolver knownTypeResolver)
		{
			if ((typeName == "MasterFaderPathMemento" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") || (typeName == "MasterFaderPathMemento" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
			{
				urlList.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
				// Type.GetType with a string returns null rather than throwing when the named
				// assembly or type cannot be loaded, so a failed lookup reaches the serializer as
				// null.
				return System.Type.GetType("PRIRORA.GraphicsAssignerLib.MasterFaderPathMemento, GraphicsAssigner, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
			}
			if ((typeName == "LayerMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") || (typeName == "LayerMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
			{
				urlList.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
				return System.Type.GetType("PRIRORA.NetworkTypes.LayerMetadata, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
			}
			if ((typeName == "BankMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") || (typeName == "BankMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
			{
				urlList.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
				return System.Type.GetType("PRIRORA.NetworkTypes.BankMetadata, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
			}
			if ((typeName == "SwapMetaData" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") || (typeName == "SwapMetaData" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
			{
				urlList.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
				return System.Type.GetType("PRIRORA.NetworkTypes.SwapMetaData, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
			}
			// Any name not matched above is resolved by the known-type resolver, and null is
			// passed as its own fallback resolver.
			return knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null);
		}

		/// <summary>
		/// Writing is not customised: every type keeps the name and namespace the known-type
		/// resolver assigns.
		/// </summary>
		public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver,
		                                    out XmlDictionaryString typeName,
		                                    out XmlDictionaryString typeNamespace)
		{
			return knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace);
		}
	}
}
