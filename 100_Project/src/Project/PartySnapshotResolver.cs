using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml;

using PRIRORA.Severity;

namespace Project
{
    /* datacontract resolver on party snapshot changes the namespace attribute */
    internal class PartySnapshotResolver : DataContractResolver
    {
        public PartySnapshotResolver()
            :base()
        {
            return;
        }

        private static readonly SeverityTraceSource m_DataResolverTrace = new SeverityTraceSource( "DataResolver", SourceLevels.Warning );

        /// <summary>
        /// When overridden in a derived class, maps an XML qualified name to a type.
        /// </summary>
        /// <param name="typeName">The name of the type to resolve.</param>
        /// <param name="typeNamespace">The namespace of the type to resolve.</param>
        /// <param name="declaredType">The type declared in the data contract.</param>
        /// <param name="knownTypeResolver">The known type resolver that the method uses to resolve the specified type.</param>
        /// <returns>
        /// A <see cref="T:System.Type" /> that represents the resolved type.
        /// </returns>
        public override Type ResolveName( string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver )
        {
            // category 1: host serialized, mapped to host machine type... (S2 to S3)
            if ( ( typeName == "MasterFaderPathMemento" ) && ( typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes" )
                 || ( typeName == "MasterFaderPathMemento" ) && ( typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib" ) )
            {
                m_DataResolverTrace.TraceEvent( TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace );

                // Type.GetType returns null if this assembly-qualified name cannot be loaded here,
                // which then becomes the resolved type.
                return Type.GetType( "PRIRORA.GraphicsAssignerLib.MasterFaderPathMemento, GraphicsAssigner, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null" );
            }

            // category 2: host serialized, mapped to this machine's type... (S3 to S3)
            if ( ( typeName == "LayerMetadata" ) && ( typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes" )
                 || ( typeName == "LayerMetadata" ) && ( typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib" ) )
            {
                m_DataResolverTrace.TraceEvent( TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace );

                return Type.GetType( "PRIRORA.NetworkTypes.LayerMetadata, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null" );
            }

            // category 3: host serialized, mapped to this machine's type... (S3 to S3)
            if ( ( typeName == "BankMetadata" ) && ( typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes" )
                 || ( typeName == "BankMetadata" ) && ( typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib" ) )
            {
                m_DataResolverTrace.TraceEvent( TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace );

                return Type.GetType( "PRIRORA.NetworkTypes.BankMetadata, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null" );
            }

            // category 4: host serialized, mapped to this machine's type... (S3 to S3)
            if ( ( typeName == "SwapMetaData" ) && ( typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes" )
                 || ( typeName == "SwapMetaData" ) && ( typeNamespace == "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib" ) )
            {
                m_DataResolverTrace.TraceEvent( TraceEventType.Information, 0, "resolving typeName {0} typeNamespace {1}...", typeName, typeNamespace );

                return Type.GetType( "PRIRORA.NetworkTypes.SwapMetaData, NetworkTypes, Version=0.5.0.0, Culture=neutral, PublicKeyToken=null" );
            }

            // A null resolver is passed on because the known-type resolver does not forward the
            // call back into this one.
            return knownTypeResolver.ResolveName( typeName, typeNamespace, declaredType, null );
        }

        /// <summary>
        /// When overridden in a derived class, maps a type to an XML qualified name.
        /// </summary>
        /// <param name="type">The type to resolve.</param>
        /// <param name="declaredType">A <see cref="T:System.Type" /> that identifies the type that determines the scope of the <paramref name="typeName" /> and <paramref name="typeNamespace" /> parameters.</param>
        /// <param name="knownTypeResolver">The known type resolver that the method uses to resolve the specified type.</param>
        /// <param name="typeName">When this method returns, contains an <see cref="T:System.Xml.XmlDictionaryString" /> that represents the name of the type. This parameter is passed uninitialized.</param>
        /// <param name="typeNamespace">When this method returns, contains an <see cref="T:System.Xml.XmlDictionaryString" /> that represents the namespace of the type. This parameter is passed uninitialized.</param>
        /// <returns>
        /// true if the type is resolved, interpreted correctly; otherwise, false.
        /// </returns>
        public override bool TryResolveType( Type type, Type declaredType, DataContractResolver knownTypeResolver, out System.Xml.XmlDictionaryString typeName, out System.Xml.XmlDictionaryString typeNamespace )
        {
            // Writing uses the default names unchanged; only reading is remapped.
            return knownTypeResolver.TryResolveType( type, declaredType, null, out typeName, out typeNamespace );
        }
    }
}
