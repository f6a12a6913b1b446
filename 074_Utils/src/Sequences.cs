/*
 * Joins any number of sequences, in argument order, into one lazy sequence by running SelectMany
 * over the array of sources.
 */
namespace PRIRORA.UtilsLib
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class Sequences
    {
        public static IEnumerable<T> Concat<T>(params IEnumerable<T>[] sequences)
        {
            return new ConcatenatedSequence<T>(sequences).Items;
        }

        private class ConcatenatedSequence<T>
        {
            private readonly IEnumerable<T>[] sources;
            /// <summary>
            /// Because this field is static in a generic class, there is one per T, and it is made
            /// on first read.
            /// </summary>
            private static Func<IEnumerable<T>, IEnumerable<T>> identitySelector;

            public ConcatenatedSequence(params IEnumerable<T>[] sources)
            {
                this.sources = sources;
            }

            public IEnumerable<T> Items
            {
                get
                {
                    IEnumerable<T>[] array = sources;
                    if (identitySelector == null)
                    {
                        identitySelector = Identity;
                    }

                    // Nothing is read until enumeration. A null source then throws, and changes
                    // made to the array before that are visible.
                    return array.SelectMany(identitySelector);
                }
            }

            private static IEnumerable<T> Identity(IEnumerable<T> source)
            {
                return source;
            }
        }
    }
}
