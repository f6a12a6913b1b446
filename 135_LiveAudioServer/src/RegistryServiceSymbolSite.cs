#nullable enable
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
    /// <summary>
    /// Value type describing where a parameter lives; copies are independent, so setting a property
    /// on a copy does not change the original.
    /// </summary>
    public struct RegistryServiceSymbolSite
    {
        private AssignerRegularity regularity;

        private int regular;

        private int index;

        private AutoSection autoSection;

        /// <summary>
        /// The AssignerRegularity which the parameter belongs to.
        /// </summary>
        public AssignerRegularity Regularity
        {
            get => regularity;
            set => regularity = value;
        }

        /// <summary>
        /// The index of the <see cref="Regularity"/> which the parameter belongs to.
        /// </summary>
        public int Regular
        {
            get => regular;
            set => regular = value;
        }

        /// <summary>
        /// The range index of the parameter.
        /// </summary>
        public int Index
        {
            get => index;
            set => index = value;
        }

        /// <summary>
        /// The PRIRORA.NetworkTypes.AutoSection which the parameter belongs to.
        /// </summary>
        public AutoSection AutoSection
        {
            get => autoSection;
            set => autoSection = value;
        }

        /// <summary>
        /// Builds a memento that carries this parameter's location (regularity, regular, range
        /// index and section) together with the given name and value. Being a struct, the location
        /// fields are copied into each new memento.
        /// </summary>
        public SnapshotStorageGenericStorage.SnapshotGenericStorageMemento DisconnectBitmap(string name, ValueEventArgs value)
        {
            return new SnapshotStorageGenericStorage.SnapshotGenericStorageMemento
            {
                Regularity = Regularity,
                Regular = Regular,
                Index = Index,
                AutoSection = AutoSection,
                Name = name,
                Value = value
            };
        }
    }
}
