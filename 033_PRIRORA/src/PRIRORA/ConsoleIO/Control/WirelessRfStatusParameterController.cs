/*
 * Shows a wireless RF status value on an int parameter controller, with storage and grouping both
 * set to none. Slave functions read their values from the hardware. After each hardware update, a
 * slave asks all its grouping masters to recompute. Each master then displays the smallest value
 * among its output-enabled slaves.
 */
using System.Linq;

using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.GenericControl.GenericFunctions;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;


namespace PRIRORA.ConsoleIO.Control
{
  public sealed class WirelessRfStatusParameterController : IntParameterController
  {
    public WirelessRfStatusParameterController(FunctionId functionId) : base(new RfStatusFunction(functionId))
    {
      // InitialiseDisplay runs after the base constructor has taken the function, so a master
      // displays the slave minimum from the start.
      PriroraAssert.Assert(functionId != null, "functionId != null");

      ((RfStatusFunction)GenericFunction).InitialiseDisplay();
    }

    protected override bool AppliesValueToParameterUponAttachmentAsPrimaryStateRecaller
    {
      get { return false; }
    }

    protected override bool AppliesParameterValuesViaGroupingMasterWhenMonoSlave
    {
      get { return false; }
    }

    #region            Generic Function


    [Storage("None")]
    [Grouping("None")]
    [ActionLinkable(true)]
    private sealed class RfStatusFunction : ParameterControlIntRealGenericFunction
    {
      private static readonly string[] _keyPath = { "RfSt", "RF Status" };
      private readonly bool _isSlaveRegularity;

      public RfStatusFunction(FunctionId functionId) : base(0, 0, byte.MaxValue)
      {
        // The regularity is captured once, and it decides whether this function reports to masters
        // (slave) or displays a minimum (master).
        _isSlaveRegularity = functionId.Regularity.IsSlaveRegularity();

        SetFunctions(new KnobGenericAssignerFunction(functionId,
                                                     DisplayAs.DisplayAsInt,
                                                     _keyPath,
                                                     this),
                     new NoGenericStorage(this),
                     new NoGroupingMasterSlaveGenericGrouping(this));
      }

      protected override void UpdateHardware()
      {
        base.UpdateHardware();

        // Only slaves propagate upward, so updates made on a master never start a recompute.
        if(_isSlaveRegularity)
        {
          UpdateGroupingMasters();
        }
      }

      internal void InitialiseDisplay()
      {
        if(!_isSlaveRegularity)
        {
          DisplayMinimumSlaveValue();
        }
      }

      private void DisplayMinimumSlaveValue()
      {
        PriroraAssert.Assert(!_isSlaveRegularity);

        var controller = ParameterController as WirelessRfStatusParameterController;
        if(controller != null)
        {
          // Only RfStatusFunction slaves with output enabled are included. For example, enabled
          // slaves at 120 and 90 and a disabled one at 5 display 90.
          var slaveValues = (from slave in controller.GetSlaveParameterControllerFunctions(out _).OfType<RfStatusFunction>()
                             where slave.ParameterController.OutputEnabled
                             select slave.CurrentIntValue).ToArray();

          // If no slave is enabled, the display keeps its previous value, because Min would throw
          // on an empty array.
          if(slaveValues.Any())
          {
            GenericAssignerFunction.ForceDisplay(new RealValueEventArgs(slaveValues.Min()));
          }
        }
      }

      private void UpdateGroupingMasters()
      {
        // Every grouping master function is cast to RfStatusFunction and asked to recompute its
        // displayed minimum.
        PriroraAssert.Assert(_isSlaveRegularity);

        (ParameterController as WirelessRfStatusParameterController)?.ForAllGroupingMasterFunctions(f => ((RfStatusFunction)f).DisplayMinimumSlaveValue());
      }
    }

    #endregion
  }
}
