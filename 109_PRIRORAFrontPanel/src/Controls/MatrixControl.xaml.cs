/*
 * Hosts a routing menu next to the matrix view and keeps that menu in step with what the matrix
 * shows. The constructor binds the menu to a single-subject routing view model and, outside design
 * mode, looks up the per-console "Matrix.Visible" selection function. Visibility changes then copy
 * into that function. A one-shot handler links control groups to function groups for crosspoints,
 * inputs, outputs, encoder labels and menu buttons. Two routing-helper handlers close the menu,
 * one when the regularity becomes zero and one when the displayed matrix number changes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.GroupAssigners;
using PRIRORA.GUIUtils;
using PRIRORA.BrariTor.Views;

using PRIRORA.AssignerGroups;

using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.ViewModels;
using PRIRORA.ViewModel.Routing;

namespace PRIRORA.FrontPanel.Controls
{
  public partial class MatrixControl : UserControl
  {
    /// <summary>
    /// Stays null in design mode or when the lookup does not yield a SelectionFunction, so every
    /// use checks for null first.
    /// </summary>
    private readonly SelectionFunction m_matrixVisibleFunction;
    /// <summary>
    /// Starts at 0, so the first report of a nonzero matrix number closes the menu.
    /// </summary>
    private int m_matrixOnScreen;

    public delegate void RoutingButtonStateHandler(bool enabled);
    public event RoutingButtonStateHandler RouteButtonState;

    public MatrixControl()
    {
      InitializeComponent();

      var contextProvider = new ServiceClientContextProvider(GetType().ToString());
      m_routingMenu.DataContext = new SingleSubjectRoutingViewModel(contextProvider, PRIRORA.NetworkTypes.RoutingAssignerArgs.GroupingMode.Logical);

      if (!DesignerProperties.GetIsInDesignMode(this))
      {
        // The "as" cast gives null instead of throwing when the found function is of another type.
        m_matrixVisibleFunction = ((IAssignerInternals)Assigner.TheAssigner).FindFunctionLocally("Matrix.Visible", AssignerRegularity.PerConsole, 0, 0) as SelectionFunction;
      }
    }

    private void MakeInitialAssignments(object sender, EventArgs eventArgs)
    {
      // Unsubscribing first makes this run once, so a later raise of the event does not build the
      // assigners a second time.
      App.MakeInitialAssignments -= MakeInitialAssignments;

      new MatrixCrosspointBankGroupAssigner("CrosspointControls", "CrosspointFunctions");

      // Crosspoints 1 to 12 each get their own per-strip group pair, keyed by that index.
      for (int crosspointIndex = 1; crosspointIndex <= 12; ++crosspointIndex)
      {
        Singleton<GroupManager>.Instance.Assign(new ControlGroupId("CrosspointSelectControls", AssignerRegularity.PerStrip, crosspointIndex, 0),
          new FunctionGroupId("CrosspointSelectFunctions", AssignerRegularity.PerStrip, crosspointIndex, 0));
      }

      Singleton<GroupManager>.Instance.Assign(
        new ControlGroupId("CrosspointRowSelectControls", AssignerRegularity.PerConsole, 0, 0), new FunctionGroupId("CrosspointRowSelectFunctions", AssignerRegularity.PerConsole, 0, 0));

      new MatrixCrosspointInputBankGroupAssigner("InputRouteNameControls", "InputRouteNameFunctions");
      new MatrixOutputBankGroupAssigner("MatrixOutputControls", "MatrixOutputFunctions", 0, new FunctionGroupId("MatrixOutputFunctions.Empty", AssignerRegularity.PerConsole, 0, 0));

      // The Encoders\ChanTileFunctionPanelLabels labels assigner can't do this because it deals with a bank of 12 encoder panels
      // instead of 12 panels. It also coordinates with the Virtual Encoders.
      new StripEncoderLabelGroupAssigner(new ControlGroupId("MatrixEncoderLabelControls", AssignerRegularity.PerConsole, 0, 0),
        "ChanTileFunctionPanelLabelFunctions", AssignerConfig.GroupBuilders.ChanTileFunctionPanelLabelsGroups.BlankBayLabelFunctionGroupId);

      // Matrix menu buttons
      Singleton<GroupManager>.Instance.Assign(AssignerConfig.GroupBuilders.MatrixMenuGroups.MatrixMenuControlGroupId,
        AssignerConfig.GroupBuilders.MatrixMenuGroups.MatrixMenuFunctionGroupId);
    }

    public void RouteOnOff(object sender)
    {
      // A sender that is not a FrameworkElement is passed on as null.
      Presentation.ToggleDisplayState(m_routingMenu, sender as FrameworkElement);
    }

    private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if ((null != m_matrixVisibleFunction))
      {
        // Showing the control selects the function and hiding deselects it.
        m_matrixVisibleFunction.Selected = this.IsVisible;
      }

      if (!this.IsVisible)
      {
        CloseRoutingMenu();
      }
    }

    private void matrixRoutingHelper_OutputValueChanged(object sender, OutputValueChangedArgs e)
    {
      // Values of any other type are ignored.
      MatrixInputValueEventArgs args = e.Value as MatrixInputValueEventArgs;
      if (null == args)
        return;

      if (null != RouteButtonState)
      {
        // The button is enabled exactly when the regularity is nonzero. For example, a regularity
        // of 0 disables it and also closes the menu below.
        RouteButtonState(args.Regularity != 0);
      }

      if (args.Regularity == 0)
        CloseRoutingMenu();
    }

    private void MatrixSelectionChangedHelper_OutputValueChanged(object sender, OutputValueChangedArgs e)
    {
      MatrixBankValueEventArgs args = e.Value as MatrixBankValueEventArgs;
      if (null == args)
        return;

      // A repeated matrix number leaves the menu open. Switching from matrix 2 to 3 closes it.
      if (m_matrixOnScreen != args.MatrixNum)
      {
        m_matrixOnScreen = args.MatrixNum;

        CloseRoutingMenu();
      }
    }

    private void CloseRoutingMenu()
    {
      // This is the single close path shared by the visibility, regularity and matrix-change
      // handlers.
      Presentation.EndDisplay(m_routingMenu);
    }
  }
}
