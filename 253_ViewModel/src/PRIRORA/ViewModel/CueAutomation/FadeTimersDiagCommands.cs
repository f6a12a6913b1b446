/*
 * Registers console diagnostic commands for one selection manager and forwards them to that
 * manager, the two cell data stores and the editor. The commands are added in the constructor,
 * under a level named from the manager's DiagStr plus "FadeTimerSel". Selection commands parse a
 * section, a regularity and a regular number. A regular of zero means the whole regularity row.
 */
namespace PRIRORA.ViewModel.CueAutomation
{
using System;

using PRIRORA.CmdInterp;
using NetworkTypes;
using UtilsLib;

public class FadeTimersDiagCommands
{
	private readonly FadeTimersCellSelectionStateManager manager;

	private readonly FadeTimersEditor editor;

	private readonly CrossfadeFilterCellDataStore pathTypeStore;

	private readonly CrossfadeFilterCellDataStore detailsStore;

	public FadeTimersDiagCommands(FadeTimersCellSelectionStateManager manager, FadeTimersEditor editor,
		CrossfadeFilterCellDataStore pathTypeStore, CrossfadeFilterCellDataStore detailsStore)
	{
		this.manager = manager;
		this.editor = editor;
		this.pathTypeStore = pathTypeStore;
		this.detailsStore = detailsStore;
		CmdLevel cmdLevel = Singleton<Interp>.Instance.FindOrAddLevel(manager.DiagStr + "FadeTimerSel",
			"Fade Timers cell selection");
		cmdLevel.AddCmd(new Cmd("Set", "Set Selection", SetSelection, GetSelectionArguments()));
		cmdLevel.AddCmd(new Cmd("Clear", "Clear Selection", ClearSelection, GetSelectionArguments()));
		cmdLevel.AddCmd(new Cmd("Toggle", "Set Selection", ToggleSelection, GetSelectionArguments()));
		cmdLevel.AddCmd(new Cmd("Show", "Show Selections", ShowSelections));
		cmdLevel.AddCmd(new Cmd("REGistered", "Show all registered sections and regularities",
			ShowRegistered));
		cmdLevel.AddCmd(new Cmd("Cells", "Show all current cell VMs", ShowCells));
		cmdLevel.AddCmd(new Cmd("EnCell", "set cell selection", SetCellSelection,
			GetSelectionArguments()));
		cmdLevel.AddCmd(new Cmd("Mode", "Toggle editor mode between single and multi cell",
			ToggleEditorMode));
	}

	private Argument[] GetSelectionArguments()
	{
		// A new argument array is built for each command that takes arguments.
		return new Argument[3]
		{
			new MandatoryArgument("AutoSection",
				"AutoSection. Using NotSet here will mean all sections/regularities/regulars are used and other args ignored."),
			new MandatoryArgument("Regularity",
				"Regularity. Using NotSet here will include all registered regularities in selection."),
			new MandatoryArgument("Regular", "Regular. If zero value is given, then all regulars are selected.")
		};
	}

	private void SetCellSelection(UserArgumentValues args)
	{
		// Looks up the cell only in pathTypeStore, not detailsStore. The flag is set directly on
		// the cell rather than through the manager, and nothing is printed if no cell matches.
		if (ParseArguments(args, out AutoSection section, out AssignerRegularity regular, out int? reg))
		{
			FilterUpdateItem itemData = new(reg, regular, section);
			CrossfadeFilterCellData? crossfadeFilterCellData = pathTypeStore.TryGetGeneratorForFilter(itemData);
			if (crossfadeFilterCellData != null)
			{
				crossfadeFilterCellData.IsSelectedForEdit = true;
				Console.WriteLine($"Set {crossfadeFilterCellData}!");
			}
		}
	}

	private bool ParseArguments(UserArgumentValues args, out AutoSection section,
		out AssignerRegularity regularity, out int? regular)
	{
		bool enumValueForArgument =
			args.GetEnumValueForArgument("AutoSection", out section);
		bool enumValueForArgument2 =
			args.GetEnumValueForArgument("Regularity", out regularity);

		bool intValueForArgument = args.GetInt32ValueForArgument("Regular", out int items);
		// Zero maps to null, which the manager treats as the whole row.
		regular = items == 0 ? null : items;
		// This returns true only if all three arguments parsed, and callers ignore the out values
		// otherwise.
		return enumValueForArgument && enumValueForArgument2 && intValueForArgument;
	}

	private void SetSelection(UserArgumentValues args)
	{
		EditSelection(args, EditType.Set);
	}

	private void ClearSelection(UserArgumentValues args)
	{
		EditSelection(args, EditType.Clear);
	}

	private void ToggleSelection(UserArgumentValues args)
	{
		EditSelection(args, EditType.Toggle);
	}

	private void EditSelection(UserArgumentValues args, EditType cmdType)
	{
		if (ParseArguments(args, out AutoSection section, out AssignerRegularity regular, out int? reg))
		{
			// A NotSet section ignores the regularity and the regular and applies the command to
			// every registered row.
			if (section == AutoSection.NotSet)
			{
				manager.ChangeAllSelections(cmdType);
			}
			else if (regular == AssignerRegularity.NotSet)
			{
				Console.WriteLine("TODO...");
			}
			else
			{
				manager.EditSelectionState(new FilterUpdateItem(reg, regular, section), cmdType);
			}
		}
	}

	private void ShowSelections()
	{
		manager.Show();
	}

	private void ShowRegistered()
	{
		manager.ShowRegistered();
	}

	private void ShowCells()
	{
		pathTypeStore.Show();
		detailsStore.Show();
	}

	private void ToggleEditorMode()
	{
		// The mode is flipped with a null argument, and the resulting mode is printed.
		editor.ToggleMode(null);
		Console.WriteLine("Editor mode now " + editor.Mode);
	}
}
}
