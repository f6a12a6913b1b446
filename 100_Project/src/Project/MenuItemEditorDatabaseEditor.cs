/*
 * Serves as a DataContractResolver that redirects four serialized type names,
 * MasterFaderPathMemento, LayerMetadata, BankMetadata and SwapMetaData, to fixed
 * assembly-qualified CLR types. The redirect applies whether the XML records them under the
 * NetworkTypes or the GraphicsAssignerLib data contract namespace. Every other name, and all type
 * naming during writing, falls through to the known-type resolver supplied by the serializer.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace Project
{
	/// <summary>
	/// Map information in XML project files-originally formed from DLL types like AssignerMemento--to appropriate current PRIRORA types.
	/// </summary>
	internal class MenuItemEditorDatabaseEditor : DataContractResolver
	{
		private static readonly SeverityTraceSource log = 
			new SeverityTraceSource("DataResolver", SourceLevels.Warning);

		public MenuItemEditorDatabaseEditor()
		{
		}

		public override Type ResolveName(string typeName,
			string typeNamespace,
			Type declaredType,
			DataContractResolver knownTypeResolver)
		{
			// AssignerMemento -> MasterFaderPathMemento
			if ((typeName == "MasterFaderPathMemento" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") ||
				(typeName == "MasterFaderPathMemento" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
			{
				log.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);

				// Type.GetType returns null when the named type cannot be found, and that null is
				// returned to the serializer as the resolved type.
				return Type.GetType("PRIRORA.GraphicsAssignerLib.MasterFaderPathMemento, GraphicsAssigner, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
			}

			if ((typeName == "LayerMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") ||
				(typeName == "LayerMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
			{
				log.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);

				// LayerMetadata, BankMetadata and SwapMetaData resolve to the NetworkTypes
				// assembly even when they are recorded under the GraphicsAssignerLib namespace.
				return Type.GetType("PRIRORA.NetworkTypes.LayerMetadata, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
			}
			if ((typeName == "BankMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") ||
				(typeName == "BankMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
			{
				log.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);

				return Type.GetType("PRIRORA.NetworkTypes.BankMetadata, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
			}
			if ((typeName == "SwapMetaData" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") ||
				(typeName == "SwapMetaData" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
			{
				log.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);

				return Type.GetType("PRIRORA.NetworkTypes.SwapMetaData, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
			}
			// Names that match none of the cases above go to the known-type resolver, with null
			// passed as its own fallback resolver.
			return knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null);
		}

		public override bool TryResolveType(Type type,
			Type declaredType,
			DataContractResolver knownTypeResolver,
			out XmlDictionaryString typeName,
			out XmlDictionaryString typeNamespace)
		{
			// Writing is not remapped: every type is named exactly as the known-type resolver
			// names it.
			return knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace);
		}
	}
}
