/*
 * Abstract root for file operation requests; its two subtypes are registered as ProtoInclude tags
 * 100 and 101 and as known types, so either can travel where this base type is declared.
 */
using ProtoBuf;
using System.Runtime.Serialization;
using System.Security;

namespace PRIRORA.NetworkTypes.FileAssignerArgs.Commands
{
    [DataContract]
    [ProtoContract]
    [ProtoInclude(100, typeof(GenericFileOperationRequest))]
    [ProtoInclude(101, typeof(SettingsFileOperationRequest))]
    [KnownType(typeof(GenericFileOperationRequest))]
    [KnownType(typeof(SettingsFileOperationRequest))]
    public abstract class FileOperationRequest
    {
        protected FileOperationRequest() { }
    }
}
