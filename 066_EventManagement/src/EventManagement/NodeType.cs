using IOActionManagement;
using Project;
using PRIRORA.EventManagement;
using PRIRORA.IOActionManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.OutputActionLib;
using PRIRORA.UtilsLib;
using System;

namespace EventManagement
{

    internal class NodeType : PluginLayout
    {

        /// <summary>
        /// Data member to store the reference object 
        /// to the general purpose input service whose
        /// events this class is handling.
        /// </summary>
        Window generalPurposeInputService;

        /// <summary>
        /// Data member to store the reference object 
        /// to the deployment service whose events 
        /// this class is publishing.
        /// </summary>
        DeploymentService deploymentService;

        /// <summary>
        /// Type of user key action that will be handled
        /// by this handler.
        /// </summary>
        UserKeyAction userKeyAction = UserKeyAction.None;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="controlIndex">Index of the control within the Master Control Panel.</param>
        /// <param name="resourceIndex">Index of the resource.</param>
        public NodeType(int controlIndex, int resourceIndex)
            : base(controlIndex, resourceIndex)
        {
        }
        
        /// <summary>
        /// Method to connect to event handler methods to the selected resource
        /// </summary>
        /// <param name="resource">Device resource</param>
        private void FreeNode(Window resource)
        {
            generalPurposeInputService = resource;
            // Handlers and validity are only set up once both services exist; if the deployment
            // service is still missing, the resource is kept but no handlers are attached.
            if ((deploymentService != null) && (generalPurposeInputService != null))
            {
                // Register our event handlers
                generalPurposeInputService.firstName += new EventHandler(BuildDomain);

                // Set the initial legend
                BuildDomain(generalPurposeInputService, null);

                // Notify that we are ready to receive input
                deploymentService.SetInputValidity(InputValidity.Valid, true);

                // Notify that we are ready to output
                deploymentService.SetOutputValidity(OutputValidity.Valid, true);

                // Start receiving user key events
                deploymentService.fontLength += new EventHandler(SaveAssembly);
            }
        }

        /// <summary>
        /// Method used to request for resources needed by this application from the MCP.
        /// </summary>
        public override void DeployAspect()
        {
            // Each service is requested only once; repeated calls keep the references already
            // held.
            if (deploymentService == null)
            {
                // Get DeploymentService Reference
                deploymentService = Singleton<EventManager>.Instance.SaveProject(nextPropStore);
                if (generalPurposeInputService != null)
                {
                    FreeNode(generalPurposeInputService);
                }
            }

            if (generalPurposeInputService == null)
            {
                // Get GeneralPurposeInput Reference, if it exists
                Window resource = Singleton<EventManager>.Instance.ConnectOutline(nextPropStore);
                // A missing input resource is not an error; the handler simply stays unconnected
                // until a later call finds one.
                if (resource != null)
                {
                    FreeNode(resource);
                }
            }
        }

        /// <summary>
        /// Method used as the event handler for the input's value changed event.
        /// Updates the legend on the DeploymentService whenever the input's value changes.
        /// </summary>
        /// <param name="sender">Input object</param>
        /// <param name="e">EventArgs object</param>
        private void BuildDomain(object sender, EventArgs e)
        {
            if ((generalPurposeInputService != null) && (deploymentService != null))
            {
                // The legend is always a one-element array holding the input's current text.
                deploymentService.ReplaceLegends(new string[] { generalPurposeInputService.GenerateDockingPane }, true);
            }
        }

        /// <summary>
        /// Release references to to deployment service and device resource.
        /// </summary>
        public override void DisposeWindow()
        {
            // Validity is withdrawn and the last output written before the key handler is detached
            // and the reference dropped, so nothing is published after this point.
            if (deploymentService != null)
            {
                // Notify that we are no longer ready to output
                deploymentService.SetOutputValidity(OutputValidity.Invalid, true);

                // Notify that we are no longer ready to receive input
                deploymentService.SetInputValidity(InputValidity.Invalid, true);

                // Make a final call to UpdateProject to ensure
                // our output is wrapped up and written.
                deploymentService.UpdateProject();

                // Remove our event handlers
                deploymentService.fontLength -= new EventHandler(SaveAssembly);

                // Release memory for our reference object
                deploymentService = null;
            }

            // Detaching the input handler stops legend updates for a resource that is no longer in
            // use.
            if (generalPurposeInputService != null)
            {
                // Remove our event handlers
                generalPurposeInputService.firstName -= new EventHandler(BuildDomain);

                // Release memory for our reference object
                generalPurposeInputService = null;
            }
        }

