/*
 * Content control with a view-selection menu in its template: every button click inside the
 * template's PART_ViewMenuPanel sets View from that button's DataContext. View is an inheriting
 * attached property, so descendants read the chosen view through GetView. TabId is a separate
 * attached value set on individual elements, defaulting to None.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PRIRORA.DisplayUtils;

namespace PRIRORA.FrontPanel.IOSetup.Details
{
  /// <summary>
  /// OnApplyTemplate looks this element up by name; a template without it still loads, but menu
  /// clicks then never change View.
  /// </summary>
  [TemplatePart(Type = typeof(FrameworkElement), Name = "PART_ViewMenuPanel")]
  public class MenuViewControl : ContentControl
  {
    public enum TabId
    {
      None,
      Setup,
      Inputs,
      Outputs,
    }

    public MenuViewControl()
    {
    }

    public static readonly DependencyProperty TabIdProperty = DependencyProperty.RegisterAttached(
      "TabId", typeof(TabId), typeof(MenuViewControl), new PropertyMetadata(TabId.None));

    /// <summary>
    /// Attached with Inherits and a default of View.Settings, so a value set on this control flows
    /// down to descendants; the instance View property reads and writes this same property.
    /// </summary>
    public static readonly DependencyProperty ViewProperty = DependencyProperty.RegisterAttached(
      "View", typeof(View), typeof(MenuViewControl),
      new FrameworkPropertyMetadata( View.Settings, FrameworkPropertyMetadataOptions.Inherits ));

    public static readonly DependencyProperty ViewMenuIsEnabledProperty = DependencyProperty.Register(
      "ViewMenuIsEnabled", typeof(bool), typeof(MenuViewControl), new PropertyMetadata(true));

    public static readonly DependencyProperty MenuButtonStyleProperty = DependencyProperty.Register(
      "MenuButtonStyle",
      typeof(Style),
      typeof(MenuViewControl),
      new PropertyMetadata(null));

    public static readonly DependencyProperty NamingSchemesProperty = DependencyProperty.Register(
      "NamingSchemes", typeof(NamingSchemeCollection), typeof(MenuViewControl),  new PropertyMetadata(null));

    public static void SetTabId(DependencyObject element, TabId value)
    {
      element.SetValue(TabIdProperty, value);
    }

    public static TabId GetTabId(DependencyObject element)
    {
      return (TabId) element.GetValue(TabIdProperty);
    }

    public static void SetView(DependencyObject element, View value)
    {
      element.SetValue(ViewProperty, value);
    }

    public static View GetView(DependencyObject element)
    {
      return (View)element.GetValue(ViewProperty);
    }

    public View View
    {
      get => (View) GetValue(ViewProperty);
      set => SetValue(ViewProperty, value);
    }

    public bool ViewMenuIsEnabled
    {
      get => (bool) GetValue(ViewMenuIsEnabledProperty);
      set => SetValue(ViewMenuIsEnabledProperty, value);
    }

    public Style MenuButtonStyle
    {
      get => (Style) GetValue(MenuButtonStyleProperty);
      set => SetValue(MenuButtonStyleProperty, value);
    }

    public NamingSchemeCollection NamingSchemes
    {
      get => (NamingSchemeCollection) GetValue( NamingSchemesProperty );
      set => SetValue(NamingSchemesProperty, value);
    }

#region Event handlers

    private void MenuItem_Click(object sender, RoutedEventArgs routedEventArgs)
    {
      // OriginalSource is the element that raised Click, not the panel the handler sits on, so its
      // DataContext carries the View value that button stands for.
      var fe = routedEventArgs.OriginalSource as FrameworkElement;
      View = (View) fe.DataContext;
    }

    #endregion // Event Handlers

#region Overrides

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      var menu = (Template.FindName("PART_ViewMenuPanel", this)) as FrameworkElement;
      // One handler on the panel catches Click bubbling up from any button inside it; the
      // null-conditional skips templates that lack the part.
      menu?.AddHandler( ButtonBase.ClickEvent,  new RoutedEventHandler(MenuItem_Click));
    }

    #endregion // Overrides
  }
}
