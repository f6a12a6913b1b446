/*
 * PluginDesigner is an enum assigner over DynamicsFilterShape that passes each incoming shape
 * value to the WindowList's TestPage. Input of any other value type is dropped.
 */
namespace AudioServer
{
  using PRIRORA.AssignerLib;
  using PRIRORA.NetworkTypes;

  using PRIRORA.AudioServer.ProcessingBlockLib;

  internal class PluginDesigner
    : EnumAssignerFunction<DynamicsFilterShape>
  {
    #region Fields

    private readonly WindowList childSyncObject;

    #endregion

    #region Constructors and Destructors

    /// <summary>
    /// optValues[0] becomes the initial value, so optValues must hold at least one entry; an empty
    /// array throws during construction.
    /// </summary>
    public PluginDesigner(
      string configTrailer,
      AssignerRegularity driveId,
      int boxHandle,
      int maxActions,
      string[] valueIndex,
      WindowList valuesPosition,
      DynamicsFilterShape[] optValues)
      : base(configTrailer, driveId, boxHandle, maxActions, optValues[0], optValues)
    {
      this.AddLegends(valueIndex);

      this.childSyncObject = valuesPosition;
    }

    #endregion

    #region Methods

    private void ReduceView()
    {
    }

    protected override void Input(ValueEventArgs e)
    {
      var evRx = e as EnumValueEventArgs<DynamicsFilterShape>;

      if (evRx != null)
      {
        this.childSyncObject.TestPage(evRx.EnumValue);
      }
    }

    #endregion
  }
}
