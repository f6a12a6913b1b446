/*
 * Data-contract resolver for reading, which maps the type name MasterFaderPathMemento to one type
 * loaded by assembly-qualified name when it arrives from either of two accepted namespaces. Every
 * other name, and all writing of type names, is left to the known-type resolver.
 */
using System;
using System.Xml;
using System.Runtime.Serialization;
using System.Diagnostics;
using PRIRORA.Severity;

namespace Project
{
	/// <summary>
	/// DataContractResolver mapping serialized MasterFaderPathMemento objects to their current type.
	/// </summary>
	internal class XmlFileContext : DataContractResolver
	{
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("DataResolver", SourceLevels.Warning);

		public XmlFileContext() {}

		public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
		{
			if ((typeName == "MasterFaderPathMemento" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") ||
				(typeName == "MasterFaderPathMemento" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
			{
				trace.TraceEvent(TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);

				// Type.GetType without throwOnError returns null when the assembly or type cannot
				// be found.
				return Type.GetType("PRIRORA.GraphicsAssignerLib.MasterFaderPathMemento, GraphicsAssigner, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
			}

			// Passes null as the resolver argument so the known-type resolver does not call back
			// into this one.
			return knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null);
		}

		public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
		{
			return knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace);
		}
	}
}
