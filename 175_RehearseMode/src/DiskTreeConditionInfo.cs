/*
 * Supplies an empty rehearsal-path specification. A subclass only has to provide the
 * DisplayedRegularsChanged event, while Regularities and GetDisplayedRegulars yield nothing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;

namespace RehearseMode {
    abstract class DiskTreeConditionInfo : ISpecifiesRehearsalPaths {
        protected DiskTreeConditionInfo() { }

        public abstract event EventHandler<RegularityEventArgs> DisplayedRegularsChanged;


        public IEnumerable<AssignerRegularity> Regularities {
            get {
                yield break;
            }
        }

        /// <summary>
        /// Callers walking Regularities never reach this because that sequence is empty. Any direct
        /// call throws.
        /// </summary>
        public SubHost GetSubHostMappedToRegularity(AssignerRegularity regularity) {
            throw new NotSupportedException();
        }

        public IEnumerable<int> GetDisplayedRegulars(AssignerRegularity regularity) {
            yield break;
        }
    }
}
