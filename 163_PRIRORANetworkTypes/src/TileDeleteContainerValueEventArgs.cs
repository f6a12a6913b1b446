/*
 * Carries a TileDeleteContainer as a serialisable ValueEventArgs, and the container itself holds
 * three lists of integers for layers, banks and paths, in protobuf fields 1 to 3. Every list is
 * stored and exposed by reference and can be replaced through its setter. No rule ties the lengths
 * of the three lists together.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract, DataContract]
    public class TileDeleteContainerValueEventArgs : ValueEventArgs
    {
        [ProtoMember(1), DataMember]
        private TileDeleteContainer m_tileDeleteContainer;   

        /// <summary>
        /// The container is stored as given, and the public setter lets callers swap it later,
        /// including for null.
        /// </summary>
        public TileDeleteContainerValueEventArgs(TileDeleteContainer tileDeleteContainer)
        {
            m_tileDeleteContainer = tileDeleteContainer;
        }

        public TileDeleteContainerValueEventArgs()
        {
            //Deserialisation
        }

        public TileDeleteContainer TileDeleteContainer
        {
            get { return m_tileDeleteContainer; }
            set { m_tileDeleteContainer = value; }
        }
    }

    [ProtoContract, DataContract]
    public class TileDeleteContainer
    {
        [ProtoMember(1), DataMember]
        private List<int> m_layerRegulars;

        [ProtoMember(2), DataMember]
        private List<int> m_bankRegulars;

        [ProtoMember(3), DataMember]
        private List<int> m_pathRegulars;

        /// <summary>
        /// Keeps the three lists the caller passes in, without copying them, so any of them can be
        /// null when null is passed.
        /// </summary>
        public TileDeleteContainer(List<int> layerRegulars, List<int> bankRegulars, List<int> pathRegulars)
        {
            m_layerRegulars = layerRegulars;
            m_bankRegulars = bankRegulars;
            m_pathRegulars = pathRegulars;
        }

        /// <summary>
        /// Starts with three empty lists, so every property is non-null after this constructor.
        /// </summary>
        public TileDeleteContainer()
        {
            m_layerRegulars = new List<int>();
            m_bankRegulars = new List<int>();
            m_pathRegulars = new List<int>();
        }

        /// <summary>
        /// The getter returns the stored list itself, and the setter replaces it without any check,
        /// so null can be stored.
        /// </summary>
        public List<int> LayerRegulars
        {
            get { return m_layerRegulars; }
            set { m_layerRegulars = value; }
        }

        public List<int> BankRegulars
        {
            get { return m_bankRegulars; }
            set { m_bankRegulars = value; }
        }

        public List<int> PathRegulars
        {
            get { return m_pathRegulars; }
            set { m_pathRegulars = value; }
        }
    }
}
