using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
  /// <summary>
  /// Passes integer knob values to every registered bar; other value types are ignored.
  /// </summary>
  class ToolbarEventArgs : AssignerFunction
  {
    #region Private Fields

    private HashSet<ViewProvider> m_bars;

    #endregion Private Fields
    #region Public Constructors

    public ToolbarEventArgs(string label, AssignerRegularity regularity, int regular, int subid)
      : base(label, regularity, regular, subid, DisplayAs.Numeric, new IntValueEventArgs(-1),
        InputValidity.Enabled, OutputValidity.Enabled, DisplayUnits.NotAssigned, LedColourType.NotAssigned, true)
    {
      m_bars = new HashSet<ViewProvider>();
    }

    #endregion Public Constructors
    #region Internal Methods

    internal void GenerateStream(ViewProvider bar)
    {
      lock (m_bars)
      {
        m_bars.Add(bar);
      }
    }

    /// <summary>
    /// Knob Encoder values can be fed into this function to allow selection
    /// of the a Preset Recall Function.
    /// </summary>
    /// 
    /// <param name="newVal">
    /// An Integer value fed into this function.
    /// </param>
    /// 
    protected override void Input(ValueEventArgs newVal)
    {
      var val = newVal as IntValueEventArgs;
      if (val != null)
      {
        List<ViewProvider> bars;
        lock (m_bars)
        {
          // A copy is taken under the lock so bars run without holding it and registration during
          // the loop cannot break the enumeration.
          bars = m_bars.ToList();
        }

        foreach (ViewProvider bar in bars)
          bar.DisableStub(val.IntValue);
      }
    }

    #endregion Internal Methods
  }
}
