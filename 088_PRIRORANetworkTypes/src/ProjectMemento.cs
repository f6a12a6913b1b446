using System.Runtime.Serialization;
using ProtoBuf;


namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// A class of project data that can be stored somewhere. 
    /// For example AssignerCoreConfigMemento and MonitorModeMemento.
    /// </summary>
    [DataContract]
    public abstract class ProjectMemento
    {
        /// <summary>
        /// Protected, so only derived memento types can be created.
        /// </summary>
        protected ProjectMemento() { }
    }
}
