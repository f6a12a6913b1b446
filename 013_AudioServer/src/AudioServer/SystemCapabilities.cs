/*
 * Builds per-console switches that change the system model along one dimension while keeping the
 * other. Models are grouped two ways: by family (S500, S300, TCR) and by target (T25, T80, TE1,
 * TE2). Each switch holds the models that have its own value, plus the grouping for the other
 * dimension. SortVector intersects the current model's group with those models and yields a target
 * only when exactly one matches. Each switch lights its LED when the current model already has its
 * value, marks its input valid only when a unique target exists, and refreshes both on every
 * ModelChanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	class DockingPaneEditor
	{
		/// <summary>
		/// Enumerates every Model value afresh on each access; the static sets below are built from
		/// it once, when the type is initialised.
		/// </summary>
		private static IEnumerable<Model> CheckComponent => Enum.GetValues(typeof(Model)).Cast<Model>();

		/// <summary>
		/// Family groups, given to the target switches so that a target switch keeps the current
		/// model's family.
		/// </summary>
		private static readonly List<HashSet<Model>> normalSimilar = new List<HashSet<Model>>
		{
			new HashSet<Model>(CheckComponent.Where(model => model.IsS500())),
			new HashSet<Model>(CheckComponent.Where(model => model.IsS300())),
			new HashSet<Model>(CheckComponent.Where(model => model.IsTcr())),
		};

		/// <summary>
		/// Target groups, given to the family switches so that a family switch keeps the current
		/// model's target.
		/// </summary>
		private static readonly List<HashSet<Model>> coverAudible = new List<HashSet<Model>>
		{
			new HashSet<Model>(CheckComponent.Where(model => model.TargetsT25())),
			new HashSet<Model>(CheckComponent.Where(model => model.TargetsT80())),
			new HashSet<Model>(CheckComponent.Where(model => model.TargetsTE1())),
			new HashSet<Model>(CheckComponent.Where(model => model.TargetsTE2())),
		};

		/// <summary>
		/// Creates the seven switches only for the broadcast family; other builds get none. The
		/// instances are not stored, but each stays referenced through its handler on
		/// systemModel.ModelChanged.
		/// </summary>
		public DockingPaneEditor(SystemModel systemModel)
		{
			if (!Options.Options.IsBroadcastFamily)
			{
				return;
			}

			new XmlFile(new FunctionId("SelectT80", AssignerRegularity.PerConsole, 0, 0), new[] { "T80" }, systemModel,
				new HashSet<Model>(CheckComponent.Where(model => model.TargetsT80())), normalSimilar);

			new XmlFile(new FunctionId("SelectT25", AssignerRegularity.PerConsole, 0, 0), new[] { "T25" }, systemModel,
				new HashSet<Model>(CheckComponent.Where(model => model.TargetsT25())), normalSimilar);

			new XmlFile(new FunctionId("SelectTE1", AssignerRegularity.PerConsole, 0, 0), new[] { "TE1" }, systemModel,
				new HashSet<Model>(CheckComponent.Where(model => model.TargetsTE1())), normalSimilar);

			new XmlFile(new FunctionId("SelectTE2", AssignerRegularity.PerConsole, 0, 0), new[] { "TE2" }, systemModel,
				new HashSet<Model>(CheckComponent.Where(model => model.TargetsTE2())), normalSimilar);

			new XmlFile(new FunctionId("SelectS500", AssignerRegularity.PerConsole, 0, 0), new[] { "S500" }, systemModel,
				new HashSet<Model>(CheckComponent.Where(model => model.IsS500())), coverAudible);

			new XmlFile(new FunctionId("SelectS300", AssignerRegularity.PerConsole, 0, 0), new[] { "S300" }, systemModel,
				new HashSet<Model>(CheckComponent.Where(model => model.IsS300())), coverAudible);

			new XmlFile(new FunctionId("SelectTCR", AssignerRegularity.PerConsole, 0, 0), new[] { "TCR" }, systemModel,
				new HashSet<Model>(CheckComponent.Where(model => model.IsTcr())), coverAudible);
		}

		/// <summary>
		/// True when SortVector finds a unique target; the switches use it to mark their input
		/// valid.
		/// </summary>
		public static bool CleanAspect(Model option, HashSet<Model> availableNow, List<HashSet<Model>> indexMap)
		{
			return SortVector(option, availableNow, indexMap).HasValue;
		}

		/// <summary>
		/// Finds the first group in indexMap that contains option, or uses option alone if none
		/// does. It then returns the only member of availableNow in that group, or null when none
		/// or more than one match, so HashSet enumeration order cannot change the result. Example:
		/// option is an S500 model, indexMap is the family groups and availableNow holds the T80
		/// models; if exactly one S500 model targets T80, that model is returned.
		/// </summary>
		public static Model? SortVector(Model option, HashSet<Model> availableNow, List<HashSet<Model>> indexMap)
		{
			Model? foundModel = null;
			HashSet<Model> grouping = null;
			foreach (HashSet<Model> toCheck in indexMap)
			{
				if (toCheck.Contains(option))
				{
					grouping = toCheck;
					break;
				}
			}

			// A model in no group can only map to itself, so the result is option when
			// availableNow contains it, and null otherwise.
			if (grouping == null)
			{
				grouping = new HashSet<Model> { option };
			}

			foreach (Model groupMember in availableNow)
			{
				if (!grouping.Contains(groupMember))
				{
					continue;
				}

				if (foundModel == null)
				{
					foundModel = groupMember;
				}
				else
				{
					// A second match makes the choice ambiguous, so the result is cleared and the
					// scan stops.
					foundModel = null;
					break;
				}
			}
			return foundModel;
		}
	}

	/// <summary>
	/// One switch for a single model value: availableNow is the set of models that have that value,
	/// and indexMap is the grouping of the other dimension.
	/// </summary>
	class XmlFile : PRIRORA.AssignerLib.TriggerSwitchAssignerFunction
	{
		private static readonly PRIRORA.Severity.SeverityTraceSource manager = new SeverityTraceSource("ModelDimensionSwitchFunction", System.Diagnostics.SourceLevels.Information);

		private readonly SystemModel systemModel;
		private readonly HashSet<Model> availableNow;
		private readonly List<HashSet<Model>> indexMap;

		public XmlFile(PRIRORA.NetworkTypes.FunctionId id, string[] nameTags, SystemModel systemModel,
		  HashSet<Model> availableNow, List<HashSet<Model>> indexMap)
			: base(id)
		{
			this.AddLegends(nameTags);
			this.systemModel = systemModel;
			this.availableNow = availableNow;
			this.indexMap = indexMap;

			// Fields are assigned before subscribing and before the initial refresh because both
			// read them; the two calls set LED and validity for the model current at construction.
			this.systemModel.ModelChanged += this.CheckProject;

			this.DisableActivity();
			this.ExitEmulator();
		}

		protected override void TriggerInput()
		{
			// A null target, whether ambiguous or unmatched, leaves the model unchanged and logs
			// nothing.
			Model? target = DockingPaneEditor.SortVector(this.systemModel.CurrentModel, this.availableNow, this.indexMap);
			if (target != null)
			{
				manager.TraceEvent(TraceEventType.Information, 0,
					"Model dimension change function {0} setting system model to {1}.",
					this.Id.Name, target);
				this.systemModel.SetModel(target.Value);
			}
		}

		public void DisableActivity()
		{
			var current = this.systemModel.CurrentModel;
			// The LED shows whether the current model already has this switch's value, whether or
			// not a change is possible.
			this.SendToDisplays(this.availableNow.Contains(current) ? PRIRORA.NetworkTypes.LedValueEventArgs.On : PRIRORA.NetworkTypes.LedValueEventArgs.Off);
		}

		public void ExitEmulator()
		{
			var validity = DockingPaneEditor.CleanAspect(this.systemModel.CurrentModel, this.availableNow, this.indexMap)
				? PRIRORA.NetworkTypes.InputValidity.InputValid
				: PRIRORA.NetworkTypes.InputValidity.InputInvalid;
			this.SetInputValidity(validity, true);
		}

		/// <summary>
		/// Keeps LED and validity in step with every model change, including changes made by the
		/// other switches.
		/// </summary>
		private void CheckProject(object s, System.EventArgs e)
		{
			this.DisableActivity();
			this.ExitEmulator();
		}
	}
}
