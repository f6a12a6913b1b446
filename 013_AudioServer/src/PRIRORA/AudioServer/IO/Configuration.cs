/*
 * Holds the serializable snapshot type for IO configuration: a data-contract Memento extending
 * ProjectMemento that carries one InternalIOSettings array and three CardConfiguration arrays, for
 * LocalMadi, EffectsLoop and Blacklight cards.
 */
using System.Runtime.Serialization;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;


namespace PRIRORA.AudioServer.IO {
    public sealed class Configuration {

        #region memento

        /// <summary>
        /// Under DataContract only members marked DataMember are serialized, so a new property
        /// needs the attribute to be stored. The property names become the element names.
        /// </summary>
        [DataContract]
        public class Memento : ProjectMemento {

            [DataMember]
            public InternalIOSettings[] InternalIOSettings { get; set; }

            [DataMember]
            public CardConfiguration[] LocalMadiCardConfigurations { get; set; }

            [DataMember]
            public CardConfiguration[] EffectsLoopCardConfigurations { get; set; }

            [DataMember]
            public CardConfiguration[] BlacklightCardConfigurations { get; set; }
        }

        #endregion

    }

}
