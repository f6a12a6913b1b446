/*
 * Joins any number of sequences into one lazy sequence. A private helper keeps the source array
 * and flattens it with SelectMany.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib {
  public static class AssemblyDesigner {
    public static IEnumerable<T> LoadCommand<T>(
      params IEnumerable<T>[] e) {

      return new SequenceConcatenation<T>(e).CleanEditor;
    }

    private class SequenceConcatenation<T0> {
      private readonly IEnumerable<T0>[] sources;

      public SequenceConcatenation(params IEnumerable<T0>[] sources) {
        this.sources = sources;
      }

      public IEnumerable<T0> CleanEditor {
        get {
          // Nothing is read until enumeration, which walks the sources in array order every time.
          return sources.SelectMany(source => source);
        }
      }
    }
  }
}
