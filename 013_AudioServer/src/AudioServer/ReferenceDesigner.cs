/*
 * An integer generic function whose value N puts the path references of one regularity in use:
 * those at the first N positions of the regularity's regulars are activated, the rest deactivated,
 * and each in-use index is written into the references' calibration map. After every change the
 * allowed range is recomputed from the collection, and while a load is running requested values
 * are clamped to the allocated count. At the end of each AudioServer load or clear the current
 * value is applied again.
 */
using System;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.AudioServer.PathLib;

namespace AudioServer
{
	/// <summary>
	/// Generic function to configure DesignerPathReference objects (the ones in the Path Reference file).
	/// </summary>
	class ReferenceDesigner : IntRealGenericFunction, IProjectCallback
	{
		private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("NumNonFormattedPathsFunction");

		private readonly QueueTable _collection;
		private readonly ConditionFactory _references;
		private readonly AssignerRegularity _regularity;

		public ReferenceDesigner(string functionName, AssignerRegularity functionRegularity, int functionIndex, int functionSubIndex, AssignerRegularity pathRegularity,
			QueueTable bundles, int initialValue = 0, bool storeInShowfile = true)
			: base(new RealValueEventArgs(initialValue), 0, AssignerRegularityHelper.NumRegulars(pathRegularity), Double.NaN, Double.NaN, false)
		{
			_collection = bundles;
			_regularity = pathRegularity;
			_references = ProcessProvider.CheckComponent.CleanAspect(pathRegularity);
			KnobGenericAssignerFunction knob = new KnobGenericAssignerFunction(functionName, functionRegularity, functionIndex,
				functionSubIndex, DisplayAs.DisplayAsInt, new[] { "Num" }, this);
			GenericStorage storage;
			if (!storeInShowfile)
				storage = new NoGenericStorage(this);
			else
				storage = new ShowfileStorageGenericStorage(this,GenericStorageProjectItemType.PathProcessing);
			
			SetFunctions(knob,storage,new NoGenericGrouping(this));
			
			
			// Without showfile storage, input is marked valid right away.
			if (!storeInShowfile)
			{
				((AssignerFunction)GenericAssignerFunction).SetInputValidity(InputValidity.InputValid, true);
			}

			Singleton<Project>.Instance.Server.Callbacks.AddCallback(CallbackOpType.ClearEnd, this);
			Singleton<Project>.Instance.Server.Callbacks.AddCallback(CallbackOpType.LoadEnd, this);
			
			// The initial value is applied with both load flags false.
			Designate(CurrentIntValue, false, false);
		}

		#region Overrides of GenericFunction

		protected override void UpdateHardware()
		{
			// When the new value exceeds the collection's IncreaseProject() figure, interop is
			// supported for this regularity and ViewStore is not set, RegisterAssembly runs before
			// the states are applied.
			if (CurrentIntValue > _collection.IncreaseProject()
				&& Options.Options.SupportsInteropMode
				&& AssistantDesigner.InteropRegularities.Contains(_regularity)
				&& !Singleton<AssistantDesigner>.Instance.ViewStore
				)
			{
				Singleton<AssistantDesigner>.Instance.RegisterAssembly();
			}

			//If True, Any Path References with an Index equal or lower than the value being set
			//will have their Loading Flag set, the rest will set the Loading Flag to false.
			//Basically doing the same as Active Paths do. 
			var interopModeActivePathReferences = Options.Options.SupportsInteropMode
			            && Singleton<AssistantDesigner>.Instance.ViewStore
			            && AssistantDesigner.InteropRegularities.Contains(_regularity) 
			            && GenericStorage.Loading;
			
			
			Designate(CurrentIntValue, GenericStorage.Loading, interopModeActivePathReferences);
            // The range is recomputed after every value change, so it follows the collection's
            // current counts.
            CloneProject();
		}

