/*
 * Shows a wireless battery status value on an int parameter controller, with storage and grouping
 * both set to none. Slave functions read values from the hardware. After each hardware update, a
 * slave tells every grouping master to recompute. A master then displays the lowest value among
 * its output-enabled slaves.
 */
using System.Linq;

using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.GenericControl.GenericFunctions;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;


namespace PRIRORA.ConsoleIO.Control
{
  public sealed class WirelessBatteryStatusParameterController : IntParameterController
  {
    public WirelessBatteryStatusParameterController(FunctionId functionId) : base(new BatteryStatusFunction(functionId))
    {
      // The constructor calls InitialiseDisplay after the base constructor has attached the
      // function, so a master shows the slave minimum straight away.
      PriroraAssert.Assert(functionId != null, "functionId != null");

      ((BatteryStatusFunction)GenericFunction).InitialiseDisplay();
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
    private sealed class BatteryStatusFunction : ParameterControlIntRealGenericFunction
    {
      private static readonly string[] _keyPath = { "BtSt", "Battery Status" };
      private readonly bool _isSlaveRegularity;

      public BatteryStatusFunction(FunctionId functionId) : base(0, 0, byte.MaxValue)
      {
        // The regularity is read once, and it decides whether this function reports to masters
        // (slave) or shows a minimum (master).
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

        // Only slaves push changes upward. A master's own updates do not trigger a recompute.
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

        var controller = ParameterController as WirelessBatteryStatusParameterController;
        if(controller != null)
        {
          // Only slaves of the same function type whose controller has output enabled count. For
          // example, enabled slaves at 40 and 75 and a disabled slave at 10 give a display of 40.
          var slaveValues = (from slave in controller.GetSlaveParameterControllerFunctions(out _).OfType<BatteryStatusFunction>()
                             where slave.ParameterController.OutputEnabled
                             select slave.CurrentIntValue).ToArray();

          // With no enabled slaves the display is left unchanged, because Min would throw on an
          // empty array.
          if(slaveValues.Any())
          {
            GenericAssignerFunction.ForceDisplay(new RealValueEventArgs(slaveValues.Min()));
          }
        }
      }

      private void UpdateGroupingMasters()
      {
        // Every grouping master function is cast to BatteryStatusFunction and asked to recompute
        // its displayed minimum.
        PriroraAssert.Assert(_isSlaveRegularity);

        (ParameterController as WirelessBatteryStatusParameterController)?.ForAllGroupingMasterFunctions(f => ((BatteryStatusFunction)f).DisplayMinimumSlaveValue());
      }
    }

    #endregion
  }
}
