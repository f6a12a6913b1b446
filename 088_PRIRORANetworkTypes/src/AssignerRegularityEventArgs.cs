// Ignore Spelling: Regularity

using System;

namespace PRIRORA.NetworkTypes {
    /// <summary>
    /// Event data that carries one AssignerRegularity value, set once in the constructor and
    /// exposed read-only through Regularity.
    /// </summary>
    public class AssignerRegularityEventArgs : EventArgs {
        private readonly AssignerRegularity m_regularity;

        public AssignerRegularity Regularity {
            get { return m_regularity; }
        }

        public AssignerRegularityEventArgs(AssignerRegularity regularity) {
            m_regularity = regularity;
        }
    }


    /// <summary>
    /// Adds an Int32 Regular value to the base event data; the regularity is stored by the base
    /// constructor and neither value can change afterwards.
    /// </summary>
    public class AssignerRegularityRegularEventArgs : AssignerRegularityEventArgs {
        private readonly Int32 m_regular;

        public Int32 Regular {
            get { return m_regular; }
        }

        public AssignerRegularityRegularEventArgs(AssignerRegularity regularity, Int32 regular) : base(regularity) {
            m_regular = regular;
        }
    }
}