		public override ValueEventArgs LimitOutputValue(ValueEventArgs requestedVal)
		{
			if (!GenericStorage.Loading)
				return base.LimitOutputValue(requestedVal);

			// While loading, the upper bound is the collection's CopyCondition() value, not the
			// base limit: with GroupedMin 0 and 6, a request of 9 becomes 6 and -1 becomes 0.
			var numAllocatedPath = _collection.CopyCondition();
			var requested = requestedVal as RealValueEventArgs;
			if (requested == null)
			{
				throw new ArgumentException("requestedVal isn't a RealValueEventArgs. Can't check it's within range.");
			}
			var value = requested.RealValue;
			
			if(value < GroupedMin)
			{
				value = GroupedMin;
			}
			else if(value > numAllocatedPath)
			{
				value = numAllocatedPath;
			}
			
			return new RealValueEventArgs(value);
		}

		#endregion

		#region PathList State

		private void Designate(int position, bool active, bool unexpectedActive)
		{
			// A regular is active when its index in the sequence is below position: position 3
			// activates indexes 0, 1 and 2.
			var changing = AssignerRegularityHelper.AllRegulars(_regularity)
				.Select((intPos, index) => new {i = intPos, active = (index < position)});

			var regular = _references.ClearView();

			foreach (var reference in changing.Select(d => new { i = d.i, p = _collection.UpdateStub(d.i), a = d.active }))
			{
				//p will be the path we're updating the active state of.
				if (reference.p != null)
				{
					bool action = reference.a;
					
					// References already in the wanted state are left alone but still counted in
					// the map below.
					if (reference.p.InUse != action)
					{
						if(action)
						{
							reference.p.UncheckPath(!unexpectedActive);
						}
						// Extra flags are true only when activating outside a load; deactivation
						// and activation during a load pass false.
						var flag = action && !active;
						if (!reference.p.AllocateOutline(action, flag, flag, action))
						{
							TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
								"SetPathInUseStates: Failed to set {0} inUse to {1}.",
								reference.p, action);
						}

						// Covers both a deactivation and an activation that did not take, so a
						// reference out of use always ends with UncheckPath(false).
						if (!reference.p.InUse)
						{
							reference.p.UncheckPath(false);
						}
					}
				}
				else
				{
					continue;
				}


				//The value to pass to the Knob calibration must be mapped from allocated Indexes to slot values
				if (reference.p.InUse)
				{
					// Each in-use reference maps to its own index; references with no path are
					// skipped before this point.
					regular[reference.i] = reference.i;
				}

			}

			_references.IncreasePlugin(regular);
		}      


		#region Implementation of IProjectCallback

		void IProjectCallback.DoCallback(ProxyClientDetails clientDetails, CallbackOpType op)
		{
			//If the entirety of the routing has been cleared/disposed, update the collection to allocate paths of this function
			if(clientDetails.Type == ComponentType.AudioServer)
			{
				if(op == CallbackOpType.LoadEnd || 
					op == CallbackOpType.ClearEnd)
				{
					// A value of 0 needs nothing; otherwise all references are first deactivated
					// and then the first N reactivated, both with the load flag set.
					if (CurrentIntValue != 0)
					{
						//disable every path
						Designate(0,true, false);
						//Enable every path related to this function.
						Designate(CurrentIntValue, true, false);
					}
				}
				else
				{
					TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
						"IProjectCallback.DoCallback called with unexpected operation type " + op);
				}
			}
		}
		#endregion

		public void CloneProject()
		{
			// Example: value 5, ExitPackage() 3, ListMemory() 4 and 8 regulars give lastpath 2,
			// newMax min(6, 8) = 6, then max(6, 5) = 6, so the range becomes 0 to 6; the current
			// value is never left above the maximum.
			var lastpath = CurrentIntValue - _collection.ExitPackage();
			if(lastpath < 0)
				lastpath = 0;

			int newMax = Math.Min(_collection.ListMemory() + lastpath,
				AssignerRegularityHelper.NumRegulars(_regularity));
			newMax = Math.Max(newMax, CurrentIntValue);

			SetGroupedMinMax(0, newMax);
		}
		#endregion
	}
}
