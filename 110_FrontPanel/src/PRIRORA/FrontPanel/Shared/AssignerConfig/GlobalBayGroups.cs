using System;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Shared.AssignerConfig
{
	/// <summary>
	/// This class holds control and function group definitions for controls that affect
	/// all bays (i.e. a single piece of hardware) and therefore should really only be
	/// sent to a single reader (e.g. display) piece of hardware at one time.
	/// </summary>
	public class GlobalBayGroups : GroupBuilder
	{
		/// <summary>
		/// Location id passed into every control group id built here, so all global-bay controls go
		/// to one reader.
		/// </summary>
		private readonly int controlsRegular;
		private readonly int functionsRegular;
		private readonly ControlGroup controlGroup;
		private readonly FunctionGroup functionGroup;
		public const AssignerRegularity ControlsRegularity = AssignerRegularity.GlobalBayGroups;

		/// <summary>
		/// ctor
		/// </summary>
		public GlobalBayGroups( int controlRegular, int functionRegular )
		{
			controlsRegular = controlRegular;
			functionsRegular = functionRegular;
			// Parent group for the three sub-groups added by BuildGlobalBayControlGroups; its own
			// index is always 0.
			controlGroup = new ControlGroup( CreateControlGroupId( "GlobalBayControls", 0 ) );
			// Parent group for the three function sub-groups added by
			// BuildGlobalBayFunctionGroups.
			functionGroup = new FunctionGroup( CreateFunctionGroupId( "GlobalBayFunctions" ) );
		}

		/// <summary>
		/// gets the location id to send the control allocation to
		/// </summary>
		public int ControlsRegular
		{
			get
			{
				return controlsRegular;
			}
		}

		/// <summary>
		/// gets the location id to send the function allocation to
		/// </summary>
		public int FunctionsRegular
		{
			get
			{
				return functionsRegular;
			}
		}

		/// <summary>
		/// Global Bay control group
		/// </summary>
		private ControlGroup GlobalBayControlGroup
		{
			get
			{
				return controlGroup;
			}
		}

		/// <summary>
		/// Global Bay function group
		/// </summary>
		private FunctionGroup GlobalBayFunctionGroup
		{
			get
			{
				return functionGroup;
			}
		}

		/// <summary>
		/// Construct control groups
		/// </summary>
		protected override void BuildControlGroups()
		{
			BuildGlobalBayControlGroups();
		}

		/// <summary>
		/// Construct function groups
		/// </summary>
		protected override void BuildFunctionGroups()
		{
			BuildGlobalBayFunctionGroups();
		}

		private ControlGroupId CreateControlGroupId( String name, int index = 0 )
		{
			// Every control group id here shares the GlobalBayGroups regularity and the
			// ControlsRegular location given to the constructor.
			return new ControlGroupId( name, ControlsRegularity, ControlsRegular, index );
		}

		/// <summary>
		/// Builds the three control sub-groups; each adds itself to the parent group before its
		/// controls are added.
		/// </summary>
		private void BuildGlobalBayControlGroups()
		{
			BuildBaySelectedPathControls();
			BuildFaderStartListControls();
			BuildPathControlListControls();
		}

		private void BuildBaySelectedPathControls()
		{
			var group = new ControlGroup( CreateControlGroupId( "BaySelectedPath", 0 ) );
			GlobalBayControlGroup.AddControlGroup( group );
			// Controls are added in panel order: master path first, then previous, type, number,
			// short number, then next.
			group.AddControl( "BaySelectedPath.MasterSelectedPath" );

			group.AddControl( "BaySelectedPath.PrevPath" );
			group.AddControl( "BaySelectedPath.SelectedPathType" );
			group.AddControl( "BaySelectedPath.SelectedPathNumber" );
			group.AddControl( "BaySelectedPath.SelectedPathShortNumber" );

			group.AddControl( "BaySelectedPath.NextPath" );
		}

		private void BuildFaderStartListControls()
		{
			var group = new ControlGroup( CreateControlGroupId( "FaderStartLists", 0 ) );
			GlobalBayControlGroup.AddControlGroup( group );

			group.AddControl( "EventManager.EventListDisplay" );
			group.AddControl( "EventManager.FaderStartOpens" );
			group.AddControl( "EventManager.FaderStartCloses" );
			group.AddControl( "EventManager.AudioFollowVideos" );
		}

		private void BuildPathControlListControls()
		{
			var group = new ControlGroup( CreateControlGroupId( "PathControlLists", 0 ) );
			GlobalBayControlGroup.AddControlGroup( group );

			group.AddControl( "EventManager.PathControls" );
		}

		private FunctionGroupId CreateFunctionGroupId( String name )
		{
			// Function group ids are fixed at regular 1, index 0 and ignore FunctionsRegular, so
			// there is only one global-bay function group id.
			return new FunctionGroupId( name, ControlsRegularity, 1, 0 );
		}

		private void BuildGlobalBayFunctionGroups()
		{
			BuildBaySelectedPathFunctions();
			BuildFaderStartListFunctions();
			BuildPathControlListFunctions();
		}

		private void BuildBaySelectedPathFunctions()
		{
			const AssignerFunctionLocation location = AssignerFunctionLocation.Server;
			// Unlike the other function groups, this one takes Global regularity and runs its
			// functions on the server.
			var group = new FunctionGroup( "BaySelectedPathFunctions", AssignerRegularity.Global );
			GlobalBayFunctionGroup.AddFunctionGroup( group );

			// add functions for displaying stuff
			String serverString = Assigner.TheAssigner.Location.ToString();
			group.AddFunction( "MasterSelectedPath", location: location );
			// Function order matches the control order in BuildBaySelectedPathControls: previous,
			// three formats, next.
			group.AddFunction( "PathBayControls" + serverString + ".DecrementSelectedPath", location: location );
			group.AddFunction( "MasterSelectedPathShortFormatRegularity", location: location );
			group.AddFunction( "MasterSelectedPathLongFormatRegular", location: location );
			group.AddFunction( "MasterSelectedPathShortFormatRegular", location: location );
			group.AddFunction( "PathBayControls" + serverString + ".IncrementSelectedPath", location: location );
		}

		private void BuildFaderStartListFunctions()
		{
			var group = new FunctionGroup( "FaderStartListFunctions" );
			GlobalBayFunctionGroup.AddFunctionGroup( group );

			// add functions for displaying stuff
			group.AddFunction( "EventManagerList" );
			group.AddFunction( "EventManagerFaderStartOpens" );
			group.AddFunction( "EventManagerFaderStartCloses" );
			group.AddFunction( "EventManagerAFVs" );
		}

		private void BuildPathControlListFunctions()
		{
			var group = new FunctionGroup( "PathControlListFunctions" );
			GlobalBayFunctionGroup.AddFunctionGroup( group );

			// add functions for displaying stuff
			group.AddFunction( "EventManagerPathControls" );
		}
	}
}
