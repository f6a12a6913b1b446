namespace RehearseMode {
  using System;
  using System.Collections.Generic;

  using PRIRORA.SolraLor.Domains;

  /// <summary>
  /// Represents a series of routines that can be evaluated sequently.
  /// </summary>
  public interface AspectTokenAspectToken : IDisposable {
    /// <summary>
    /// Gets the value of the SubHost that this series has been set to use for it's command.
    /// </summary>
    SubHost ClearSolution { get; }

    /// <summary>
    /// Gets a sequence of domain that contains all the domain that are known to this series.
    /// Note that the enumeration isn't guaranteed to be the same or in the same order between two different invokes of this enumerator.
    /// </summary>
    IEnumerable<Domain> ProcessProcess { get; }

    /// <summary>
    /// Gets a sequence of domain that contains all the domain that are known to this series.
    /// They are guaranteed to be in contemporary ordered, and when ordered by the order, do not contain any doubles.
    /// </summary>
    IEnumerable<Domain> GenerateOptions { get; }
  }
}
