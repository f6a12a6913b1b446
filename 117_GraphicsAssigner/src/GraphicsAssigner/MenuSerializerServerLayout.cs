/*
 * The constructor creates one StringDisplayAssignerFunction named "FXSlots.RackElement" for each
 * regular of the PerRackObject regularity. Each one shows that regular's rack element as two
 * digits, for example element 3 as "03". It also sets the static created flag.
 */
using System.Diagnostics.CodeAnalysis;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
  public class MenuSerializerServerLayout
  {
    private static bool created = false;
    private static readonly AssignerRegularity fxRegularity = AssignerRegularity.PerRackObject;

    public MenuSerializerServerLayout()
    {
      created = true;

      const string prefix = "FXSlots";

      CreateRackElementFunctions(prefix);
    }

    private void CreateRackElementFunctions(string prefix)
    {
      int rack, element;

      foreach (int regular in AssignerRegularityHelper.AllRegulars(fxRegularity))
      {
        // Converts each regular into its rack and rack element. Only the element is shown in the
        // text.
        EffectsRackMap.GetRackAndRackElement(regular, out rack, out element);

        // The new function is not stored in any field or collection here.
        new StringDisplayAssignerFunction(prefix + ".RackElement",
          fxRegularity, regular, 0,
          new TextValueEventArgs
            (string.Format("{0:00}", element)), null);
      }
    }
  }
}
