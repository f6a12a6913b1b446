/*
 * Lays out one console control tile as three linked structures: trees of control groups, trees of
 * function groups that fill those controls, and selection functions that switch between function
 * sub-groups. The control trees cover the path controls, fifteen screen encoders and a
 * page-selection strip. Each control tree gets matching function trees: per-specifier path
 * functions, a blank tree and a front-panel test tree. In these, NoFunctionId entries and blank
 * groups keep every slot present when a feature is absent, so the child order of each function
 * group stays in step with its control group. String names shared across methods ("InsertAB",
 * "TrimEncoder", "ScreenEncoders" and the ControlTile.PathFunctions group names) tie the function
 * trees to the radio-group selections and combined switch functions built in
 * BuildSelectionFunctions.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;
using AndSwitchFunction = PRIRORA.AssignerGroups.ReferenceCollection;

namespace SmallScreen
{
	/// <summary>
	/// Every group and function built here is per console. The three overrides are the only entry
	/// points, and the helpers they call hold no instance state.
	/// </summary>
	internal class MemoryTypeDriveConverter : GroupBuilder
	{
		/// <summary>
		/// Both ids use location Here and are placed in the InsertSelect function group of every
		/// path that has two inserts. Their names match the two choices of the "InsertAB" radio
		/// group, and each is also one input of a SelectControlTileInsertA or
		/// SelectControlTileInsertB combined function.
		/// </summary>
		internal static readonly NetworkFunctionId queryInitialized = new NetworkFunctionId("SelectSmallScreenInsertA", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);

		internal static readonly NetworkFunctionId handlerInstance = new NetworkFunctionId("SelectSmallScreenInsertB", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);

		/// <summary>
		/// Innermost group of the blank encoder tree, holding one blank child per screen encoder;
		/// it sits inside nameAvailable.
		/// </summary>
		public static readonly FunctionGroupId fontHeader = new FunctionGroupId("ControlTileBlankPathEncodersFunctions", AssignerRegularity.PerConsole, 0, 0);

		public static readonly FunctionGroupId nameAvailable = new FunctionGroupId("ControlTileBlankPathEncodersFunctionsSubPage", AssignerRegularity.PerConsole, 0, 0);

		/// <summary>
		/// Each key becomes a combined function named "DetailAndSmallScreen" plus the key, built
		/// from the key at FrontPanel and the value at Here. For example, "SelectInput" yields
		/// DetailAndSmallScreenSelectInput from SelectInput and SelectControlTileInput. These
		/// twelve names are the second entry of twelve of the thirteen page-selection pairs; the
		/// Home pair uses GotoSSFavouriteView instead.
		/// </summary>
		private static readonly Dictionary<string, string> currentWindow = new Dictionary<string, string>
		{
			{ "SelectInput", "SelectControlTileInput" },
			{ "SelectAllPassDelay", "SelectControlTileTime" },
			{ "SelectConfig", "SelectControlTileConfig" },
			{ "SelectAux", "SelectControlTileAux" },
			{ "SelectStem", "SelectControlTileStem" },
			{ "SelectMaster", "SelectControlTileMaster" },
			{ "SelectFader", "SelectControlTileFaderTB" },
			{ "SelectVCA", "SelectControlTileVCA_MG" },
			{ "SelectEQ", "SelectControlTileEQ" },
			{ "SelectInsertA", "SelectControlTileInsert" },
			{ "SelectDynamics", "SelectControlTileDynamics" },
			{ "SelectPanner", "SelectControlTilePan" }
		};

		/// <summary>
		/// Regularity used for every ControlGroupId made in this class, both through GenerateDomain
		/// and in the encoder loops.
		/// </summary>
		private static readonly AssignerRegularity childSession = AssignerRegularity.PerConsole;

		/// <summary>
		/// The three builders make independent root groups: path controls, screen encoders and page
		/// selection.
		/// </summary>
		protected override void BuildControlGroups()
		{
			NavigateBookmark();
			PrintSelection();
			DisconnectNode();
		}

		/// <summary>
		/// Each call here builds the function side of one control tree from BuildControlGroups:
		/// ExitDevice for the encoders, DisposeBookmark for page selection and ReplaceConnection
		/// for the path controls.
		/// </summary>
		protected override void BuildFunctionGroups()
		{
			ExitDevice();
			DisposeBookmark();
			ReplaceConnection();
		}

		/// <summary>
		/// Selection functions are built in one place because they refer by name to groups and slot
		/// names made in BuildFunctionGroups.
		/// </summary>
		protected override void BuildSelectionFunctions()
		{
			RegisterXmlFile();
		}

		/// <summary>
		/// Index arguments are fixed at 0, 0, so only the name tells these groups apart; the
		/// encoder loops build their ids directly to vary the last index.
		/// </summary>
		private ControlGroupId GenerateDomain(string nameToken)
		{
			return new ControlGroupId(nameToken, childSession, 0, 0);
		}

		/// <summary>
		/// Builds a four-level chain, root to page to sub-page to encoders, then fifteen encoder
		/// groups in child order: six left, six right, three bottom. Every encoder group holds the
		/// same four controls in the same order: Switch, Switch.PH, Touch, Position. ExitDevice
		/// relies on this count and order for its blank and test trees.
		/// </summary>
		private void PrintSelection()
		{
			ControlGroup parent = new ControlGroup(GenerateDomain("ControlTile.PathControls.Encoders"));
			ControlGroup next = new ControlGroup(GenerateDomain("ControlTilePathEncodersPage"));
			parent.AddControlGroup(next);
			ControlGroup item = new ControlGroup(GenerateDomain("ControlTilePathEncodersSubPage"));
			next.AddControlGroup(item);
			ControlGroup item2 = new ControlGroup(GenerateDomain("ControlTilePathEncoders"));
			item.AddControlGroup(item2);
			// Indices start at 1, so the left encoders are ControlTilePathEncoderLeft 1 to 6; the
			// right and bottom loops restart at 1 under their own names.
			for (int i = 1; i <= 6; i++)
			{
				ControlGroup item3 = new ControlGroup(new ControlGroupId("ControlTilePathEncoderLeft", childSession, 0, i));
				item2.AddControlGroup(item3);
				GroupBuilderNetworkLocationHelpers.AddControl(item3, "ControlTile.Encoder.ScreenLeft.Switch");
				GroupBuilderNetworkLocationHelpers.AddControl(item3, "ControlTile.Encoder.ScreenLeft.Switch.PH");
				GroupBuilderNetworkLocationHelpers.AddControl(item3, "ControlTile.Encoder.ScreenLeft.Touch");
				GroupBuilderNetworkLocationHelpers.AddControl(item3, "ControlTile.Encoder.ScreenLeft.Position");
			}
			for (int j = 1; j <= 6; j++)
			{
				ControlGroup item4 = new ControlGroup(new ControlGroupId("ControlTilePathEncoderRight", childSession, 0, j));
				item2.AddControlGroup(item4);
				GroupBuilderNetworkLocationHelpers.AddControl(item4, "ControlTile.Encoder.ScreenRight.Switch");
				GroupBuilderNetworkLocationHelpers.AddControl(item4, "ControlTile.Encoder.ScreenRight.Switch.PH");
				GroupBuilderNetworkLocationHelpers.AddControl(item4, "ControlTile.Encoder.ScreenRight.Touch");
				GroupBuilderNetworkLocationHelpers.AddControl(item4, "ControlTile.Encoder.ScreenRight.Position");
			}
			// Only three bottom encoders, so the total is 6 + 6 + 3 = 15, the count the function
			// trees use.
			for (int k = 1; k <= 3; k++)
			{
				ControlGroup item5 = new ControlGroup(new ControlGroupId("ControlTilePathEncoderBottom", childSession, 0, k));
				item2.AddControlGroup(item5);
				GroupBuilderNetworkLocationHelpers.AddControl(item5, "ControlTile.Encoder.ScreenBottom.Switch");
				GroupBuilderNetworkLocationHelpers.AddControl(item5, "ControlTile.Encoder.ScreenBottom.Switch.PH");
				GroupBuilderNetworkLocationHelpers.AddControl(item5, "ControlTile.Encoder.ScreenBottom.Touch");
				GroupBuilderNetworkLocationHelpers.AddControl(item5, "ControlTile.Encoder.ScreenBottom.Position");
			}
		}

		/// <summary>
		/// A flat group of thirteen Select and Select.PH pairs, 26 controls in all. DisposeBookmark
		/// adds its functions as 26 entries in the same pairwise order.
		/// </summary>
		private void DisconnectNode()
		{
			// This group is not attached to a parent group here.
			ControlGroup item = new ControlGroup(GenerateDomain("ControlTile.PathControls.PageSelection"));
			GroupBuilderNetworkLocationHelpers.AddControl(item, "ControlTile.Input.Select");
			GroupBuilderNetworkLocationHelpers.AddControl(item, "ControlTile.Input.Select.PH");
			GroupBuilderNetworkLocationHelpers.AddControl(item, "ControlTile.Time.Select");
			GroupBuilderNetworkLocationHelpers.AddControl(item, "ControlTile.Time.Select.PH");
			GroupBuilderNetworkLocationHelpers.AddControl(item, "ControlTile.Setup.Select");
			GroupBuilderNetworkLocationHelpers.AddControl(item, "ControlTile.Setup.Select.PH");
			GroupBuilderNetworkLocationHelpers.AddControl(item, "ControlTile.Aux.Select");
			GroupBuilderNetworkLocationHelpers.AddControl(item, "ControlTile.Aux.Select.PH");
			GroupBuilderNetworkLocationHelpers.AddControl(item, "ControlTile.Stem.Select");
			GroupBuilderNetworkLocationHelpers.AddControl(item, "ControlTile.Stem.Select.PH");
			GroupBuilderNetworkLocationHelpers.AddControl(item, "ControlTile.Master.Select");
			GroupBuilderNetworkLocationHelpers.AddControl(item, "ControlTile.Master.Select.PH");
			GroupBuilderNetworkLocationHelpers.AddControl(item, "ControlTile.FaderTB.Select");
			GroupBuilderNetworkLocationHelpers.AddControl(item, "ControlTile.FaderTB.Select.PH");
			GroupBuilderNetworkLocationHelpers.AddControl(item, "ControlTile.VCA_MG.Select");
			GroupBuilderNetworkLocationHelpers.AddControl(item, "ControlTile.VCA_MG.Select.PH");
			GroupBuilderNetworkLocationHelpers.AddControl(item, "ControlTile.Home.Select");
			GroupBuilderNetworkLocationHelpers.AddControl(item, "ControlTile.Home.Select.PH");
			GroupBuilderNetworkLocationHelpers.AddControl(item, "ControlTile.EQ.Select");
			GroupBuilderNetworkLocationHelpers.AddControl(item, "ControlTile.EQ.Select.PH");
			GroupBuilderNetworkLocationHelpers.AddControl(item, "ControlTile.Insert.Select");
			GroupBuilderNetworkLocationHelpers.AddControl(item, "ControlTile.Insert.Select.PH");
			GroupBuilderNetworkLocationHelpers.AddControl(item, "ControlTile.Dynamics.Select");
			GroupBuilderNetworkLocationHelpers.AddControl(item, "ControlTile.Dynamics.Select.PH");
			GroupBuilderNetworkLocationHelpers.AddControl(item, "ControlTile.Pan.Select");
			GroupBuilderNetworkLocationHelpers.AddControl(item, "ControlTile.Pan.Select.PH");
		}

		/// <summary>
		/// Builds the path-control tree. Its five children, in order, are DspVsDry, Input,
		/// ChanInput, InsertIn and InsertSelect, and ReplaceConnection builds every function tree
		/// with children in that order.
		/// </summary>
		private void NavigateBookmark()
		{
			ControlGroup parent = new ControlGroup(GenerateDomain("ControlTile.PathControls"));
			// Sixteen controls. Most features have an In control plus a .PH twin, while the comp
			// and gate solo, tube and expander controls have no twin; the function side likewise
			// fills sixteen slots.
			ControlGroup controlGroup = new ControlGroup(GenerateDomain("ControlTile.PathControls.DspVsDry"));
			parent.AddControlGroup(controlGroup);
			GroupBuilderNetworkLocationHelpers.AddControl(controlGroup, "ControlTile.Time.DelayIn");
			GroupBuilderNetworkLocationHelpers.AddControl(controlGroup, "ControlTile.Time.DelayIn.PH");
			GroupBuilderNetworkLocationHelpers.AddControl(controlGroup, "ControlTile.Time.AllPassIn");
			GroupBuilderNetworkLocationHelpers.AddControl(controlGroup, "ControlTile.Time.AllPassIn.PH");
			GroupBuilderNetworkLocationHelpers.AddControl(controlGroup, "ControlTile.EQ.FiltersIn");
			GroupBuilderNetworkLocationHelpers.AddControl(controlGroup, "ControlTile.EQ.FiltersIn.PH");
			GroupBuilderNetworkLocationHelpers.AddControl(controlGroup, "ControlTile.EQ.EqIn");
			GroupBuilderNetworkLocationHelpers.AddControl(controlGroup, "ControlTile.EQ.EqIn.PH");
			GroupBuilderNetworkLocationHelpers.AddControl(controlGroup, "ControlTile.Dynamics.CompIn");
			GroupBuilderNetworkLocationHelpers.AddControl(controlGroup, "ControlTile.Dynamics.CompIn.PH");
			GroupBuilderNetworkLocationHelpers.AddControl(controlGroup, "ControlTile.Dynamics.CompSolo");
			GroupBuilderNetworkLocationHelpers.AddControl(controlGroup, "ControlTile.Dynamics.CompTube");
			GroupBuilderNetworkLocationHelpers.AddControl(controlGroup, "ControlTile.Dynamics.GateIn");
			GroupBuilderNetworkLocationHelpers.AddControl(controlGroup, "ControlTile.Dynamics.GateIn.PH");
			GroupBuilderNetworkLocationHelpers.AddControl(controlGroup, "ControlTile.Dynamics.GateSolo");
			GroupBuilderNetworkLocationHelpers.AddControl(controlGroup, "ControlTile.Dynamics.GateExpander");
			// Input mixes direct controls with one sub-group. In child order that is Trim.Switch,
			// Trim.Touch, the Trim sub-group, Solo, Polarity and Polarity.PH, and the function
			// trees insert their Trim sub-group at the same point.
			ControlGroup controlGroup2 = new ControlGroup(GenerateDomain("ControlTile.PathControls.Input"));
			parent.AddControlGroup(controlGroup2);
			GroupBuilderNetworkLocationHelpers.AddControl(controlGroup2, "ControlTile.Input.Trim.Switch");
			GroupBuilderNetworkLocationHelpers.AddControl(controlGroup2, "ControlTile.Input.Trim.Touch");
			// Only the trim Position control sits in this sub-group, so its function can be
			// swapped by the "TrimEncoder" radio group without touching the switch and touch
			// slots.
			ControlGroup controlGroup3 = new ControlGroup(GenerateDomain("ControlTile.PathControls.Input.Trim"));
			controlGroup2.AddControlGroup(controlGroup3);
			GroupBuilderNetworkLocationHelpers.AddControl(controlGroup3, "ControlTile.Input.Trim.Position");
			// These are added to the Input group, not to the Trim sub-group built just above.
			GroupBuilderNetworkLocationHelpers.AddControl(controlGroup2, "ControlTile.Input.Solo");
			GroupBuilderNetworkLocationHelpers.AddControl(controlGroup2, "ControlTile.Input.Polarity");
			GroupBuilderNetworkLocationHelpers.AddControl(controlGroup2, "ControlTile.Input.Polarity.PH");
			ControlGroup item = new ControlGroup(GenerateDomain("ControlTile.PathControls.ChanInput"));
			parent.AddControlGroup(item);
			GroupBuilderNetworkLocationHelpers.AddControl(item, "ControlTile.Input.Attention");
			// InsertIn holds the single Insert.In control; on the function side its slot is the
			// named blank group "InsertAB".
			ControlGroup item2 = new ControlGroup(GenerateDomain("ControlTile.PathControls.InsertIn"));
			parent.AddControlGroup(item2);
			GroupBuilderNetworkLocationHelpers.AddControl(item2, "ControlTile.Insert.In");
			ControlGroup item3 = new ControlGroup(GenerateDomain("ControlTile.PathControls.InsertSelect"));
			parent.AddControlGroup(item3);
			GroupBuilderNetworkLocationHelpers.AddControl(item3, "ControlTile.Insert.A");
			GroupBuilderNetworkLocationHelpers.AddControl(item3, "ControlTile.Insert.B");
		}

		/// <summary>
		/// The four helpers build FrontPanel test function ids that differ only in name and in the
		/// last index, nameToken. ChangeMenu serves push switches and the other three serve an
		/// encoder's switch, touch and rotary parts.
		/// </summary>
		private NetworkFunctionId ChangeMenu(int nameToken)
		{
			return new NetworkFunctionId("ControlTile.TestPushSwitchFunction", AssignerRegularity.PerConsole, 0, nameToken, AssignerFunctionLocation.FrontPanel);
		}

		private NetworkFunctionId FreeNetwork(int nameToken)
		{
			return new NetworkFunctionId("ControlTile.TestEncoderFunction", AssignerRegularity.PerConsole, 0, nameToken, AssignerFunctionLocation.FrontPanel);
		}

		private NetworkFunctionId ResolveOptions(int nameToken)
		{
			return new NetworkFunctionId("ControlTile.TestEncoderFunction.Switch", AssignerRegularity.PerConsole, 0, nameToken, AssignerFunctionLocation.FrontPanel);
		}

		private NetworkFunctionId SortStream(int nameToken)
		{
			return new NetworkFunctionId("ControlTile.TestEncoderFunction.Touch", AssignerRegularity.PerConsole, 0, nameToken, AssignerFunctionLocation.FrontPanel);
		}

		/// <summary>
		/// Builds three encoder function trees. First, a blank tree whose innermost group holds
		/// fifteen blank children, one per encoder. Second, per-specifier groups that all point at
		/// the blank page under the slot name "ScreenEncoders". Third, a test tree with fifteen
		/// groups of four FrontPanel test functions.
		/// </summary>
		private void ExitDevice()
		{
			FunctionGroup item = new FunctionGroup("ControlTile.BlankPathFunctions.Encoders", AssignerRegularity.PerConsole, 0, 0);
			FunctionGroup item2 = new FunctionGroup("ControlTileBlankPathEncodersFunctionsPage", AssignerRegularity.PerConsole, 0, 0);
			item.AddFunctionGroup(item2);
			FunctionGroup item3 = new FunctionGroup(nameAvailable);
			item2.AddFunctionGroup(item3);
			FunctionGroup functionGroup = new FunctionGroup(fontHeader);
			item3.AddFunctionGroup(functionGroup);
			// Fifteen blanks matches the six left, six right and three bottom encoder groups.
			for (int i = 1; i <= 15; i++)
			{
				functionGroup.AddBlankFunctionGroup();
			}
			// Flattens the function-group specifiers of every regularity in
			// PaneTokenDriveRegularityArray. If that array is empty, no per-specifier groups are
			// made. The same query is repeated in RegisterXmlFile, so the two must stay in step
			// for the "ScreenEncoders" radio group to find these groups.
			foreach (FunctionGroupSpecifier specifier in from i in PaneTokenDriveConverter.PaneTokenDriveRegularityArray
				from s in GroupBuilder.GetFunctionGroupSpecifiers(i, null, null, 0, null)
				select s)
			{
				FunctionGroup encoders = new FunctionGroup(specifier.ToFunctionGroupId("ControlTile.PathFunctions.Encoders"));
				// The same item2 instance is added to every specifier's group under the name
				// "ScreenEncoders", which is the slot name of the encoder radio group.
				encoders.AddFunctionGroup(item2, "ScreenEncoders");
			}
			FunctionGroup parent = new FunctionGroup("ControlTile.PathTestFunctions.Encoders", AssignerRegularity.PerConsole, 0, 0);
			FunctionGroup item4 = new FunctionGroup("ControlTilePathEncodersTestFunctionsPage", AssignerRegularity.PerConsole, 0, 0);
			parent.AddFunctionGroup(item4);
			FunctionGroup item5 = new FunctionGroup("ControlTilePathEncodersTestFunctionsSubPage", AssignerRegularity.PerConsole, 0, 0);
			item4.AddFunctionGroup(item5);
			FunctionGroup item6 = new FunctionGroup("ControlTilePathEncodersTestFunctions", AssignerRegularity.PerConsole, 0, 0);
			item5.AddFunctionGroup(item6);
			// The index j runs through all fifteen encoders in control-tree order. For example, j
			// = 7 lines up with the first ControlTilePathEncoderRight group and j = 13 with the
			// first bottom encoder.
			for (int j = 1; j <= 15; j++)
			{
				FunctionGroup item7 = new FunctionGroup("ControlTilePathEncodersFunctionsEncoder.Test", AssignerRegularity.PerConsole, 0, j);
				item6.AddFunctionGroup(item7);
				// The two ResolveOptions calls fill the Switch and Switch.PH slots with the same
				// id. SortStream fills Touch and FreeNetwork fills Position, matching the four
				// controls added per encoder.
				item7.AddFunction(ResolveOptions(j));
				item7.AddFunction(ResolveOptions(j));
				item7.AddFunction(SortStream(j));
				item7.AddFunction(FreeNetwork(j));
			}
		}

		/// <summary>
		/// Builds 26 page-selection functions, one per control in DisconnectNode's group. Each pair
		/// holds the tile's own SelectControlTile function followed by its combined
		/// DetailAndSmallScreen function.
		/// </summary>
		private void DisposeBookmark()
		{
			FunctionGroup functionGroup = new FunctionGroup("ControlTile.PathFunctions.PageSelection", AssignerRegularity.PerConsole, 0, 0);
			functionGroup.AddFunction("SelectControlTileInput");
			functionGroup.AddFunction("DetailAndSmallScreenSelectInput");
			functionGroup.AddFunction("SelectControlTileTime");
			functionGroup.AddFunction("DetailAndSmallScreenSelectAllPassDelay");
			// This Config pair sits in the slot of the ControlTile.Setup.Select controls, since
			// that is the third pair in DisconnectNode.
			functionGroup.AddFunction("SelectControlTileConfig");
			functionGroup.AddFunction("DetailAndSmallScreenSelectConfig");
			functionGroup.AddFunction("SelectControlTileAux");
			functionGroup.AddFunction("DetailAndSmallScreenSelectAux");
			functionGroup.AddFunction("SelectControlTileStem");
			functionGroup.AddFunction("DetailAndSmallScreenSelectStem");
			functionGroup.AddFunction("SelectControlTileMaster");
			functionGroup.AddFunction("DetailAndSmallScreenSelectMaster");
			functionGroup.AddFunction("SelectControlTileFaderTB");
			functionGroup.AddFunction("DetailAndSmallScreenSelectFader");
			functionGroup.AddFunction("SelectControlTileVCA_MG");
			functionGroup.AddFunction("DetailAndSmallScreenSelectVCA");
			// Home has no DetailAndSmallScreen combined function, so its second slot takes
			// GotoSSFavouriteView.
			functionGroup.AddFunction("SelectControlTileHome");
			functionGroup.AddFunction("GotoSSFavouriteView");
			functionGroup.AddFunction("SelectControlTileEQ");
			functionGroup.AddFunction("DetailAndSmallScreenSelectEQ");
			functionGroup.AddFunction("SelectControlTileInsert");
			functionGroup.AddFunction("DetailAndSmallScreenSelectInsertA");
			functionGroup.AddFunction("SelectControlTileDynamics");
			functionGroup.AddFunction("DetailAndSmallScreenSelectDynamics");
			functionGroup.AddFunction("SelectControlTilePan");
			functionGroup.AddFunction("DetailAndSmallScreenSelectPanner");
			FunctionGroup functionGroup2 = new FunctionGroup("ControlTile.PathTestFunctions.PageSelection", AssignerRegularity.PerConsole, 0, 0);
			// Thirteen pairs give test ids 1 to 13, each used twice, once for the Select slot and
			// once for its .PH twin. The path test tree in ReplaceConnection continues from 14.
			for (int i = 1; i <= 13; i++)
			{
				functionGroup2.AddFunction(ChangeMenu(i));
				functionGroup2.AddFunction(ChangeMenu(i));
			}
		}

		/// <summary>
		/// Builds the path-control function trees in three parts. The blank tree pads every slot
		/// with a blank group or NoFunctionId. The per-specifier trees fill slots only for features
		/// the path's regularity reports and use NoFunctionId or blanks for the rest. The test tree
		/// puts a FrontPanel test id in every slot, with test ids 14 to 29.
		/// </summary>
		private void ReplaceConnection()
		{
			FunctionGroup parent = new FunctionGroup("ControlTile.BlankPathFunctions", AssignerRegularity.PerConsole, 0, 0);
			// This blank stands in for the DspVsDry group, the first child of the path-control
			// tree.
			parent.AddBlankFunctionGroup();
			FunctionGroup functionGroup = new FunctionGroup("ControlTile.BlankPathFunctions.Input", AssignerRegularity.PerConsole, 0, 0);
			parent.AddFunctionGroup(functionGroup);
			// Five NoFunctionId entries and one blank sub-group mirror Input's layout: two direct
			// controls, the Trim sub-group, then three more direct controls.
			functionGroup.AddFunction(GroupBuilder.NoFunctionId);
			functionGroup.AddFunction(GroupBuilder.NoFunctionId);
			functionGroup.AddBlankFunctionGroup();
			functionGroup.AddFunction(GroupBuilder.NoFunctionId);
			functionGroup.AddFunction(GroupBuilder.NoFunctionId);
			functionGroup.AddFunction(GroupBuilder.NoFunctionId);
			// These three blanks fill the ChanInput, InsertIn and InsertSelect positions.
			parent.AddBlankFunctionGroup();
			parent.AddBlankFunctionGroup();
			parent.AddBlankFunctionGroup();
			// Iterates the specifiers of every path regularity. Each specifier gets its own
			// ControlTile.PathFunctions tree, with group ids derived from the specifier by
			// ToFunctionGroupId.
			foreach (FunctionGroupSpecifier item in from i in PathRegularityConfig.AllPathRegularities
				from s in GroupBuilder.GetFunctionGroupSpecifiers(i, null, null, 0, null)
				select s)
			{
				AssignerRegularity regularity = item.Regularity;
				FunctionGroup functionGroup2 = new FunctionGroup(item.ToFunctionGroupId("ControlTile.PathFunctions"));
				FunctionGroup functionGroup3 = new FunctionGroup(item.ToFunctionGroupId("ControlTile.PathFunctions.DspVsDry"));
				functionGroup2.AddFunctionGroup(functionGroup3);
				// Each feature check adds either its real functions or the same number of
				// NoFunctionId entries: delay 2, all-pass 2, EQ 4, dynamics 8. That gives sixteen
				// slots either way, matching the sixteen DspVsDry controls.
				if (PathRegularityConfig.HasDelay(regularity))
				{
					// With the null arguments, the function name alone identifies each function,
					// and every one is located on the AudioServer.
					GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup3, "DelayIn", null, null, null, AssignerFunctionLocation.AudioServer);
					GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup3, "DelayReset", null, null, null, AssignerFunctionLocation.AudioServer);
				}
				else
				{
					functionGroup3.AddFunction(GroupBuilder.NoFunctionId);
					functionGroup3.AddFunction(GroupBuilder.NoFunctionId);
				}
				if (PathRegularityConfig.HasAllPass(regularity))
				{
					GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup3, "AllPassIn", null, null, null, AssignerFunctionLocation.AudioServer);
					GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup3, "AllPassReset", null, null, null, AssignerFunctionLocation.AudioServer);
				}
				else
				{
					functionGroup3.AddFunction(GroupBuilder.NoFunctionId);
					functionGroup3.AddFunction(GroupBuilder.NoFunctionId);
				}
				if (PathRegularityConfig.HasEQ(regularity))
				{
					// The EQ check covers both the filter pair and the EQ pair, so the FiltersIn
					// and EqIn controls are filled or padded together.
					GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup3, "FilterIn", null, null, null, AssignerFunctionLocation.AudioServer);
					GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup3, "FilterReset", null, null, null, AssignerFunctionLocation.AudioServer);
					GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup3, "EQIn", null, null, null, AssignerFunctionLocation.AudioServer);
					GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup3, "EQReset", null, null, null, AssignerFunctionLocation.AudioServer);
				}
				else
				{
					functionGroup3.AddFunction(GroupBuilder.NoFunctionId);
					functionGroup3.AddFunction(GroupBuilder.NoFunctionId);
					functionGroup3.AddFunction(GroupBuilder.NoFunctionId);
					functionGroup3.AddFunction(GroupBuilder.NoFunctionId);
				}
				if (PathRegularityConfig.HasDynamics(regularity))
				{
					GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup3, "CompIn", null, null, null, AssignerFunctionLocation.AudioServer);
					GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup3, "CompReset", null, null, null, AssignerFunctionLocation.AudioServer);
					GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup3, "CompMomentaryKeySolo", null, null, null, AssignerFunctionLocation.AudioServer);
					GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup3, "CompEnableWarmth", null, null, null, AssignerFunctionLocation.AudioServer);
					GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup3, "GateIn", null, null, null, AssignerFunctionLocation.AudioServer);
					GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup3, "GateReset", null, null, null, AssignerFunctionLocation.AudioServer);
					GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup3, "GateMomentaryKeySolo", null, null, null, AssignerFunctionLocation.AudioServer);
					GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup3, "GateExpand", null, null, null, AssignerFunctionLocation.AudioServer);
				}
				else
				{
					functionGroup3.AddFunction(GroupBuilder.NoFunctionId);
					functionGroup3.AddFunction(GroupBuilder.NoFunctionId);
					functionGroup3.AddFunction(GroupBuilder.NoFunctionId);
					functionGroup3.AddFunction(GroupBuilder.NoFunctionId);
					functionGroup3.AddFunction(GroupBuilder.NoFunctionId);
					functionGroup3.AddFunction(GroupBuilder.NoFunctionId);
					functionGroup3.AddFunction(GroupBuilder.NoFunctionId);
					functionGroup3.AddFunction(GroupBuilder.NoFunctionId);
				}
				FunctionGroup functionGroup4 = new FunctionGroup(item.ToFunctionGroupId("ControlTile.PathFunctions.Input"));
				functionGroup2.AddFunctionGroup(functionGroup4);
				// The first Input slot, Trim.Switch, holds SelectSmallScreenGain, which is also a
				// choice of the "TrimEncoder" radio group.
				if (PathRegularityConfig.HasStandardInput(regularity))
				{
					functionGroup4.AddFunction("SelectSmallScreenGain", AssignerRegularity.PerConsole, 0, 0);
				}
				else
				{
					functionGroup4.AddFunction(GroupBuilder.NoFunctionId);
				}
				// Pads the Trim.Touch slot, which has no path function.
				functionGroup4.AddFunction(GroupBuilder.NoFunctionId);
				FunctionGroup item2 = new FunctionGroup(item.ToFunctionGroupId("ControlTile.PathFunctions.Input.Trim"));
				// The name "TrimEncoder" marks this sub-group as the slot that the radio group
				// built in RegisterXmlFile switches between the Trim and Gain groups.
				functionGroup4.AddFunctionGroup(item2, "TrimEncoder");
				if (PathRegularityConfig.HasSingleTrim(regularity))
				{
					GroupBuilderNetworkLocationHelpers.AddFunction(item2, "Trim", null, null, null, AssignerFunctionLocation.AudioServer);
				}
				else
				{
					item2.AddFunction(GroupBuilder.NoFunctionId);
				}
				if (PathRegularityConfig.HasStandardInput(regularity))
				{
					// The Gain group is not added under functionGroup4; the "TrimEncoder" radio
					// group names ControlTile.PathFunctions.Input.Gain as its Gain target. It is
					// built under the same HasStandardInput condition that RegisterXmlFile uses to
					// choose specifiers for that group.
					GroupBuilderNetworkLocationHelpers.AddFunction(new FunctionGroup(item.ToFunctionGroupId("ControlTile.PathFunctions.Input.Gain")), "ActiveGain", null, null, null, AssignerFunctionLocation.AudioServer);
				}
				// Solo needs both conditions, so a path with solo but no single trim gets
				// NoFunctionId in this slot.
				if (PathRegularityConfig.HasSolo(regularity) && PathRegularityConfig.HasSingleTrim(regularity))
				{
					GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup4, "MomentaryPreTrimSolo", null, null, null, AssignerFunctionLocation.AudioServer);
				}
				else
				{
					functionGroup4.AddFunction(GroupBuilder.NoFunctionId);
				}
				if (PathRegularityConfig.HasSinglePolarityInvert(regularity))
				{
					GroupBuilderNetworkLocationHelpers.AddFunction(functionGroup4, "InputPolarity", null, null, null, AssignerFunctionLocation.AudioServer);
				}
				else
				{
					functionGroup4.AddFunction(GroupBuilder.NoFunctionId);
				}
				// Pads the Polarity.PH slot.
				functionGroup4.AddFunction(GroupBuilder.NoFunctionId);
				// Either branch adds exactly one child, keeping ChanInput third among the path
				// groups.
				if (PathRegularityConfig.HasStandardInput(regularity))
				{
					FunctionGroup item3 = new FunctionGroup(item.ToFunctionGroupId("ControlTile.PathFunctions.ChanInput"));
					functionGroup2.AddFunctionGroup(item3);
					GroupBuilderNetworkLocationHelpers.AddFunction(item3, "Attention", null, null, null, AssignerFunctionLocation.AudioServer);
				}
				else
				{
					functionGroup2.AddBlankFunctionGroup();
				}
				// A named blank in the InsertIn position that the "InsertAB" radio group fills
				// with the InsertA or InsertB group.
				functionGroup2.AddBlankFunctionGroup("InsertAB");
				if (PathRegularityConfig.HasTwoInserts(regularity))
				{
					// Like Gain, these groups are not attached here; the "InsertAB" radio group
					// names them as targets. RegisterXmlFile selects specifiers with the same
					// HasTwoInserts test.
					GroupBuilderNetworkLocationHelpers.AddFunction(new FunctionGroup(item.ToFunctionGroupId("ControlTile.PathFunctions.InsertA")), "InsertInA", null, null, null, AssignerFunctionLocation.AudioServer);
					GroupBuilderNetworkLocationHelpers.AddFunction(new FunctionGroup(item.ToFunctionGroupId("ControlTile.PathFunctions.InsertB")), "InsertInB", null, null, null, AssignerFunctionLocation.AudioServer);
				}
				// Repeats the HasTwoInserts test so that a path without two inserts still gets a
				// blank fifth child.
				if (PathRegularityConfig.HasTwoInserts(regularity))
				{
					FunctionGroup functionGroup5 = new FunctionGroup(item.ToFunctionGroupId("ControlTile.PathFunctions.InsertSelect"));
					functionGroup2.AddFunctionGroup(functionGroup5);
					functionGroup5.AddFunction(queryInitialized);
					functionGroup5.AddFunction(handlerInstance);
				}
				else
				{
					functionGroup2.AddBlankFunctionGroup();
				}
			}
			// The test tree has one set for all paths, per console with index 0, and the same
			// five-child layout as the control tree.
			FunctionGroup parent2 = new FunctionGroup("ControlTile.PathTestFunctions", AssignerRegularity.PerConsole, 0, 0);
			FunctionGroup functionGroup6 = new FunctionGroup("ControlTile.PathTestFunctions.DspVsDry", AssignerRegularity.PerConsole, 0, 0);
			parent2.AddFunctionGroup(functionGroup6);
			// Paired ids follow the .PH twins. For example, 16 covers DelayIn and DelayIn.PH,
			// while 21 and 22 each cover a single control (CompSolo, CompTube), for sixteen
			// entries in all.
			functionGroup6.AddFunction(ChangeMenu(16));
			functionGroup6.AddFunction(ChangeMenu(16));
			functionGroup6.AddFunction(ChangeMenu(17));
			functionGroup6.AddFunction(ChangeMenu(17));
			functionGroup6.AddFunction(ChangeMenu(18));
			functionGroup6.AddFunction(ChangeMenu(18));
			functionGroup6.AddFunction(ChangeMenu(19));
			functionGroup6.AddFunction(ChangeMenu(19));
			functionGroup6.AddFunction(ChangeMenu(20));
			functionGroup6.AddFunction(ChangeMenu(20));
			functionGroup6.AddFunction(ChangeMenu(21));
			functionGroup6.AddFunction(ChangeMenu(22));
			functionGroup6.AddFunction(ChangeMenu(23));
			functionGroup6.AddFunction(ChangeMenu(23));
			functionGroup6.AddFunction(ChangeMenu(24));
			functionGroup6.AddFunction(ChangeMenu(25));
			FunctionGroup functionGroup7 = new FunctionGroup("ControlTile.PathTestFunctions.Input", AssignerRegularity.PerConsole, 0, 0);
			parent2.AddFunctionGroup(functionGroup7);
			// Index 16 is reused across switch, touch and position, here as encoder test functions
			// rather than the push-switch id 16 in DspVsDry.
			functionGroup7.AddFunction(ResolveOptions(16));
			functionGroup7.AddFunction(SortStream(16));
			FunctionGroup functionGroup8 = new FunctionGroup("ControlTile.PathTestFunctions.Input.Trim", AssignerRegularity.PerConsole, 0, 0);
			functionGroup7.AddFunctionGroup(functionGroup8);
			functionGroup8.AddFunction(FreeNetwork(16));
			// These three entries fill Solo (14), Polarity (15) and Polarity.PH (15), after the
			// Trim sub-group.
			functionGroup7.AddFunction(ChangeMenu(14));
			functionGroup7.AddFunction(ChangeMenu(15));
			functionGroup7.AddFunction(ChangeMenu(15));
			// The last three groups take one id per control: ChanInput 26, InsertIn 27,
			// InsertSelect 28 and 29.
			FunctionGroup functionGroup9 = new FunctionGroup("ControlTile.PathTestFunctions.ChanInput", AssignerRegularity.PerConsole, 0, 0);
			parent2.AddFunctionGroup(functionGroup9);
			functionGroup9.AddFunction(ChangeMenu(26));
			FunctionGroup functionGroup10 = new FunctionGroup("ControlTile.PathTestFunctions.InsertIn", AssignerRegularity.PerConsole, 0, 0);
			parent2.AddFunctionGroup(functionGroup10);
			functionGroup10.AddFunction(ChangeMenu(27));
			FunctionGroup functionGroup11 = new FunctionGroup("ControlTile.PathTestFunctions.InsertSelect", AssignerRegularity.PerConsole, 0, 0);
			parent2.AddFunctionGroup(functionGroup11);
			functionGroup11.AddFunction(ChangeMenu(28));
			functionGroup11.AddFunction(ChangeMenu(29));
		}

		/// <summary>
		/// Builds three radio-group selections and fourteen combined functions; none is stored, so
		/// anything they register comes from their constructors. Each radio group names a parent
		/// group, a slot name and the specifiers it applies to, and these must agree with the names
		/// and specifier sets used in ReplaceConnection and ExitDevice.
		/// </summary>
		private void RegisterXmlFile()
		{
			// Only specifiers of regularities with two inserts, the same set for which
			// ReplaceConnection builds the InsertA and InsertB groups.
			FunctionGroupSpecifier[] selectionFunctionGroupSpecifiers = (from i in PathRegularityConfig.AllPathRegularities
				where PathRegularityConfig.HasTwoInserts(i)
				from s in GroupBuilder.GetFunctionGroupSpecifiers(i, null, null, 0, null)
				select s).ToArray();
			// Slot "InsertAB" under ControlTile.PathFunctions gets two choices.
			// SelectSmallScreenInsertA and SelectSmallScreenInsertB are the names of
			// queryInitialized and handlerInstance.
			new RadioGroupSelectionFunctions(AssignerRegularity.PerConsole, 0, 0, "ControlTile.PathFunctions", "InsertAB", selectionFunctionGroupSpecifiers, new RadioGroupSelectionFunctions.FunctionDetails[2]
			{
				new RadioGroupSelectionFunctions.FunctionDetails("SelectSmallScreenInsertA", new string[1] { "InsA" }, "ControlTile.PathFunctions.InsertA", null, (LedColourType)0),
				new RadioGroupSelectionFunctions.FunctionDetails("SelectSmallScreenInsertB", new string[1] { "InsB" }, "ControlTile.PathFunctions.InsertB", null, (LedColourType)0)
			}, (LedColourType)0);
			FunctionGroupSpecifier[] selectionFunctionGroupSpecifiers2 = (from i in PathRegularityConfig.AllPathRegularities
				where PathRegularityConfig.HasStandardInput(i)
				from s in GroupBuilder.GetFunctionGroupSpecifiers(i, null, null, 0, null)
				select s).ToArray();
			// Trim is the only choice with selectOnSwitchOff set to true, and Gain passes false.
			// Its function name SelectSmallScreenGain is the one placed in the Trim.Switch slot.
			new RadioGroupSelectionFunctions(AssignerRegularity.PerConsole, 0, 0, "ControlTile.PathFunctions.Input", "TrimEncoder", selectionFunctionGroupSpecifiers2, new RadioGroupSelectionFunctions.FunctionDetails[2]
			{
				new RadioGroupSelectionFunctions.FunctionDetails("SelectSmallScreenTrim", new string[1] { "Trim" }, "ControlTile.PathFunctions.Input.Trim", null, (LedColourType)0, selectOnSwitchOff: true),
				new RadioGroupSelectionFunctions.FunctionDetails("SelectSmallScreenGain", new string[1] { "Gain" }, "ControlTile.PathFunctions.Input.Gain", null, (LedColourType)0, selectOnSwitchOff: false)
			}, (LedColourType)0);
			// Same specifier set as the "ScreenEncoders" groups made in ExitDevice.
			FunctionGroupSpecifier[] selectionFunctionGroupSpecifiers3 = (from i in PaneTokenDriveConverter.PaneTokenDriveRegularityArray
				from s in GroupBuilder.GetFunctionGroupSpecifiers(i, null, null, 0, null)
				select s).ToArray();
			// Passed only to the last five encoder pages, from Home to Automation; the other
			// twelve pass null.
			FunctionGroupSpecifier limitSpecifier = new FunctionGroupSpecifier(AssignerRegularity.PerConsole, 0, 0);
			// Seventeen pages for the "ScreenEncoders" slot. Each gives its selecting function,
			// one or more labels and a target group under ControlTilePathEncodersFunctions.
			new RadioGroupSelectionFunctions(AssignerRegularity.PerConsole, 0, 0, "ControlTile.PathFunctions.Encoders", "ScreenEncoders", selectionFunctionGroupSpecifiers3, new RadioGroupSelectionFunctions.FunctionDetails[17]
			{
				new RadioGroupSelectionFunctions.FunctionDetails("SelectControlTileEQ", new string[1] { "EQ" }, "ControlTilePathEncodersFunctions.EQPage", null, (LedColourType)0),
				new RadioGroupSelectionFunctions.FunctionDetails("SelectControlTileDynamics", new string[1] { "Dyn" }, "ControlTilePathEncodersFunctions.DynamicsPage", null, (LedColourType)0),
				new RadioGroupSelectionFunctions.FunctionDetails("SelectControlTileTime", new string[1] { "Time" }, "ControlTilePathEncodersFunctions.DelayPage", null, (LedColourType)0),
				new RadioGroupSelectionFunctions.FunctionDetails("SelectControlTilePan", new string[1] { "Pan" }, "ControlTilePathEncodersFunctions.PanPage", null, (LedColourType)0),
				new RadioGroupSelectionFunctions.FunctionDetails("SelectControlTileInput", new string[2] { "Inp", "Input" }, "ControlTilePathEncodersFunctions.InputPage", null, (LedColourType)0),
				new RadioGroupSelectionFunctions.FunctionDetails("SelectControlTileVCA_MG", new string[1] { "VCA" }, "ControlTilePathEncodersFunctions.MgVcaPage", null, (LedColourType)0),
				new RadioGroupSelectionFunctions.FunctionDetails("SelectControlTileFaderTB", new string[2] { "Fade", "Fader" }, "ControlTilePathEncodersFunctions.FaderPage", null, (LedColourType)0),
				new RadioGroupSelectionFunctions.FunctionDetails("SelectControlTileConfig", new string[2] { "Chan", "Channel" }, "ControlTilePathEncodersFunctions.ConfigPage", null, (LedColourType)0),
				new RadioGroupSelectionFunctions.FunctionDetails("SelectControlTileAux", new string[1] { "Aux" }, "ControlTilePathEncodersFunctions.AuxPage", null, (LedColourType)0),
				new RadioGroupSelectionFunctions.FunctionDetails("SelectControlTileStem", new string[1] { "Stem" }, "ControlTilePathEncodersFunctions.StemPage", null, (LedColourType)0),
				new RadioGroupSelectionFunctions.FunctionDetails("SelectControlTileMaster", new string[2] { "Mast", "Master" }, "ControlTilePathEncodersFunctions.MasterPage", null, (LedColourType)0),
				new RadioGroupSelectionFunctions.FunctionDetails("SelectControlTileInsert", new string[2] { "Ins", "Insert" }, "ControlTilePathEncodersFunctions.InsertPage", null, (LedColourType)0),
				new RadioGroupSelectionFunctions.FunctionDetails("SelectControlTileHome", new string[1] { "Home" }, "ControlTilePathEncodersFunctions.HomePage", limitSpecifier, (LedColourType)0),
				new RadioGroupSelectionFunctions.FunctionDetails("SelectControlTileMuteGroupMasters", new string[3] { "MG", "Mute Groups", "Mute Group Masters" }, "ControlTilePathEncodersFunctions.MuteGroupMastersPage", limitSpecifier, (LedColourType)0),
				new RadioGroupSelectionFunctions.FunctionDetails("SelectControlTileUserButtons", new string[2] { "User", "User Buttons" }, "ControlTilePathEncodersFunctions.UserButtonsPage", limitSpecifier, (LedColourType)0),
				new RadioGroupSelectionFunctions.FunctionDetails("SelectControlTileMenuButtons", new string[2] { "Menu", "Menu Buttons" }, "ControlTilePathEncodersFunctions.MenuButtonsPage", limitSpecifier, (LedColourType)0),
				new RadioGroupSelectionFunctions.FunctionDetails("SelectControlTileAutomation", new string[2] { "Auto", "Automation" }, "ControlTilePathEncodersFunctions.AutomationPage", limitSpecifier, (LedColourType)0)
			}, (LedColourType)0);
			// Combines the tile's Insert page selection with the InsertA choice; the B version
			// below differs only in its second input, handlerInstance.
			new AndSwitchFunction("SelectControlTileInsertA", AssignerRegularity.PerConsole, 0, 0, new string[2] { "InsA", "Insert A" }, new NetworkFunctionId[2]
			{
				new NetworkFunctionId("SelectControlTileInsert", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here),
				queryInitialized
			});
			new AndSwitchFunction("SelectControlTileInsertB", AssignerRegularity.PerConsole, 0, 0, new string[2] { "InsB", "Insert B" }, new NetworkFunctionId[2]
			{
				new NetworkFunctionId("SelectControlTileInsert", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here),
				handlerInstance
			});
			// Creates one combined function per dictionary entry, twelve in all. Their names are
			// the DetailAndSmallScreen functions listed in DisposeBookmark.
			foreach (KeyValuePair<string, string> window in currentWindow)
			{
				// The key doubles as the single label and as the FrontPanel function name, while
				// the value is the tile function at location Here.
				new AndSwitchFunction("DetailAndSmallScreen" + window.Key, AssignerRegularity.PerConsole, 0, 0, new string[1] { window.Key }, new NetworkFunctionId[2]
				{
					new NetworkFunctionId(window.Key, AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel),
					new NetworkFunctionId(window.Value, AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here)
				});
			}
		}
	}
}
