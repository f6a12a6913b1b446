/*
 * Holds bitwise helpers for LayerElementFlagEnum and a data contract resolver that maps three
 * metadata contract names onto types in the NetworkTypes assembly. The resolver accepts each name
 * under either the NetworkTypes or the GraphicsAssignerLib contract namespace. Every other name,
 * and all type-to-name resolution, goes to the known type resolver.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;

using PRIRORA.AssignerLib;
using static PRIRORA.AssignerLib.Assigner;
using PRIRORA.NetworkTypes;

using PRIRORA.Severity;

namespace PRIRORA.GraphicsAssignerLib.Layers
{
	public static class LayerElementFlagEnumHelper
	{
		/// <summary>
		/// Returns true only if every requested bit is set. For example, A|B tested with A is true,
		/// but tested with A|C it is false. An empty mask is always true.
		/// </summary>
		public static bool IsSet(this LayerElementFlagEnum layerElementFlags, LayerElementFlagEnum flags)
		{
			return ((layerElementFlags & flags) == flags);
		}

		public static bool IsNotSet(this LayerElementFlagEnum layerElementFlags, LayerElementFlagEnum flags)
		{
			// Returns true only if none of the requested bits is set. An empty mask is also true.
			return ((layerElementFlags & flags) == 0);
		}

		/// <summary>
		/// Enums are value types, so the caller must assign the returned value, because the
		/// argument itself is not changed.
		/// </summary>
		public static LayerElementFlagEnum SetFlag(this LayerElementFlagEnum layerElementFlags, LayerElementFlagEnum flags)
		{
			return (layerElementFlags | flags);
		}

		public static LayerElementFlagEnum RemoveFlag(this LayerElementFlagEnum layerElementFlags, LayerElementFlagEnum flags)
		{
			return (layerElementFlags & ~flags);
		}
	}

    public class LayerManagerDataContractResolver : DataContractResolver
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("LayerManagerDataContractResolver", System.Diagnostics.SourceLevels.Warning);

        /// <summary>
        /// Data written under either namespace resolves to the same NetworkTypes type. Type.GetType
        /// returns null if the assembly-qualified name cannot be loaded.
        /// </summary>
        public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
        {
            if ((typeName == "LayerMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") ||
                (typeName == "LayerMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
            {

                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
                return Type.GetType("PRIRORA.NetworkTypes.LayerMetadata, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
             
            }
            else if ((typeName == "BankMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") ||
                    (typeName == "BankMetadata" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
                return Type.GetType("PRIRORA.NetworkTypes.BankMetadata, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }
            else if ((typeName == "SwapMetaData" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes") ||
                     (typeName == "SwapMetaData" && typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib"))
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace);
                return Type.GetType("PRIRORA.NetworkTypes.SwapMetaData, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null");
            }

            // Any other contract name goes to the known type resolver, with null passed as its own
            // fallback resolver.
            return knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null);
        }

        public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
        {
            // Writing always uses the known resolver's names, so this resolver only changes how
            // data is read.
            return knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace);
        }
    }
}
