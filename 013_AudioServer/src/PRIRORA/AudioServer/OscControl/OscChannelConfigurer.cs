/*
 * Abstract base that keeps a block's OSC handlers on the channel matching its path number. The
 * constructor subscribes to the path-number map viewer for the block's regularity. On each change
 * the attached number is read, and subclasses get DeregisterHandlers for the old channel, then
 * RegisterHandlers for a new nonzero one, then ResendValues. SubscribedOscChannel records the
 * current channel, with 0 meaning none.
 */
#region Using Directives

using System;

using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.AudioServer.OscControl
{
    public abstract class OscChannelConfigurer {

        internal OscChannelConfigurer(global::AudioServer.DockingPaneDesigner firstId)
        {
            this.firstId = firstId; 

			((FunctionViewerControl) PRIRORA.RalneRen.Platform.PathNumberMapViewer.PathNumMapViewer.TheViewer.GetMapViewerControl(firstId.Regularity)).ValueChanged += HandlePathNumMapChanged;
        }

        void HandlePathNumMapChanged(object sender, EventArgs e)
        {
            int attachedPathNum;
            // Example: subscribed to 3 and the map now gives 5, so the handlers move from 3 to 5
            // and values are resent; an unchanged number does nothing.
            if (ProcessingBlock.PublishAction (out attachedPathNum) && attachedPathNum != SubscribedOscChannel && attachedPathNum != 0)
            { 
                // Deregistration uses the old channel, so it must happen before
                // SubscribedOscChannel is overwritten; Device is not checked for null here.
                DeregisterHandlers(Device, SubscribedOscChannel, "PathNumMapChanged" );
                RegisterHandlers(attachedPathNum, "PathNumMapChanged");
                SubscribedOscChannel = attachedPathNum; 
                ResendValues();
            } else if(attachedPathNum != SubscribedOscChannel && attachedPathNum == 0 && Device!=null)
            {
                // The path number has dropped to 0: handlers are removed only when a Device
                // exists, and nothing is resent.
                DeregisterHandlers(Device, SubscribedOscChannel, "PathNumMapChanged" );
                SubscribedOscChannel = attachedPathNum; 
            
            }
        }
		#region properties	
		
        /// <summary>
        /// The base never sets this; it only reads it.
        /// </summary>
        protected TranslatingOscDevice Device { get; set; }
        
        
		internal global::AudioServer.DockingPaneDesigner ProcessingBlock
		{ 
			get { 
				return firstId; 
			}
		}
		
		
		protected int SubscribedOscChannel{ get; set; }
        #endregion

        #region virtual functions
        /// <summary>
        /// Default no-op hooks that subclasses override as needed.
        /// </summary>
        protected internal virtual void HandleDeviceChanged (OscDeviceType deviceType)
        { }
		

		
        internal virtual void ViewControl (InputValidity? inputValidity=null, OutputValidity? outputValidity=null)
         { }
		
        internal virtual void ReplaceResource (AssignerFunction function, DeviceParameterId parameterId)
       { }
        #endregion
		
		#region functions:
		internal abstract void ExtractSolution (AssignerFunction function, DeviceParameterId parameterId);
		
		
		/// <remarks>
		/// Called (by <see cref="HandlePathNumMapChanged"/>) after the handlers have been registered on a new OSC channel.
		/// </remarks>
		protected abstract void ResendValues ();
		
		
        protected abstract void RegisterHandlers (int oscChannelNumber,  [System.Runtime.CompilerServices.CallerMemberName] string callerName = "");
		
		/// <remarks>
		/// Deregister any handlers that are registered when assigned to an OSC channel.
		/// </remarks>
		protected abstract void DeregisterHandlers (TranslatingOscDevice oscDevice, int oscChannelNumber, 
            [System.Runtime.CompilerServices.CallerMemberName] string callerName = "");
       
        #endregion

		readonly global::AudioServer.DockingPaneDesigner firstId;
    }
}
