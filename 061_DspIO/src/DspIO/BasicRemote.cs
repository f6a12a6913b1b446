/*
 * Declares three interfaces: TreeNodeQueue and CommandDictionary extend the same three
 * RoutingEngine aspect tokens and add bool-returning members keyed by queryID, while
 * CommandResolver returns arrays for a queryID and activeFont.
 */
using System;
using PRIRORA.RoutingEngine;

namespace DspIO
{			
	public interface TreeNodeQueue : RoutingEngine.StreamSerializerAspectToken, RoutingEngine.MenuContextAspectToken<int>, RoutingEngine.BitmapAttributeAspectToken 
	{				
		/// <summary>
		/// The implementation must assign queryID before returning; activeFont defaults to 0.
		/// </summary>
		bool LoadDatabase(out int queryID, int activeFont = 0);		
		event System.EventHandler<IconSettings> variableMap;		
	}	
	
	public interface CommandDictionary : RoutingEngine.StreamSerializerAspectToken, RoutingEngine.MenuContextAspectToken<int>, RoutingEngine.BitmapAttributeAspectToken 
	{		
		bool ExitActivator(int queryID, int activeFont = 0);		
		/// <summary>
		/// This can be called with no arguments, since queryID defaults to 0.
		/// </summary>
		bool DeployPage(int queryID = 0);		
		bool SelectMenu(out int queryID, int activeFont = 0);			
	}

	public interface CommandResolver
	{		
		PackageDesigner[] CloneAction(int queryID, int activeFont);
		MemoryResolver[] SearchConfig(int queryID, int activeFont);		
	}
}
