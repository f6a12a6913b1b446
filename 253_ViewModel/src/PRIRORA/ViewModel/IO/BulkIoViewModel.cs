#region Using Directives

using System;
using System.Globalization;
using System.Linq;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.IO.Device;

#endregion

namespace PRIRORA.ViewModel.IO
{
  /// <summary>
  /// One bulk I/O with a name and route names, identified by a 1-based number that is fixed at
  /// construction.
  /// </summary>
  public class BulkIoViewModel : UIFramework.ViewModel, IIo, ILoadsInAssignerScope
  {
    private readonly int m_number;
    private NameViewModel m_name;
    private RouteNamesAssignerControlViewModel m_routeNames;

    public BulkIoViewModel(int number)
    {
      m_number = number;

      // Configure sub-objects
      UpdateConfigAndAddCommand();
    }

    public int Number
    {
      get
      {
        return m_number;
      }
    }

    public NameViewModel Name
    {
      get
      {
        return m_name;
      }

      private set
      {
        m_name = value;
      }
    }

    public RouteNamesAssignerControlViewModel RouteNames
    {
      get
      {
        return m_routeNames;
      }

      private set
      {
        m_routeNames = value;
      }
    }

    /// <summary>
    /// Intentionally empty, so the name prefix of the scope has no effect on this I/O.
    /// </summary>
    void IIo.ApplyDefaultNamePrefix(String scopeName)
    {
    }

    private void UpdateConfigAndAddCommand()
    {
      // Setup the name for the IO Assigner
      Name = new NameViewModel
      {
         Legend = "Name",
         GetDefaultValue = HideSymbolAndAddCommand
      };

      // Create the RouteNames view model
      RouteNames = new RouteNamesAssignerControlViewModel();

      // Add the IO's children
      AddChildren(Name, RouteNames);
    }

    /// <summary>
    /// The name control id is built from the scope prefix plus " Name " and the number, for example
    /// prefix "A" and number 3 give "A Name 3".
    /// </summary>
    public void LoadInScope(AssignerScope scope)
    {
      // Create an AssignerControl to handle name changes from the name view model
      EventAssignerControl assignerControl = RebuildFileAndAddCommand(scope);

      // A value has been received from the firmware. We display this directly
      assignerControl.PrepareChanged += DeleteFileAndAddCommand;
      // Firmware text is shown as it arrives. Values that are not text are ignored.
      assignerControl.DisplayChanged += PrintStreamAndAddCommand;

      // Send assignments for Route Names
      RouteNames.BuildAssignerControl(scope, " Route Names " + Number);
    }

    private EventAssignerControl RebuildFileAndAddCommand(AssignerScope scope)
    {
      return new EventAssignerControl(new ControlId(scope.NamePrefix + " Name " + Number, scope.Regularity, scope.Regular, scope.Index));
    }

    /// <summary>
    /// Edits are forwarded only while the control reports valid input. Otherwise RequestSetValue is
    /// cleared so edits stop going to the hardware.
    /// </summary>
    private void DeleteFileAndAddCommand(object sender, PrepareEventArgs e)
    {
      AssignerControl t = sender as AssignerControl;
      if (e.InputValid ==InputValidity.InputValid)
      {
        // Instruct the model to use the name if it has changed
        Name.RequestSetValue = value => t.Send(new TextValueEventArgs(value));
      }
      else
      {
        Name.RequestSetValue = null;
      }
    }

    private void PrintStreamAndAddCommand(object sender, ValueEventArgs e)
    {
      TextValueEventArgs textArgs = e as TextValueEventArgs;
      if (textArgs == null)
      {
        return;
      }

      UpdateUI(() => Name.Display(textArgs.TxtValue), false);
    }

    protected override void Dispose(bool disposing)
    {
      try
      {
        // Set the ViewModel members to null so that they are ready in the event
        // that the Dispose(bool) method was called from the finalizer.
        if (disposing)
        {
          Name = null;
          RouteNames = null;         
        }
      }
      finally
      {
        base.Dispose(disposing);
      }
    }

    /// <summary>
    /// Numbers start at 1, so a count of 3 gives I/Os 1, 2 and 3. A count of 0 gives an empty
    /// array.
    /// </summary>
    public static BulkIoViewModel[] BuildRange(Int32 count)
    {
      return Enumerable.Range(1, count).Select(number => new BulkIoViewModel(number)).ToArray();
    }

    /// <summary>
    /// The default name is the number formatted with the invariant culture, so it is the same in
    /// every locale.
    /// </summary>
    private string HideSymbolAndAddCommand()
    {
      return Number.ToString(CultureInfo.InvariantCulture);
    }
  }
}
