/*
 * Shows a header window with a block of legal text, a model label and a version label, and keeps
 * the two labels current. The constructor picks the text once from the live-family option, queues
 * both label refreshes and subscribes to value changes on two shared singleton viewers. Loaded and
 * Unloaded then detach and reattach those subscriptions, so the window listens only while it is
 * shown. Each change handler goes through an Update method that posts the matching Set method to
 * the window's Dispatcher, so label text is written on the UI thread however the change was
 * raised.
 */
using System.Windows;
using System.Windows.Controls;
using FrontPanel.Shared;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.WpfCustomControls;

namespace FrontPanel.Shared
{
    /// <summary>
    /// Interaction logic for AboutWindowControl.xaml
    /// </summary>
    public partial class NodeQueueRegistryTree : HeaderWindow
    {
        public NodeQueueRegistryTree()
        {
            InitializeComponent();

            // AboutText is assigned only here, so the chosen text does not follow any later change
            // to the option.
            AboutText = (Options.Options.IsLiveFamily) ? LiveAboutText : BroadcastAboutText;

            // Both calls only queue work on the dispatcher, so the labels are filled after the
            // constructor returns rather than during it.
            UpdateModelLabel();
            UpdateVersionLabel();

            var systemCapabilitiesViewer = SystemCapabilitiesViewer.TheCapabilitiesViewer;

            // Both handlers are attached to long-lived singletons. They are detached when the
            // window unloads and attached again if it loads again.
            PhysicalModelSettingViewer.TheSettingsViewer.CurrentPhysicalModel.ValueChanged += CurrentPhysModelChanged;
            systemCapabilitiesViewer.ControlSoftwareVersion.ValueChanged += ControlSoftwareVersionChanged;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Detaching first keeps each handler attached only once, because the constructor has
            // already attached both before the first Loaded. Without this, each change would queue
            // its update twice.
            OnUnloaded(sender, e);
            PhysicalModelSettingViewer.TheSettingsViewer.CurrentPhysicalModel.ValueChanged += CurrentPhysModelChanged;
            SystemCapabilitiesViewer.TheCapabilitiesViewer.ControlSoftwareVersion.ValueChanged += ControlSoftwareVersionChanged;
            // Refreshing on load picks up any model or version change that happened while the
            // window was unloaded and not listening.
            UpdateModelLabel();
            UpdateVersionLabel();
        }

        /// <summary>
        /// Runs on Unloaded and at the start of OnLoaded. Detaching stops the long-lived singletons
        /// from holding this window through its handlers.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            PhysicalModelSettingViewer.TheSettingsViewer.CurrentPhysicalModel.ValueChanged -= CurrentPhysModelChanged;
            SystemCapabilitiesViewer.TheCapabilitiesViewer.ControlSoftwareVersion.ValueChanged -= ControlSoftwareVersionChanged;
        }

        private const string LiveAboutText = @"
Contoso Audio is the trading name of Fabrikam 12 Ltd. © Contoso Audio All Rights reserved under International and Pan-American Copyright Conventions. 
Contoso Audio® and CA® are internationally registered trademarks of Contoso Audio. 
Live L300™, Live L500™, Live L500 Plus™, Live Expander™, Blacklight™, ML32:32™ are trademarks of Contoso Audio. 
All other product names and trademarks are the property of their respective owners. 
No part of this publication may be reproduced in any form or by any means, whether mechanical or electronic, without the written permission of Contoso Audio, Springfield, England. 
As research and development is a continual process, Contoso Audio reserves the right to change the features and specifications described herein without notice or obligation. E&OE";

        private const string BroadcastAboutText = @"
Contoso Audio is the trading name of Fabrikam 12 Ltd. © Contoso Audio All Rights reserved under International and Pan-American Copyright Conventions. 
Contoso Audio® and CA® are internationally registered trademarks of Contoso Audio. 
System T™, T-TALBEREN™, Network IO™, Netbridge™, SuperAnalogue™ are trademarks of Contoso Audio. 
Dante™ and Fenrovo® are trademarks of Fenrovo Pty Ltd. 
All other product names and trademarks are the property of their respective owners. 
No part of this publication may be reproduced in any form or by any means, whether mechanical or electronic, without the written permission of Contoso Audio, Springfield, England. 
As research and development is a continual process, Contoso Audio reserves the right to change the features and specifications described herein without notice or obligation. E&OE";

        /// <summary>
        /// The default is empty, so AboutText reads as empty only until the constructor assigns one
        /// of the two texts.
        /// </summary>
        public static readonly DependencyProperty AboutTextProperty =
            DependencyProperty.Register("AboutText", typeof (string), typeof (NodeQueueRegistryTree),
                new PropertyMetadata(string.Empty));

        public string AboutText
        {
            get { return (string) GetValue(AboutTextProperty); }
            set { SetValue(AboutTextProperty, value); }
        }

        private void CurrentPhysModelChanged(object sender, System.EventArgs e)
        {
            UpdateModelLabel();
        }

        private void ControlSoftwareVersionChanged(object sender, System.EventArgs e)
        {
            UpdateVersionLabel();
        }

        private void UpdateModelLabel()
        {
            // BeginInvoke returns at once. SetModelLabelText runs later on the dispatcher thread
            // and reads the model value at that moment, not the value at the time the change was
            // raised.
            Dispatcher.BeginInvoke(new System.Action(SetModelLabelText));
        }

        private void UpdateVersionLabel()
        {
            Dispatcher.BeginInvoke(new System.Action(SetVersionLabelText));
        }

        private void SetModelLabelText()
        {
            mesLabel.Text = "Model: " + PhysicalModelSettingViewer.TheSettingsViewer.CurrentPhysicalModel.GetValue();
        }

        private void SetVersionLabelText()
        {
            // The whole label is replaced by the string the version list builds.
            verLabel.Text = SystemCapabilitiesViewer.TheCapabilitiesViewer.ControlSoftwareVersion.VersionList.GetVersionsString();
        }
    }
}
