/*
 * Follows the path format shown by an event assigner control and reports whether that format has
 * two components. The constructor targets the stereo parameter of the block's Lisa group and
 * subscribes to the control's display changes. Each format-id value is stored and raises
 * syncObjectCache. UncheckPane assigns the control by name on the control surface, and
 * ReSendCurrentValue pushes the current two-component flag through the cache callback.
 */
#region Using Directives
using System;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl;
using PRIRORA.PriroraRugOsc.Core;

#endregion

namespace AudioServer
{
	
    internal class MethodSettings: ISendsAndReceivesOscMessages
	{
		/// <summary>
		/// raised when the path format changes
		/// </summary>
		public event EventHandler syncObjectCache
		{
			add { syncObjectCacheHandler = (EventHandler) Delegate.Combine(syncObjectCacheHandler, value); }
			remove { syncObjectCacheHandler = (EventHandler) Delegate.Remove(syncObjectCacheHandler, value); }
		}

		/// <summary>
		/// Other argument types are ignored, without touching the stored format or raising the
		/// event.
		/// </summary>
		void HandleValueChanged(object sender, ValueEventArgs e)
		{ 
			var handler = syncObjectCacheHandler;
			var result = e as FormatIdValueEventArgs;
			if(result != null)
			{ 
				formatId = result.FormatIdValue;
				if(handler != null)
				{ 
					handler(this, EventArgs.Empty);
				}
			}
		}
		#region ISendsOscMessages Members
		public DeviceParameterId DeviceParameterId {
			get { return m_deviceParameterId; }
			set { m_deviceParameterId = value; }
		}
		
		#endregion
		
		public void UncheckPane()
		{
			VerifyAssignedControl ();
		}
		
		public MethodSettings (DockingPaneDesigner audioServer, Action<DeviceParameterId, object> cacheMessage)
		{ 
            m_AudioServer = audioServer;
            m_CacheMessage = cacheMessage;
            var deviceParameterForNodeLinkState = LisaChannelConfigurer.GetStereoParameterId(PartitionProvider.DisposeGroup(OscDeviceType.Lisa, m_AudioServer.Regularity));

            DeviceParameterId = deviceParameterForNodeLinkState;
			
			// Set up function.
			parentLine = new EventAssignerControl("LisaPathFormat", m_AudioServer.Regularity, m_AudioServer.Regular, 0);
			// Until this control delivers a format, formatId stays null and the format counts as
			// not two-component.
			parentLine.DisplayChanged += HandleValueChanged;
		}
		
		
		
		#region util functions
		void VerifyAssignedControl()
		{
			Assigner.TheAssigner.AssignByName(parentLine, "Format", m_AudioServer.Regularity, m_AudioServer.Regular, 0, AssignerFunctionLocation.ControlSurface);
		}
		
		
		public void HandleOscMessage (OscMessage arguments)
		{ }
		
		
		public void SendValue (DeviceParameterId parameterId, object argument)
		{
			m_AudioServer.UpdateAssembly (parameterId, argument);
		}
		
		
		public void ReSendCurrentValue ()
		{
			// Goes through the cache callback rather than SendValue, with the flag taken from
			// CheckSupport.
			m_CacheMessage.Invoke (DeviceParameterId, OptionsManager.MeterMaxOptionVal (CheckSupport()));
		}
		
		/// <summary>
		/// A null format reports false; otherwise only exactly two components report true, so a
		/// one- or three-component format gives false.
		/// </summary>
		bool CheckSupport ()
		{ var query = formatId;
		
			if (query == null)
			{ 
				return false;
			} 
			return query.NumComponents.Equals (2);
		}
        #endregion
		
        readonly DockingPaneDesigner m_AudioServer;
        readonly Action<DeviceParameterId, object> m_CacheMessage;



        #region Fields
        readonly EventAssignerControl parentLine; 

        FormatId formatId = null;

        EventHandler syncObjectCacheHandler;
        DeviceParameterId m_deviceParameterId;
        #endregion Fields
    }
}
