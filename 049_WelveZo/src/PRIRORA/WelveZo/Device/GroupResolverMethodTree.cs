/*
 * Holds a lock-guarded map from component identifiers to device components, fills it once through
 * CleanDatabase, and marks each component contractually valid or not whenever the negotiated
 * communications contract is agreed. Composition hands each component the stored
 * WindowEventArgsMethodTree through BuildFile and then runs the validation in AttachFile. The
 * constructor also subscribes BatchBuildCommand to agreement status changes, so validation runs
 * again on each change. ToggleClient routes incoming parameter state collections to their
 * components and tags the calling thread on them while they are applied. Disposal disposes and
 * clears every component and unsubscribes from the contract negotiator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Device
{
	/// <summary>
	/// Represents and look up device list, with contract status, for a specific device.
	/// </summary>
	/// <remarks>
	/// This class owns the PRIRORA.WelveZo.Device.RenraTroDeviceComponent objects that it is looking up.
	/// </remarks>
	internal sealed class GroupResolverMethodTree : MethodOptionsMethodTree, ILooksUpComponents
	{
		#region Fields

		private WindowEventArgsMethodTree uriList;
		private INegotiatesCommsContract idCollection;

		private Version? currentLog;

		/// <summary>
		/// The map doubles as the lock object for all component access, and a non-empty map is what
		/// IsComposed treats as already composed.
		/// </summary>
		private readonly Dictionary<ComponentId, RenraTroDeviceComponent> wrapperLength = new Dictionary<ComponentId, RenraTroDeviceComponent>();

		#endregion

		#region Constructors

		public GroupResolverMethodTree(WindowEventArgsMethodTree outputCollection, INegotiatesCommsContract childWrapper)
		{
			PriroraAssert.Assert(outputCollection != null);
			PriroraAssert.Assert(childWrapper != null);

			this.uriList = outputCollection;
			this.idCollection = childWrapper;
			// This subscription is removed in ReducePackage on disposal; until then the
			// negotiator's event keeps this object reachable.
			this.idCollection.AgreementStatusChanged += this.BatchBuildCommand;
		}

		#endregion

		#region ILooksUpComponents Impelemntation

		public bool IsComposed
		{
			get
			{
				lock (this.wrapperLength)
				{
					return this.wrapperLength.Count != 0;
				}
			}
		}

		/// <summary>
		/// Composes the lookup cache with the specified components.
		///
		/// This may only be called a single time.
		/// </summary>
		/// <param name="outputCollection">Mapping of component IDs to device components.</param>
		public void CleanDatabase(Dictionary<ComponentId, RenraTroDeviceComponent> outputCollection)
		{
			PriroraAssert.Assert(outputCollection != null);
			PriroraAssert.Assert(PriroraAssert.ForAll(outputCollection, x => x.Value != null));

			// An empty input dictionary leaves the map empty, so IsComposed stays false and a
			// later call is still accepted.
			if (this.IsComposed)
			{
				throw new InvalidOperationException("Composition has already taken place.");
			}

			lock (this.wrapperLength)
			{
				foreach (var kvp in outputCollection)
				{
					var component	= kvp.Value;

					this.wrapperLength[kvp.Key] = component;
					component.BuildFile(this.uriList);
				}

				// Validation runs right away in case the contract is already agreed; otherwise the
				// status change handler runs it later.
				this.AttachFile();
			}
		}

		private void ExtractAction()
		{
			lock (this.wrapperLength)
			{
				foreach (var componentValue in this.wrapperLength.Values)
				{
					componentValue.Dispose();
				}

				this.wrapperLength.Clear();
			}
		}

		#endregion

		#region Validation and Reaction to a Change in Contract Status

		private void AttachFile()
		{
			// Without an agreed contract, the existing validity flags and the recorded version are
			// kept as they are.
			if (this.idCollection.AgreementStatus != AgreementStatus.Agreed)
			{
				return;
			}

			var commsContract = this.idCollection.Contract;

			PriroraAssert.Assert(commsContract != null);

			// The version is recorded before the components are updated.
			this.ValidatedDeviceContractVersion = commsContract.DeviceContractVersion;

			lock (this.wrapperLength)
			{
				// Only an explicit false from ResolveVersion marks a component invalid; any other
				// result puts it in the valid group.
				var	validDeviceComponentGroups = this.wrapperLength.Values.GroupBy(x => x.VersionedActionHistory.ResolveVersion(commsContract.DeviceContractVersion) != false);

				foreach (var group in validDeviceComponentGroups)
				{
					var isContractuallyValid = group.Key;

					foreach (var component in group)
					{
						component.IsContractuallyValid = isContractuallyValid;
					}
				}
			}
		}

		public Version? ValidatedDeviceContractVersion
		{
			get { return this.currentLog; }

			private set { this.currentLog = value; }
		}

		#endregion

		#region Implementation

		/// <summary>
		/// Applies received parameter states to the corresponding components.
		/// </summary>
		/// <param name="outputCollection">Parameter state collections to apply. Does not support null elements.</param>
		/// <param name="childWrapper">Flag passed on to each component when its parameters are applied.</param>
		public void ToggleClient(ParameterStateCollection[] outputCollection, bool childWrapper)
		{
			PriroraAssert.Assert(outputCollection != null);

			// Pairs each parameter entry with its looked-up component; null components are skipped
			// by the steps below.
			var mappedParameterData = EditorDesignerMethodTree.RebuildServer(outputCollection)
				.Select(this.FormatXmlFile)
				.ToList();

			// All matched components are tagged with the current thread before any parameters are
			// applied, and each tag is cleared right after its own component is applied.
			var currentThread = Thread.CurrentThread.ManagedThreadId;

			foreach (var component in mappedParameterData.Select(x => x.Key).WhereNotNull())
			{
				component.SetReceivedStateDependencyThread(currentThread);
			}

			try
			{
				foreach (var kvp in mappedParameterData)
				{
					var component	= kvp.Key;
					var parameters	= kvp.Value;

					component?.ReducePackage(parameters, childWrapper);

					component?.SetReceivedStateDependencyThread(null);
				}
			}
			finally
			{
				// Clears the tag again on every component, covering those not reached if
				// ReducePackage throws part way through the loop.
				foreach (var component in mappedParameterData.Select(x => x.Key).WhereNotNull())
				{
					component.SetReceivedStateDependencyThread(null);
				}
			}
		}

		private void BatchBuildCommand(object outputCollection, EventArgs childWrapper)
		{
			this.AttachFile();
		}

		#endregion

		#region Overrides of MethodOptionsMethodTree

		/// <summary>
		/// Components are disposed first, then the references are dropped and the handler is
		/// unsubscribed; the base call in finally always runs and clears the tracing context.
		/// </summary>
		protected override void ReducePackage(bool outputCollection)
		{
			try
			{
				if (outputCollection)
				{
					this.ExtractAction();

					this.uriList = null;

					this.idCollection.AgreementStatusChanged -= this.BatchBuildCommand;
					this.idCollection = null;
				}
			}
			finally
			{
				base.ReducePackage(outputCollection);
			}
		}

		private KeyValuePair<RenraTroDeviceComponent, ParameterData> FormatXmlFile(KeyValuePair<ComponentId, ParameterData> outputCollection)
		{
			return new KeyValuePair<RenraTroDeviceComponent, ParameterData>(this.GetComponent(outputCollection.Key), outputCollection.Value);
		}

		#endregion

		#region ILooksUpComponents Impelemntation

		public Dictionary<ComponentId, RenraTroDeviceComponent> ComponentsById
		{
			get
			{
				lock (this.wrapperLength)
				{
					// The caller gets a copy taken under the lock, so it can enumerate the copy
					// while the map changes.
					return new Dictionary<ComponentId, RenraTroDeviceComponent>(this.wrapperLength);
				}
			}
		}

		public RenraTroDeviceComponent GetComponent(ComponentId componentId)
	    {
		    lock (this.wrapperLength)
		    {
				return this.wrapperLength.TryGetValueOrDefault(componentId);
		    }
	    }

		#endregion
	}
}
