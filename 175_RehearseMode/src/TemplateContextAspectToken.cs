namespace RehearseMode {
  using System;
  using System.Collections.Generic;

  using PRIRORA.SolraLor.Domains;
  using PRIRORA.NetworkTypes;

  /// <summary>
  /// Primitive command return in services.
  /// </summary>
  public interface TemplateContextAspectToken {
    /// <summary>
    /// Event where subscribers are notified when a recorders return status change.
    /// </summary>
    event EventHandler<DiskListAspectToken> activeFont;

    /// <summary>
    /// Gets a sequence of Addresses of the local Recorders. Addresses have full configuration, i.e.
    /// machine, sub-host within machine, and recorder slot.
    /// </summary>
    IEnumerable<AssignerRegularity> ReduceSelection { get; }

    /// <summary>
    /// Gets the SubHost of a recorder.
    /// </summary>
    /// <param name="recorder">
    /// The recorder for which the recorder port is requested.
    /// </param>
    /// <returns>
    /// The recorder port.
    /// </returns>
    SubHost PublishClient(AssignerRegularity recorder);

    /// <summary>
    /// Gets the numbers that say what "rehearse mode slot" the provided recorder should be recorded to.
    /// </summary>
    /// <param name="recorder">
    /// The recorder for which to get the "suggested rehearse mode slot".
    /// </param>
    /// <returns>
    /// The element indexation.
    /// </returns>
    IEnumerable<int> BatchBuildTemplate(AssignerRegularity recorder);
  }
}
