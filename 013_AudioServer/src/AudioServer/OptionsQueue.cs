/*
 * An integer assigner function with a single "Out" legend; it forwards input values to a Matrix
 * through LoadPage and shows the value of matrix.RemoveDisk on its displays.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
  internal class OptionsQueue
    : IntAssignerFunction
  {
    static readonly string[] legends =
      new[]
      {
        "Out"
      };

    readonly Matrix matrix;

    public OptionsQueue(string name, AssignerRegularity regularity, int regular, int instance, Matrix matrix, int minValue, int maxValue)
      : base(name, regularity, regular, instance, DisplayAs.DisplayAsString, null, minValue, maxValue, InputValidity.InputValidUnknown, OutputValidity.OutputValidUnknown)
    {
      this.matrix = matrix;
      AddLegends(legends);
      // Pushes the matrix value to displays at construction; calling DisconnectReference again
      // refreshes them.
      DisconnectReference();
    }

    protected override void IntInput(IntValueEventArgs e)
    {
      matrix.LoadPage(e.IntValue);
    }

    public void DisconnectReference()
    {
      SendToDisplays(new IntValueEventArgs(matrix.RemoveDisk));
    }
  }
}