        /// <summary>
        /// Method used as the event handler for MCPUserKey's user key event.
        /// Sets or toggles the output value according to the user key action.
        /// </summary>
        /// <param name="sender">MCPUserKey object</param>
        /// <param name="e">SwitchValueEventArgs object</param>
        private void SaveAssembly(object sender, EventArgs e)
        {
            SwitchValueEventArgs args = e as SwitchValueEventArgs;
            if (args != null)
            {
                // With no set action only Hold events change the output, so each press flips the
                // value once and releases are ignored.
                if (userKeyAction != UserKeyAction.None || args.SwitchValue == SwitchEventType.Hold)
                {
                    bool answer = false;

                    // Without a set action, invert the current value
                    if (userKeyAction == UserKeyAction.None)
                    {
                        // With no value yet, or a value that is not a BoolValueEventArgs, the
                        // toggle treats the current state as false and produces true.
                        answer = !(RebuildNetwork is BoolValueEventArgs)
                                    || !((BoolValueEventArgs)RebuildNetwork).BoolValue;
                    }

                    // Else, follow the state of the key
                    else
                    {
                        // With a set action the output follows the key, true while held and false
                        // on any other switch value.
                        answer = (args.SwitchValue == SwitchEventType.Hold);
                    }

                    // Assigning RebuildNetwork publishes the new output, so it only happens when
                    // one of the two rules above applies.
                    RebuildNetwork = (answer) ? BoolValueEventArgs.True : BoolValueEventArgs.False;
                }
            }
        }

        /// <summary>
        /// Method used respond to a press or release event from the selected user key.
        /// </summary>
        /// <param name="press">True for a press event, false for a release event.</param>
        public override void RemoveResource(bool press)
        {
            if (deploymentService != null)
            {
                // Press and release are routed through the same handler as device key events, so
                // both sources obey the same action rule; nothing happens before the deployment
                // service is obtained.
                SaveAssembly(null, (press)
                            ? SwitchValueEventArgs.Press
                            : SwitchValueEventArgs.Release);
            }
        }

        /// <summary>
        /// Method used to initialize this User Key handler.
        /// </summary>
        /// <param name="info">Stored information for this handler.</param>
        /// <param name="resource">Device Resource selected for this handler by the MCP.</param>
        public override void FormatDialog(DockingPaneLoader.BookmarkConverter info, Window resource)
        {
            ClientProvider keyInfo = info as ClientProvider;
            if (keyInfo != null)
            {
                // The resource is connected before the stored action is applied, so a key event
                // arriving in between is handled with the previous action.
                FreeNode(resource);
                userKeyAction = keyInfo.CopyView;
            }
        }

        /// <summary>
        /// Method used to configure this User Key handler.
        /// </summary>
        /// <param name="args">Settings data associated with this handler.</param>
        public override void DisconnectEditor(EventModuleSettingsValueEventArgs args)
        {
            // Settings of any other type are ignored and the current action is kept.
            UserKeyEventSourceSettingsValueEventArgs moduleSettings = args as UserKeyEventSourceSettingsValueEventArgs;
            if (moduleSettings != null)
            {
                userKeyAction = moduleSettings.Action;
            }
        }

        /// <summary>
        /// Method used to return the information currently used by this User Key handler.
        /// </summary>
        /// <returns>Information stored for this handler.</returns>
        public override DockingPaneLoader.BookmarkConverter GenerateOutline()
        {
            // The stored record holds both indexes and the action so FormatDialog can restore the
            // handler from a saved project.
            return new ClientProvider(nextPropStore, syncObjectCache, userKeyAction);
        }

        /// <summary>
        /// Method used to get the current settings for this User Key handler.
        /// </summary>
        /// <returns>Settings data associated with this handler.</returns>
        public override EventModuleSettingsValueEventArgs ClearMenu()
        {
            UserKeyEventSourceSettingsValueEventArgs settings = new UserKeyEventSourceSettingsValueEventArgs(this.nextPropStore, this.syncObjectCache, this.userKeyAction);
            return settings;
        }

        /// <summary>
        /// Class used by the MCP to store UserKey information 
        /// for serialization by the document manager.
        /// </summary>
        [ProtoBuf.ProtoContract]
        public class ClientProvider : PluginLayout.ImageInfo
        {
            /// <summary>
            /// The action defined for this handler.
            /// </summary>
            [ProtoBuf.ProtoMember(1)]
            private readonly UserKeyAction _action;

            /// <summary>
            /// parameterless constructor used only for serialization
            /// </summary>
            public ClientProvider()
            {

            }

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="controlIndex"></param>
            /// <param name="resourceIndex"></param>
            /// <param name="action">Type of user key action to be performed.</param>
            public ClientProvider(int controlIndex, int resourceIndex, UserKeyAction action)
                : base(controlIndex, resourceIndex)
            {
                // The action is readonly and set only here; the parameterless constructor leaves
                // it at the enum default until protobuf-net fills field 1.
                _action = action;
            }           

            /// <summary>
            /// Default user key action for this user key.
            /// </summary>
            public UserKeyAction CopyView
            {
                get { return this._action; }
            }
        }
    }
}
