/*
 * Keeps one ConditionFactory for each entry in PathDisplayNumMapConstants.MappedRegularities,
 * built from that entry's map mode and optional first-N value, and shares it through a single
 * process-wide instance. The constructor fills the dictionary, registers the "PATHNum" diagnostic
 * command level with the singleton Interp, and only then publishes itself, so CheckComponent
 * asserts if it is read before construction ends. CleanAspect returns null for a regularity that
 * has no entry. The console commands read a regularity number and a regular index, and check both
 * against the enum and the factory's Map before printing or changing an entry.
 */
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Constants;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace AudioServer
{
	internal class ProcessProvider
	{
		/// <summary>
		/// Set once, as the constructor's last step; the constructor asserts it is still null, so
		/// creating a second instance trips that assertion.
		/// </summary>
		private static ProcessProvider instance;

		/// <summary>
		/// Dictionary.Add throws on a duplicate key, so MappedRegularities must list each
		/// regularity at most once.
		/// </summary>
		private readonly Dictionary<AssignerRegularity, ConditionFactory> stacks = new Dictionary<AssignerRegularity, ConditionFactory>();

		public static ProcessProvider CheckComponent
		{
			get
			{
				PriroraAssert.Assert(instance != null);
				return instance;
			}
		}

		public ProcessProvider()
		{
			PriroraAssert.Assert(instance == null, "PathDisplayNumMapStore already created.");
			foreach (PathDisplayNumMapConstants.MapConfigData mappedRegularity in PathDisplayNumMapConstants.MappedRegularities)
			{
				AssignerRegularity regularity = mappedRegularity.Regularity;
				PathDisplayNumMapConstants.MapMode mapMode = mappedRegularity.MapMode;
				int? setFirstN = mappedRegularity.SetFirstN;
				stacks.Add(regularity, new ConditionFactory(regularity, mapMode, setFirstN));
			}
			RegisterCommands();
			instance = this;
		}

		public ConditionFactory CleanAspect(AssignerRegularity regularity)
		{
			// TryGetValue leaves stack null when the key is missing, so a regularity without a map
			// gives the caller null rather than an exception.
			stacks.TryGetValue(regularity, out var stack);
			return stack;
		}

		private static void ShowRegularities()
		{
			Console.WriteLine("Regularities available are:");
			foreach (PathDisplayNumMapConstants.MapConfigData mappedRegularity in PathDisplayNumMapConstants.MappedRegularities)
			{
				AssignerRegularity regularity = mappedRegularity.Regularity;
				Console.WriteLine("{0} {1}", (int)regularity, regularity);
			}
		}

		private void ShowDisplayNumber()
		{
			Singleton<Interp>.Instance.GetInt(out var regularityNum);
			Singleton<Interp>.Instance.GetInt(out var regular);
			// Enum.IsDefined on the raw int rejects any number that matches no declared
			// AssignerRegularity member before the cast is made.
			if (!Enum.IsDefined(typeof(AssignerRegularity), regularityNum))
			{
				Console.WriteLine("Regularity {0} is not a valid regularity. Use ShowRegularities to see valid entries", regularityNum);
				return;
			}
			AssignerRegularity assignerRegularity = (AssignerRegularity)regularityNum;
			stacks.TryGetValue(assignerRegularity, out var stack);
			// A defined regularity can still have no factory when MappedRegularities does not list
			// it.
			if (stack == null)
			{
				Console.WriteLine("Regularity {0} doesn't have mapped display numbers. Use ShowRegularities to see valid entries", assignerRegularity);
			}
			else if (regular < 0 || regular >= stack.Map.Count)
			{
				Console.WriteLine("Regular {0} is outside of valid range {1}..{2}", regular, 0, stack.Map.Count - 1);
			}
			else
			{
				// The regular is used directly as the index into Map; a stored value of -1 is
				// printed with a "hidden" suffix.
				int displayNum = stack.Map[regular];
				Console.WriteLine("Regular {0} has display number {1}{2}", regular, displayNum, (displayNum == -1) ? " (hidden)" : string.Empty);
			}
		}

		private void SetDisplayNumber()
		{
			Singleton<Interp>.Instance.GetInt(out var regularityNum);
			Singleton<Interp>.Instance.GetInt(out var regular);
			Singleton<Interp>.Instance.GetInt(out var displayNum);
			if (!Enum.IsDefined(typeof(AssignerRegularity), regularityNum))
			{
				Console.WriteLine("Regularity {0} is not a valid regularity. Use ShowRegularities to see valid entries", regularityNum);
				return;
			}
			AssignerRegularity assignerRegularity = (AssignerRegularity)regularityNum;
			stacks.TryGetValue(assignerRegularity, out var stack);
			if (stack == null)
			{
				Console.WriteLine("Regularity {0} doesn't have mapped display numbers. Use ShowRegularities to see valid entries", assignerRegularity);
			}
			else if (regular < 0 || regular >= stack.Map.Count)
			{
				Console.WriteLine("Regular {0} is outside of valid range {1}..{2}", regular, 0, stack.Map.Count - 1);
			}
			else
			{
				// The Map is copied, one entry is replaced, and the whole list goes to
				// IncreasePlugin, so this method never writes into stack.Map itself. displayNum is
				// not range-checked here.
				List<int> list = new List<int>(stack.Map);
				list[regular] = displayNum;
				stack.IncreasePlugin(list);
			}
		}

		private void ShowMap(UserArgumentValues args)
		{
			// Reads the regularity through the named "regularity" argument declared on the MAP
			// command, so the enum parse and the error path are handled together.
			if (args.GetEnumValueForArgument<AssignerRegularity>("regularity", out var regularity))
			{
				stacks.TryGetValue(regularity, out var stack);
				if (stack == null)
				{
					Console.WriteLine("Regularity {0} doesn't have mapped display numbers.", regularity);
					ShowRegularities();
					return;
				}
				Console.WriteLine("Showing mapping for {0}:", regularity);
				for (int i = 0; i < stack.Map.Count; i++)
				{
					int displayNum = stack.Map[i];
					Console.WriteLine("  Regular {0} has display number {1}{2}", i, displayNum, (displayNum == -1) ? " (hidden)" : string.Empty);
				}
			}
			else
			{
				Console.WriteLine("Not a valid regularity!");
				ShowRegularities();
			}
		}

		private void RegisterCommands()
		{
			CmdLevel cmdLevel = new CmdLevel("PATHNum", "Path display number mapping diagnostics");
			cmdLevel.AddCmd(new Cmd("REG", "Shows the regularity numbers taken by other commands", ShowRegularities));
			cmdLevel.AddCmd(new Cmd("SHOW", "<Regularity> <Regular> Shows display number for path", ShowDisplayNumber));
			cmdLevel.AddCmd(new Cmd("SET", "<Regularity> <Regular> <DisplayNum> Sets display number for path", SetDisplayNumber));
			// MAP is the only command here that declares its argument; REG, SHOW and SET read
			// their integers positionally from the interpreter.
			cmdLevel.AddCmd(new Cmd("MAP", "<regularity> Show the whole map for this regularity", ShowMap, new MandatoryArgument("regularity", "The regularity of the map to display")));
			Singleton<Interp>.Instance.AddCmd(cmdLevel);
		}
	}
}
