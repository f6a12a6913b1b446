/*
 * Automation peer that reports its owner to UI Automation as a Window with a fixed name and an
 * empty child list, so clients see nothing inside it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;

namespace PRIRORA.GUIUtils
{
	public class CustomWindowAutomationPeer : FrameworkElementAutomationPeer
	{
		public CustomWindowAutomationPeer(FrameworkElement owner)
			: base(owner)
		{
		}

		protected override string GetNameCore()
		{
			return "CustomWindowAutomationPeer";
		}

		protected override AutomationControlType GetAutomationControlTypeCore()
		{
			return AutomationControlType.Window;
		}

		protected override List<AutomationPeer> GetChildrenCore()
		{
			return new List<AutomationPeer>();
		}
	}
}
