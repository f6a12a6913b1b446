/*
 * VectorStack is an about panel. The constructor puts one of two fixed legal texts into AboutText
 * and fills two labels, model and controlSoftwareVersion, from the shared settings and
 * capabilities viewers. It then keeps those labels current by handling the viewers' ValueChanged
 * events. Each refresh is queued on the Dispatcher rather than run inline. The handlers are added
 * in the constructor, removed on Unloaded and added again on Loaded, so the labels follow the
 * viewers only while the control is in the visual tree.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.WpfCustomControls;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.GUIFramework;
using PRIRORA.SystemStartSequencerClientLib;

namespace FrontPanel.Shared
{
  public partial class VectorStack
  {
    /// <summary>
    /// Used as AboutText when Options.Options.IsLiveFamily is true.
    /// </summary>
    private const string LiveAboutText = @"
Vellmark Audio is the trading name of Kestrel Twelve Ltd. © Vellmark Audio All Rights reserved under International and Pan-American Copyright Conventions. 
Vellmark Audio® and PRIRORA® are internationally registered trademarks of Vellmark Audio. 
Live L300™, Live L500™, Live L500 Plus™, Live Expander™, Blacklight™, ML32:32™ are trademarks of Vellmark Audio. 
All other product names and trademarks are the property of their respective owners. 
No part of this publication may be reproduced in any form or by any means, whether mechanical or electronic, without the written permission of Vellmark Audio, Exampleton, England. 
As research and development is a continual process, Vellmark Audio reserves the right to change the features and specifications described herein without notice or obligation. E&OE";

    /// <summary>
    /// Used as AboutText whenever IsLiveFamily is false.
    /// </summary>
    private const string BroadcastAboutText = @"
Vellmark Audio is the trading name of Kestrel Twelve Ltd. © Vellmark Audio All Rights reserved under International and Pan-American Copyright Conventions. 
Vellmark Audio® and PRIRORA® are internationally registered trademarks of Vellmark Audio. 
System T™, T-TALBEREN™, Network IO™, Netbridge™, SuperAnalogue™ are trademarks of Vellmark Audio. 
Dante™ and Fenrovo® are trademarks of Fenrovo Pty Ltd. 
All other product names and trademarks are the property of their respective owners. 
No part of this publication may be reproduced in any form or by any means, whether mechanical or electronic, without the written permission of Vellmark Audio, Exampleton, England. 
As research and development is a continual process, Vellmark Audio reserves the right to change the features and specifications described herein without notice or obligation. E&OE";

    /// <summary>
    /// Defaults to an empty string. The constructor overwrites it once, so a later change of
    /// IsLiveFamily is not reflected.
    /// </summary>
    public static readonly DependencyProperty AboutTextProperty = DependencyProperty.Register("AboutText", typeof(string), typeof(VectorStack), new PropertyMetadata(string.Empty));
    public string AboutText
    {
      get { return (string)GetValue(AboutTextProperty); }
      set { SetValue(AboutTextProperty, value); }
    }

    public VectorStack()
    {
      InitializeComponent();

      // The family choice is read only here, at construction.
      AboutText = Options.Options.IsLiveFamily ? LiveAboutText : BroadcastAboutText;
      // These two calls only queue the first fill of the model and version labels. The labels stay
      // unchanged until the Dispatcher runs the queued work.
      AttachNode();
      InsertSymbol();

      // The casts throw InvalidCastException if either value is not a FunctionViewerControl. The
      // handlers are removed on Unloaded and attached again on Loaded.
      var capViewer = SystemCapabilitiesViewer.TheCapabilitiesViewer;
      ((PRIRORA.AssignerLib.FunctionViewer.FunctionViewerControl)PhysicalModelSettingViewer.TheSettingsViewer.CurrentPhysicalModel).ValueChanged += CurrentPhysModelChanged;
      ((PRIRORA.AssignerLib.FunctionViewer.FunctionViewerControl)capViewer.ControlSoftwareVersion).ValueChanged += ControlSoftwareVersionChanged;
      // Loaded fires each time the control enters the tree, so the reattach handler must not stack
      // duplicate subscriptions.
      Loaded += OnLoadedAttachViewers;
      Unloaded += OnUnloadedDetachViewers;
    }

    /// <summary>
    /// Reverses the constructor's subscriptions, so value changes in the viewers stop refreshing
    /// this control while it is out of the tree.
    /// </summary>
    private void OnUnloadedDetachViewers(object sender, RoutedEventArgs e)
    {
      ((PRIRORA.AssignerLib.FunctionViewer.FunctionViewerControl)PhysicalModelSettingViewer.TheSettingsViewer.CurrentPhysicalModel).ValueChanged -= CurrentPhysModelChanged;
      ((PRIRORA.AssignerLib.FunctionViewer.FunctionViewerControl)SystemCapabilitiesViewer.TheCapabilitiesViewer.ControlSoftwareVersion).ValueChanged -= ControlSoftwareVersionChanged;
    }

    private void OnLoadedAttachViewers(object sender, RoutedEventArgs e)
    {
      // On the first Loaded, the constructor's handlers are still attached. Removing them first
      // means the next two lines leave exactly one subscription each. Without this step, every
      // change would queue two refreshes.
      OnUnloadedDetachViewers(sender, e);
      ((PRIRORA.AssignerLib.FunctionViewer.FunctionViewerControl)PhysicalModelSettingViewer.TheSettingsViewer.CurrentPhysicalModel).ValueChanged += CurrentPhysModelChanged;
      ((PRIRORA.AssignerLib.FunctionViewer.FunctionViewerControl)SystemCapabilitiesViewer.TheCapabilitiesViewer.ControlSoftwareVersion).ValueChanged += ControlSoftwareVersionChanged;
      // Values may have changed while the control was unloaded and no handler was listening, so
      // both labels are refreshed on every load.
      AttachNode();
      InsertSymbol();
    }

    private void CurrentPhysModelChanged(object sender, EventArgs e)
    {
      AttachNode();
    }

    private void ControlSoftwareVersionChanged(object sender, EventArgs e)
    {
      InsertSymbol();
    }

    /// <summary>
    /// BeginInvoke returns at once and CheckMenuItem runs later on the control's Dispatcher thread.
    /// The label is therefore written on the UI thread whichever thread raises ValueChanged.
    /// </summary>
    private void AttachNode()
    {
      Dispatcher.BeginInvoke((Action)CheckMenuItem);
    }

    private void InsertSymbol()
    {
      Dispatcher.BeginInvoke((Action)NavigateDialog);
    }
    /// <summary>
    /// String.Format turns the viewer value into text after the "Model: " prefix. For example, a
    /// value of 5 gives "Model: 5", and a null value gives "Model: " alone.
    /// </summary>
    private void CheckMenuItem()
    {
      model.Text = String.Format("Model: {0}", PhysicalModelSettingViewer.TheSettingsViewer.CurrentPhysicalModel.GetValue());
    }

    /// <summary>
    /// Replaces the version label with the single string that the capabilities viewer's version
    /// list builds.
    /// </summary>
    private void NavigateDialog()
    {
      controlSoftwareVersion.Text = SystemCapabilitiesViewer.TheCapabilitiesViewer.ControlSoftwareVersion.VersionList.GetVersionsString();
    }
  }
}
