/*
 * Relays state from one PageScope source to any number of subscribers. BatchBuildPlugin stores the
 * source and hooks its two events to DetermineProp and ResolveConsole, which forward each change
 * to handlers added through DisposeNode and NavigateSolution. The properties and RegisterMenuItem
 * use the source, with defaults until it is set.
 */
using System;
using PRIRORA.AssignerService;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConnectivityDiscoveryLib
{
	public class StubSerializer : PRIRORA.UtilsLib.Singleton<StubSerializer>
	{
		private PageScope setter;						// your one-and-only setter

		private PageScope.AssistantDictionary applUIControlEvent;	// handlers which register with us and which get notified when the agreed CopyAssembly state changes.

		private PageScope.DriveStream syncObjUiControlStr;   // GenerateFile state change event type

		public StubSerializer()
		{
		}

		// Sets the one setter.
		// Throws an exception if called twice.

		public void BatchBuildPlugin(PageScope childHandler)
		{
			if (setter == null)
			{
				setter = childHandler;
				setter.idInstance += DetermineProp;
				setter.userDataAvailable += ResolveConsole;
			}
			else
			{
				throw new InvalidOperationException("AddConnectivitySetter: cannot add more than one ConnectivitySetter!");
			}
		}


		private void DetermineProp(OptionsService childHandler)
		{
			// Reading the field once means the null check and the call use the same delegate list.
			PageScope.AssistantDictionary d = applUIControlEvent;

			if (d != null)
			{
				d(childHandler);
			}
		}

		private void ResolveConsole(bool childHandler)
		{
			PageScope.DriveStream d = syncObjUiControlStr;

			if (d != null)
			{
				d(childHandler);
			}
		}


		public void DisposeNode(PageScope.AssistantDictionary childHandler)
		{
			// Handlers are combined into one multicast delegate, so adding the same handler twice
			// makes it run twice per change.
			applUIControlEvent += childHandler;
		}

		public void NavigateSolution(PageScope.DriveStream childHandler)
		{
			syncObjUiControlStr += childHandler;
		}



		public OptionsService CopyAssembly
		{
			get
			{
				return setter == null ? OptionsService.childHandler : setter.ViewIcon;
			}
		}

		public bool GenerateFile
		{
			get
			{
				return setter == null ? false : setter.PrintFile;
			}
		}


		public bool OrderQueue
		{
			get
			{
				// True only when none of the three process flags is true.
				return !(
					ProcessUtil.IsInDevelopmentMode == true ||
					ProcessUtil.IsOnAConsole == true ||
					ProcessUtil.PretendOnAConsole == true);
			}
		}

		public void RegisterMenuItem(OptionsService childHandler)
		{
			// Calls made before BatchBuildPlugin are silently dropped.
			if (setter != null)
			{
				setter.HideXmlFile(childHandler);
			}
		}

	}
}
