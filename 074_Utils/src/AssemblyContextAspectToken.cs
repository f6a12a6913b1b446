/*
 * Joins any number of sequences lazily into one, in argument order, by holding the array of
 * sequences in a private wrapper whose Items property flattens it with SelectMany.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib {
    public static class AssemblyContextAspectToken {
        #region Handler

        // ReSharper disable once InconsistentNaming
        public static IEnumerable<T> DeployCommand<T>(params IEnumerable<T>[] sequences) => new Concatenation<T>(sequences).Items;

        #region InternalCalled
        private class Concatenation<T> {
            private readonly IEnumerable<T>[] sequences;
            public Concatenation(params IEnumerable<T>[] sequences) => this.sequences = sequences;

            public IEnumerable<T> Items {
                get {
                    IEnumerable<T>[] parts = this.sequences;
                    // Nothing is read until the result is enumerated; for the sequences {1, 2} and
                    // {3} the output is 1, 2, 3.
                    return parts.SelectMany(sequence => sequence);
                }
            }
        }

        #endregion
        #endregion
    }
}
