using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib {
    /// <summary>
    /// Network specific Control Id, where Device is a required identifier for associating with other controls on different physical Assigners, and Location may be used to distinguish between two different Network Control of any Regularity on a single device (e.g. an input and output host might both have a Network Serial Bus on a single device).
    /// </summary>
    /// <seealso cref="ControlId"/>
    /// <seealso cref="AssignerControlLocation"/>
    public class NetworkControlId : ControlId {
        /// <inheritdoc cref="ControlId(string,AssignerRegularity,int,int)"/>
        public NetworkControlId(string name, AssignerRegularity regularity, int regular, int index,
            AssignerControlLocation location = AssignerControlLocation.Here) : base(name, regularity, regular, index) {
            Location = location;
        }

        /// <summary>
        /// Convert Function's ControlId to a Network Control by extracting its device. Optionally specify the location of the conversion (if otherwise the default Location it will be used).
        /// </summary>
        /// <param name="controlId">used to copy the ControlId properties</param>
        /// <param name="location">overrides the default location and causes a NetworkControlId to be created irrespective of the input type.</param>
        public NetworkControlId(ControlId controlId, AssignerControlLocation? location = null)
            : base(controlId) {
            // Precedence: an explicit location first, then the source's Location if it is already
            // a NetworkControlId, otherwise Default.
            Location = location ?? (
                          controlId is NetworkControlId networkControlId ?
                              networkControlId.Location :
                              AssignerControlLocation.Here);
        }

        /// <summary>
        /// Location of the control keyed to this Id. This allows a caller to know where a control resides when it is speaking directly about the control.
        /// </summary>
        public AssignerControlLocation Location { get; }
        
        /// <inheritdoc />
        public override string ToString() {
            return base.ToString() + " " + Location;
        }

        /// <summary>
        /// Whether two NetworkControlIds are equal including their Location.
        /// </summary>
        /// <param name="other">what to compare to this</param>
        /// <returns>whether the device, location, regular, index and regularity are the same</returns>
        public bool Equals(NetworkControlId other) {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Exact type match is required, so a subclass never equals this type even if its
            // fields match.
            if (other.GetType() != GetType()) return false;
            // The base comparison plus Location. The same base Id at two locations counts as two
            // different Ids.
            return base.Equals(other) && Location == other.Location;
        }
        /// <inheritdoc />
        public override bool Equals(object obj) {
            return Equals(obj as NetworkControlId);
        }
        /// <inheritdoc />
        public override int GetHashCode() {
            // XOR keeps equal Ids hashing equally, since equality requires both parts to match.
            return base.GetHashCode() ^ Location.GetHashCode();
        }
    }
}
