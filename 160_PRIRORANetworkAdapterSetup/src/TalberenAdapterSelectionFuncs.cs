/*
 * Sets up two per-console assigner functions for Talberen adapters: a read-only list of available
 * adapter names and a text selection. The constructor fills both from the NetworkAdapters
 * singleton. AdapterSelectionChange is passed to the selection function as its handler. It saves
 * the chosen name and sends that name back out through the same function.
 */
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkAdapterSetup
{
  public class TalberenAdapterSelectionFuncs
  {
    private readonly TextAssignerFunction m_adapterNameSelectionFunction;
    private readonly ReadonlyStringListAssignerFunction m_availableAdaptersFunction;

    public TalberenAdapterSelectionFuncs()
    {
      m_adapterNameSelectionFunction = new TextAssignerFunction("Lan AdapterSelection", AssignerRegularity.PerConsole,
        0, 0, new TextValueEventArgs(""),  AdapterSelectionChange);

      m_availableAdaptersFunction = new ReadonlyStringListAssignerFunction("Lan AdapterNamesList", 
        AssignerRegularity.PerConsole, 0, 0, new StringListValueEventArgs(), null);

      // With no Talberen adapters, both controls keep their empty initial values.
      if (Singleton<NetworkAdapters>.Instance.TalberenAdapters != null)
      {
        // The names are copied into a list before they are sent.
        var allNames = Singleton<NetworkAdapters>.Instance.TalberenAdapters.AvailableAdapterNames.ToList();
        m_availableAdaptersFunction.SendValue(allNames);
        m_adapterNameSelectionFunction.SendValue(Singleton<NetworkAdapters>.Instance.TalberenAdapters.DetectedAdapterName);
      }
    }

    private void AdapterSelectionChange(string selectedAdapterName)
    {
      // When no Talberen adapters exist, the chosen name is neither saved nor sent.
      if (Singleton<NetworkAdapters>.Instance.TalberenAdapters != null)
      {
        Singleton<NetworkAdapters>.Instance.TalberenAdapters.SaveCurrentTalberenAdapterName(selectedAdapterName);
        m_adapterNameSelectionFunction.SendValue(selectedAdapterName);
      }
    }
  }
}
