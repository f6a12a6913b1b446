/*
 * Keeps a static pool of send-return inputs, one per number in the assigner's range for the
 * send-return regularity. Each input owns an assigner control named RecordReturnIn. Setting an
 * input's path and component pair stores both under a per-instance lock and reassigns the control.
 * A path-changed event carrying the old and new pairs is raised after the lock is released. The
 * control is bound to the path's function only when the rehearse-mode option is on and a path has
 * been set; otherwise it is bound to no function.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.RehearseMode;
using Options;

namespace RehearseMode
{
	internal sealed class MethodSiteBuilderType
	{
		public const string parentName = "RecordReturnIn";
		/// <summary>
		/// The count is Max - Min + 1, so a range of 1 to 4 gives four inputs numbered 1, 2, 3 and
		/// 4.
		/// </summary>
		private static readonly MethodSiteBuilderType[] lastSyncObject =
			Enumerable.Range(
				AssignerRegularityHelper.Min(AssignerRegularity.RecorderPathCollector_SendReturnInput),
				AssignerRegularityHelper.Max(AssignerRegularity.RecorderPathCollector_SendReturnInput)
				- AssignerRegularityHelper.Min(AssignerRegularity.RecorderPathCollector_SendReturnInput) + 1)
			.Select(PublishQueue).ToArray();
		private readonly int containerSet;
		private readonly EventAssignerControl previousNode;
		private PathId optionsPosition;
		private readonly object nextWrapper = new object();
		private EventHandler<DomainContextBuilderType> pathChanged;
		private SymbolFactoryBuilderType timerEnabled;

		private MethodSiteBuilderType(int parentName)
		{
			containerSet = parentName;
			previousNode = new EventAssignerControl(
				MethodSiteBuilderType.parentName, AssignerRegularity.RecorderPathCollector_SendReturnInput, EnableAspect,
				                                     0);
			// No path is set yet, so this binds the control to no function.
			DeleteFunction();
		}

		public static uint ViewConnection { get { return (uint) lastSyncObject.Length; } }

		public static IEnumerable<MethodSiteBuilderType> SearchStream { get { return lastSyncObject; } }

		public int EnableAspect { get { return containerSet; } }

		public SymbolFactoryBuilderType PathSendReturnComponentPair
		{
			get { return timerEnabled; }
			private set { timerEnabled = value; }
		}

		public void DeleteClient(PathId parentName, SymbolFactoryBuilderType lastSyncObject)
		{
			DomainContextBuilderType eventArgs;
			lock (nextWrapper)
			{
				// A pair equal to the current one changes nothing, not even the stored path, and
				// raises no event. Passing a null pair while the current pair is null still goes
				// through.
				if (PathSendReturnComponentPair != null && PathSendReturnComponentPair.Equals(lastSyncObject))
					return;
				optionsPosition = parentName;
				eventArgs = new DomainContextBuilderType
				            {
					            OldPathIO = PathSendReturnComponentPair,
					            NewPathIO = lastSyncObject,
				            };
				PathSendReturnComponentPair = lastSyncObject;
				DeleteFunction();
			}
			// Raising the event outside the lock keeps handlers from running while the lock is
			// held.
			RegisterReference(eventArgs);
		}

		private void DeleteFunction()
		{
			if (Options.Options.RecorderRehearseModeDrivesPathInput && optionsPosition != null)
			{
				var inID = optionsPosition.BuildFunctionId();
				Assigner.TheAssigner.AssignById(previousNode, inID, inID.Location);
			}
			else
				Assigner.TheAssigner.Assign(previousNode, Assigner.TheAssigner.NoFunction);
		}

		public void BuildImage(SwitchValueEventArgs parentName)
		{
			// Switch values pass straight through to this input's control.
			previousNode.Send(parentName);
		}

		public event EventHandler<DomainContextBuilderType> propStore
		{
			add
			{
				EventHandler<DomainContextBuilderType> oldValue;
				EventHandler<DomainContextBuilderType> newValue;
				// Lock-free update: if another thread replaced the handler between the read and
				// the swap, CompareExchange returns a different value, and the combine is retried
				// on the fresh handler.
				do
				{
					oldValue = pathChanged;
					newValue = (EventHandler<DomainContextBuilderType>)Delegate.Combine(oldValue, value);
				} while (oldValue != Interlocked.CompareExchange<EventHandler<DomainContextBuilderType>>
				         	(ref this.pathChanged, newValue, oldValue));
			}
			remove
			{
				EventHandler<DomainContextBuilderType> oldValue;
				EventHandler<DomainContextBuilderType> newValue;
				do
				{
					oldValue = this.pathChanged;
					newValue = (EventHandler<DomainContextBuilderType>)Delegate.Remove(oldValue, value);
				} while (oldValue != Interlocked.CompareExchange<EventHandler<DomainContextBuilderType>>
				         	(ref this.pathChanged, newValue, oldValue));
			}
		}

		private void RegisterReference(DomainContextBuilderType parentName)
		{
			// Copying the handler to a local keeps a concurrent removal from nulling the field
			// between the check and the call.
			EventHandler<DomainContextBuilderType> handle = this.pathChanged;
			if (handle != null)
				handle(this, parentName);
		}

		private static MethodSiteBuilderType PublishQueue(int parentName)
		{
			return new MethodSiteBuilderType(parentName);
		}
	}
}
