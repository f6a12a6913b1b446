namespace AudioServer
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Globalization;
  using System.Linq;
  using System.Text;

  using PRIRORA.AssignerLib;
  using PRIRORA.AudioServer.Settings;
  using PRIRORA.CmdInterp;
  using PRIRORA.ConsoleIO;
  using PRIRORA.GenericFunctionLib;
  using PRIRORA.SolraLor;
  using PRIRORA.SolraLor.Domains;
  using PRIRORA.NetworkTypes;
  using PRIRORA.PatchRouting;
  using PRIRORA.Severity;
  using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
  using PRIRORA.UtilsLib;

  /// <summary>
  ///   A generator to create a editable class for controlling a specified value.
  /// </summary>
  /// <typeparam name="T">The value to be controlled.</typeparam>
  internal class IconInfo<T>
    : EnumGenericFunction<T>
    where T : struct
  {
    #region Static Fields

    /// <summary>
    /// The trace source is static, so every closed type IconInfo&lt;T&gt; gets its own log named
    /// after T.
    /// </summary>
    private static readonly SeverityTraceSource parentLog = new SeverityTraceSource(
      "EnumSettingsFunction<" + typeof(T) + ">",
      SourceLevels.Information);

    #endregion

    #region Constructors and Destructors

    /// <summary>
    ///   Initializes a new instance of the EnumSettingsFunction class.
    ///   Create a settings function that can manage a settings value parameter.
    /// </summary>
    /// <param name="configTrailer">A descriptive name for the setting.</param>
    /// <param name="dialogName">Any options for the function.</param>
    /// <param name="tagContext">The initial value of this setting.</param>
    /// <param name="optionsPosition">The command environment to add console commands to for controlling the new setting.</param>
    /// <param name="stateDatabase">The storage type to use.</param>
    /// <param name="controlServer">The allowed values of this setting.</param>
    public IconInfo(
      string configTrailer,
      string[] dialogName,
      EnumValueEventArgs<T> tagContext,
      CmdLevel optionsPosition = null,
      SettingsStorageClass stateDatabase = SettingsStorageClass.ShowfileStorage,
      IEnumerable<T> controlServer = null)
      : base(tagContext, controlServer)
    {
      // The assigner is always registered at Basic regularity with index and sub index zero, so
      // these settings sit outside per-channel addressing.
      this.SetFunctions(
        new EnumGenericAssignerFunction<T>(
          configTrailer,
          AssignerRegularity.Basic,
          0,
          0,
          dialogName,
          this,
          DisplayAs.CalDisplay),
        SettingsFunctionResources.MakeGenericStorage(stateDatabase, this),
        new NoGenericGrouping(this));

      // Create the commands for this setting where an environment is provided.
      if (optionsPosition != null)
      {
        // Console commands are only registered when a command level is given; the help text lists
        // every member of T with its integer value.
        optionsPosition.AddCmd(
          new Cmd(
            "SET" + configTrailer,
            "Sets the " + configTrailer,
            this.BuildForm,
            new MandatoryArgument(
              "value",
              "The new value for this setting:\n" + GeneratePartition())));
        // The SHow command ignores its arguments and prints every value of T, marking the current
        // one.
        optionsPosition.AddCmd(
          new Cmd(
            "SHow" + configTrailer,
            "Shows the " + configTrailer,
            this.DetachClient));
      }
    }

    #endregion

    #region Public Events

    public event EventHandler idAvailable;

    #endregion

    #region Methods

    private void OpenGroup()
    {
      this.idAvailable?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    ///   When overridden in a derived class, handle any updates to
    ///   control hardware and assigner function device class.
    /// </summary>
    protected override void UpdateHardware()
    {
      // Listeners are notified before the change is logged, so an exception thrown by a handler
      // prevents the trace line.
      this.OpenGroup();

      parentLog.TraceEvent(
        TraceEventType.Information,
        0,
        "Setting \"{0}\" changed to {1}",
        this.GenericAssignerFunction.Name,
        this.CurrentEnumValue.EnumValue);
    }

    /// <summary>
    ///   Generate a text documenting the available values of this setting function.
    /// </summary>
    /// <returns>The generated text.</returns>
    private static string GeneratePartition()
    {
      var text = new StringBuilder();

      // Enum.GetValues returns members sorted by their unsigned underlying value, not in
      // declaration order. Convert.ToInt32 throws OverflowException for members outside the int
      // range, such as a large ulong value.
      foreach (T value in Enum.GetValues(typeof(T)))
      {
        text.AppendFormat(
            "  {0} = {1}",
            Convert.ToInt32(value, CultureInfo.CurrentCulture),
            value)
          .AppendLine();
      }

      return text.ToString();
    }

    /// <summary>
    ///   Build the form with the specified settings value.
    /// </summary>
    /// <param name="formatCancel">The collection of user command arguments provide to this command.</param>
    private void BuildForm(UserArgumentValues formatCancel)
    {
      T value;
      // On an unparsable or missing value the setting is left unchanged and only a console message
      // is printed.
      if (!formatCancel.GetEnumValueForArgument("value", out value))
      {
        Console.WriteLine(@"No valid new value specified for this setting");
        return;
      }

      // The command marks the new value as coming from hardware, which is the same origin used for
      // updates that originate outside the console surface.
      this.SetValue(new EnumValueEventArgs<T>(value), false, FunctionNewValueOrigin.Hardware);
    }

    /// <summary>
    ///   Show the available values of this setting and mark the current one.
    /// </summary>
    /// <param name="formatCancel">The collection of user command arguments provide to this command.</param>
    private void DetachClient(UserArgumentValues formatCancel)
    {
      // Build the collection of values for this item.
      foreach (T item in Enum.GetValues(typeof(T)).Cast<T>())
      {
        Console.WriteLine(
          @"{0}: {1}{2}",
          Convert.ToInt32(item, CultureInfo.CurrentCulture),
          item,
          item.Equals(this.CurrentEnumValue.EnumValue) ? @" <-- Current value" : string.Empty);
      }
    }

    #endregion
  }
}
