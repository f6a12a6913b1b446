/*
 * Builds the tile test-mode control as a singleton. The constructor creates one button function
 * and four switch mappings from TileTestModeType values to legends and red LEDs. It also registers
 * a "TEST" command site whose four commands each push one mode value to the function's displays.
 * The ClientEventArgs constructor assigns its display under the same "TileTestMode" name, device
 * and index, and turns the values it receives into DoAssignment calls. ActivitySettings calls the
 * empty ReduceGroup only to force this construction first.
 */
using System;

using PRIRORA.CmdInterp;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace ControlSurfaceInfo
{
		
	public class DockingPaneSettings : Singleton<DockingPaneSettings>
	{
		/// <summary>
		/// This function provides the overall enable functinality for the Tile Test mode.
		/// It enables the mode and initiates test mode when set to On.
		/// </summary>
		private class AssemblyResolver : AssignerFunction
		{
			public AssemblyResolver(string name, AssignerRegularity device, int port, int local) 
				: base(name, device, port, local, DisplayAs.Button, new EnumValueEventArgs<TileTestModeType>(TileTestModeType.TileTestOff),
				InputValidity.AnyInput, OutputValidity.AnyOutput, DisplayUnits.Counts, LedColourType.Red, true)
			{
			}
			
			/// <summary>
			/// Non-enum input is dropped, and a TileTestModeType value is echoed straight to the
			/// displays. Input from a switch and the command handlers below therefore end up on the
			/// same path.
			/// </summary>
			protected override void Input(ValueEventArgs e)
			{
				EnumValueEventArgs<TileTestModeType> eeva = e as EnumValueEventArgs<TileTestModeType>;
				if(eeva == null)
					return;
				
				SendToDisplays(eeva); //Could update status here.
			}
		}
		
		private readonly AssemblyResolver tileTestModeFunction;
		
		/// <summary>
		/// Maps each of the four TileTestModeType values to a switch entry on the given device and
		/// index, with its legend strings and a red LED lit when that value is active. Only the
		/// last mapping is kept in a variable because it needs an extra legend.
		/// </summary>
		private void AddStore(AssignerRegularity qType, int hIndex)
		{
			new EnumToSwitch<TileTestModeType> ( "TileTestMode", qType, hIndex, 0, "TileTestOff", new string[] { "Off" }, new System.Collections.Generic.List<TileTestModeType> { TileTestModeType.TileTestOff },
			                 new System.Collections.Generic.Dictionary<TileTestModeType, LedValueEventArgs>
			                 	{ { TileTestModeType.TileTestOff,  new LedValueEventArgs(LedStatus.On, LedColourType.Red, LedColourType.Red) } } );
			new EnumToSwitch<TileTestModeType> ( "TileTestMode", qType, hIndex, 0, "TileTestOn", new string[] { "Test" }, new System.Collections.Generic.List<TileTestModeType> { TileTestModeType.TileTestOn },
			                 new System.Collections.Generic.Dictionary<TileTestModeType, LedValueEventArgs>
			                 	{ { TileTestModeType.TileTestOn, new LedValueEventArgs(LedStatus.On, LedColourType.Red, LedColourType.Red) } } );
			new EnumToSwitch<TileTestModeType> ( "TileTestMode", qType, hIndex, 0, "TileTestSoak", new string[] { "Soak" }, new System.Collections.Generic.List<TileTestModeType> { TileTestModeType.TileTestSoak },
			                 new System.Collections.Generic.Dictionary<TileTestModeType, LedValueEventArgs>
			                 	{ { TileTestModeType.TileTestSoak,  new LedValueEventArgs(LedStatus.On, LedColourType.Red, LedColourType.Red) } } );
			EnumToSwitch<TileTestModeType> stp = new EnumToSwitch<TileTestModeType> ( "TileTestMode", qType, hIndex, 0, "TileTestMole", new string[] { "Mole", "WhckMole", "Whack a Mole" }, new System.Collections.Generic.List<TileTestModeType> { TileTestModeType.TileTestMole },
			                 new System.Collections.Generic.Dictionary<TileTestModeType, LedValueEventArgs>
			                 	{ { TileTestModeType.TileTestMole, new LedValueEventArgs(LedStatus.On, LedColourType.Red, LedColourType.Red) } } );
			stp.AddLegend("WhckMole"); // Because other processing screws up ' ' whitespace.
		}
		
		/// <summary>
		/// Runs once through the singleton. RegularOutputButton with index 0 is used throughout, so
		/// the function, the switch mappings and the ClientEventArgs display share one device
		/// address.
		/// </summary>
		public DockingPaneSettings()
		{
			tileTestModeFunction = new AssemblyResolver("TileTestMode", AssignerRegularity.RegularOutputButton, 0, 0);
			
			AddStore(AssignerRegularity.RegularOutputButton, 0);
			
			DatabaseSite tileTestSite = new DatabaseSite("TEST", "Tile test mode commands");
			
			tileTestSite.SelectIcon(new ToolbarOptions("Off", "Disable Test Mode", TileTestModeOff));
			tileTestSite.SelectIcon(new ToolbarOptions("Test", "Enable Interactive Test Mode", TileTestModeOn));
			tileTestSite.SelectIcon(new ToolbarOptions("Soak", "Enable Soak Test Mode", TileTestModeSoak ));
			tileTestSite.SelectIcon(new ToolbarOptions("Mole", "Enable Whack-A-Mole Test Mode", TileTestModeWAM ));

			// The "TEST" site is nested under a "TIleconfig" solution, so its four commands sit
			// one level below that entry. ActivitySettings' "TIleinfo" site is instead connected
			// directly.
			DatabaseManager ci = Singleton<DatabaseScope>.Instance.AddSolution("TIleconfig", "Tile config diagnostics");
			ci.SelectIcon(tileTestSite); // Could add other things later for tiles, but probably not yet.
		}
		
		/// <summary>
		/// This ensures that DockingPaneSettings is constructed at a known point in time.  ActivitySettings uses it.
		/// This dependency arose with Version 3 and the multiple versions of the singleton and default constructors. This fixes a dependency.
		/// </summary>
		public void ReduceGroup()
		{
			//Just get it constructed.
		}

		/// <summary>
		/// Each of the four handlers sends one fixed mode value through the function. A
		/// ClientEventArgs receiving TileTestOff calls DoAssignment(false), and the other three
		/// values lead to DoAssignment(true).
		/// </summary>
		private void TileTestModeOff()
		{
			if(tileTestModeFunction != null)
			{
				tileTestModeFunction.SendToDisplays(new EnumValueEventArgs<TileTestModeType>(TileTestModeType.TileTestOff));
			}
		}

		private void TileTestModeOn()
		{
			if(tileTestModeFunction != null)
			{
				tileTestModeFunction.SendToDisplays( new EnumValueEventArgs<TileTestModeType>(TileTestModeType.TileTestOn));
			}
		}
		
		private void TileTestModeSoak()
		{
			if(tileTestModeFunction != null)
			{
				tileTestModeFunction.SendToDisplays(new EnumValueEventArgs<TileTestModeType>(TileTestModeType.TileTestSoak));
			}
		}

		private void TileTestModeWAM()
		{
			if(tileTestModeFunction != null)
			{
				tileTestModeFunction.SendToDisplays(new EnumValueEventArgs<TileTestModeType>(TileTestModeType.TileTestMole));
			}
		}
	}
}
