/*
 * Abstract base for Blacklight port controllers that holds the port driver and a function-id
 * builder made from it. In the broadcast family it also creates an error-state reporter; otherwise
 * that property returns null. InitControl registers the port-name and fitted functions and, for
 * broadcast only, the signal-lock and redundancy functions. It always creates a
 * RedundancyReporter. Subclasses call base.InitControl first.
 */
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.Blacklight.GenericControl.Reporting;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl.Reporting;
using PRIRORA.UtilsLib;

namespace Blacklight.GenericControl
{
  internal abstract class BlacklightPortController : Controller
  {
    private readonly BlacklightPortDriver driver;
    private readonly BlacklightPortErrorStateReporter errorStateReporter;
    private readonly BlacklightPortFunctionIdBuilder functionIdBuilder;

    protected BlacklightPortController(BlacklightPortDriver driver)
    {
      PriroraAssert.Assert(driver != null);
      this.driver = driver;
      // The Driver property is read only after the field is assigned, so its assertion holds here.
      functionIdBuilder = new BlacklightPortFunctionIdBuilder(Driver);
      if (Options.Options.IsBroadcastFamily)
      {
        errorStateReporter = new BlacklightPortErrorStateReporter(this.driver);
      }
    }

    public BlacklightPortDriver Driver
    {
      get
      {
        PriroraAssert.Assert(driver != null);
        return driver;
      }
    }

    /// <summary>
    /// Null unless Options.Options.IsBroadcastFamily was true when the controller was constructed.
    /// </summary>
    public BlacklightPortErrorStateReporter BlacklightPortErrorStateReporter
    {
      get
      {
        return errorStateReporter;
      }
    }

    protected BlacklightPortFunctionIdBuilder FunctionIdBuilder
    {
      get
      {
        return functionIdBuilder;
      }
    }

    public override void InitControl()
    {
      base.InitControl();
      new HardwareComponentNameAssignerFunction(FunctionIdBuilder.BuildFunctionId("PortName"), driver);
      new HardwareIsFittedAssignerFunction(FunctionIdBuilder.BuildFunctionId("PortIsFitted"), driver);
      if (Options.Options.IsBroadcastFamily)
      {
        new SignalLockAssignerFunction(FunctionIdBuilder.BuildFunctionId("BlacklightPortSignalLock"), driver);
        new RedundancyAssignerFunction(FunctionIdBuilder.BuildFunctionId("BlacklightPortRedundancy"), driver);
      }
      // Created whatever the product family, unlike the two assigner functions above it.
      new RedundancyReporter(driver);
    }
  }
}
