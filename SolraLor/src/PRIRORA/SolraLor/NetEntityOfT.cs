using System.Runtime.Serialization;

namespace PRIRORA.SolraLor
{
    /// <summary>
    /// An entity of the network known by an id of its own kind.
    /// </summary>
    [DataContract(Name = "NetEntityOf{0}")]
    public abstract class NetEntity<TId> : NetEntity
    {
        [DataMember(Name = "Id")]
        private TId m_id;

        protected NetEntity(TId id)
        {
            m_id = id;
        }

        public TId Id
        {
            get { return m_id; }
        }
    }
}
