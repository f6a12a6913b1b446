/*
 * WindowFactory is a generic enum assigner that adds the given legends and raises reasonAvailable
 * with each incoming value of type T. Events of any other value type, and calls with no
 * subscribers, have no effect.
 */
namespace AudioServer
{
  using System;

  using PRIRORA.AssignerLib;
  using PRIRORA.NetworkTypes;

  internal class WindowFactory<T>
    : EnumAssignerFunction<T>
    where T : struct, System.Enum
  {
    #region Constructors and Destructors

    public WindowFactory(
      string configTrailer,
      AssignerRegularity driveId,
      int boxHandle,
      int maxActions,
      T state,
      string[] valueIndex)
      : base(configTrailer, driveId, boxHandle, maxActions, state)
    {
      this.AddLegends(valueIndex);
    }

    #endregion

    #region Public Events

    public event Action<T> reasonAvailable;

    #endregion

    #region Methods

    protected override void Input(ValueEventArgs e)
    {
      var aArgs = e as EnumValueEventArgs<T>;

      if (aArgs != null)
      {
        this.reasonAvailable?.Invoke(aArgs.EnumValue);
      }
    }

    #endregion
  }
}
