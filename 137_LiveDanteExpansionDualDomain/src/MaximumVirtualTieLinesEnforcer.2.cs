namespace LiveDanteExpansion.DualDomain
{
  using System;
  using System.ComponentModel.Composition;
  using System.Diagnostics;
  using System.Linq;
  using DualDomainRouting;
  using Driver;
  using PRIRORA.Severity;

  /// <summary>
  /// Not marked Shared, so MEF uses its default creation policy. When any requirer needs maximum
  /// tie lines, it drops all dual-domain routes and clamps the count to the maximum.
  /// </summary>
  [Export(typeof (ILiveDanteExpansionInitComponent))]
  internal sealed class MaximumVirtualTieLinesEnforcer : ILiveDanteExpansionInitComponent
  {
    /// <summary>
    /// The <see cref="System.Diagnostics.TraceSource"/> to use for this type.
    /// </summary>
    private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("LiveDanteExpansion.DualDomain.AutoAdjustment.MaximumVirtualTieLinesEnforcer", SourceLevels.Information);

    /// <summary>
    /// The <see cref="DualDomainRoutesDropper"/>.
    /// </summary>
    private readonly DualDomainRoutesDropper routesDropper;

    /// <summary>
    /// The <see cref="IClampsLiveDanteExpansionVirtualTieLineCount"/>.
    /// </summary>
    private readonly IClampsLiveDanteExpansionVirtualTieLineCount countClamp;

    /// <summary>
    /// The collection of <see cref="IRequiresMaximumVirtualTieLines"/>.
    /// </summary>
    private readonly IRequiresMaximumVirtualTieLines[] requirers;

    /// <summary>
    /// The current state of <see cref="requirers"/>.
    /// </summary>
    private bool requiresMaximumVtls;

    /// <summary>
    /// Required constructor.
    /// </summary>
    /// <param name="routesDropper"> <see cref="DualDomainRoutesDropper"/>. </param>
    /// <param name="countClamp"> <see cref="IClampsLiveDanteExpansionVirtualTieLineCount"/>. </param>
    /// <param name="requirers"> <see cref="IRequiresMaximumVirtualTieLines"/> </param>
    [ImportingConstructor]
    private MaximumVirtualTieLinesEnforcer(DualDomainRoutesDropper routesDropper, [Import(AllowDefault = true)] IClampsLiveDanteExpansionVirtualTieLineCount countClamp,
      [ImportMany] System.Collections.Generic.IEnumerable<IRequiresMaximumVirtualTieLines> requirers)
    {
      // With no clamp or no requirers the instance stays inert: no fields are set and no
      // subscriptions are made, so Update is never called.
      if (countClamp == null) return;

      this.requirers = requirers.ToArray();
      if (this.requirers.Length == 0) return;

      this.routesDropper = routesDropper;
      this.countClamp = countClamp;
      foreach (IRequiresMaximumVirtualTieLines requiresMaximumVirtualTieLines in this.requirers)
        requiresMaximumVirtualTieLines.RequiresMaximumVtlsChanged += OnRequiresMaximumVtlsChanged;
      Update();
    }

    /// <summary>
    /// Updates the clamp when whether any devices require <see cref="IRequiresMaximumVirtualTieLines.RequiresMaximumVtls">maximum virtual tie lines</see> changes.
    /// </summary>
    private void Update()
    {
      // Any single requirer is enough to force the maximum.
      bool anyRequiresMaximum = requirers.Any(requirer => requirer.RequiresMaximumVtls);

      // Acts only when the aggregate flag changes, so repeated events from other requirers do
      // nothing.
      if (anyRequiresMaximum == requiresMaximumVtls) return;

      requiresMaximumVtls = anyRequiresMaximum;
      if (requiresMaximumVtls)
      {
        traceSource.TraceEvent(TraceEventType.Information, 0, "Dropping all dual-domain routes and configuring maximum VTLs on LDE.");
        // Routes are dropped before the clamp is set, so no route remains across the tie-line
        // change. Releasing the clamp drops nothing.
        routesDropper.DropAllDualDomainRoutes(@"Forcing maximum Virtual Tie Lines on Dante Expansion", @"Refresh");
      }

      countClamp.SetClampToMax(requiresMaximumVtls);
    }

    /// <summary>
    /// Event handler for <see cref="IRequiresMaximumVirtualTieLines.RequiresMaximumVtlsChanged"/>.
    /// </summary>
    /// <param name="sender"> See <see cref="EventHandler.Invoke(object,EventArgs)"/>. </param>
    /// <param name="e"> See <see cref="EventHandler.Invoke(object,EventArgs)"/>. </param>
    private void OnRequiresMaximumVtlsChanged(object sender, EventArgs e)
    {
      Update();
    }
  }
}
