/*
 * Pairs a FormatId with an optional display name, so ToString shows that name when one is given
 * and otherwise falls back to the format's own Name.
 */
namespace PRIRORA.SolraLor.ViewModels.Logicals {
    using NetworkTypes;

    public struct FormatDisplayWrapper {
        readonly string _name;

        readonly FormatId _formatId;

        public FormatDisplayWrapper(FormatId formatId, string name = null) {
            _formatId = formatId;
            _name = name;
        }

        public FormatId FormatId {
            get => _formatId;
        }

        public override string ToString() {
            return _name ?? FormatId.Name;
        }
    }
}
