/*
 * Hands incoming values to a callback given at construction, passing null as the base
 * constructor's last argument; the overridden Input is the only path by which values reach that
 * callback.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.NetworkAdapterSetup
{
  public class AdapterSetupAssignerFunction : AssignerFunction
  {
    private readonly Action<IpSettingsValueEventArgs> m_settingsAction;

    public AdapterSetupAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, DisplayAs displayAs,
      Action<IpSettingsValueEventArgs> settingsAction) :
        base(name, regularity, regular, index, displayAs, null)
    {
      m_settingsAction = settingsAction;
    }

    protected override void Input(ValueEventArgs e)
    {
      // Values of any other event type are dropped, as are all values when no callback was
      // supplied.
      if(e is IpSettingsValueEventArgs args && m_settingsAction != null)
      {
        m_settingsAction(args);
      }
    }
  }
}
