using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using AudioServer.Common;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
	/// <summary>
	/// Function for setting a path to a particular <see cref="BusFeedPoint"/>.
	/// </summary>
	public abstract class BusFeedPointFunction : EnumGenericFunction<BusFeedPoint>, ISourceFeedPointFunction, IFeedPointFunction, IHasReplaceableGenericGrouping
	{
		/// <summary>
		/// Shared by this class and the assigner function, so both write to the same trace source.
		/// </summary>
		public static readonly SeverityTraceSource Trace = new SeverityTraceSource("BusFeedPoint");

		/// <summary>
		/// One legend only, because the assigner shows the feed point as an enumerated value rather
		/// than as a label per state.
		/// </summary>
		private static readonly string[] feedPointLegends = { "Send" };
		protected readonly IHasConfigurableFeed m_parentHasConfigurableFeed;

		/// <summary>
		/// Used to get the default feed point for when this function is set to 'Default' (<see cref="BusFeedPoint.UseDestDefault"/>).
		/// </summary>
		public BusDefaultFeedPointFunction DefaultFeedPointFunction => m_defaultFeedPointFunction;

		/// <summary>
		/// Feed points that are valid to be used by this BusFeedPointFunction.
		/// </summary>
		public IReadOnlyList<BusFeedPoint> ValidFeedPoints => m_parentHasConfigurableFeed.ValidFeedPoints;

		/// <summary>
		/// Feed point this function was initialised with.
		/// </summary>
		public BusFeedPoint InitFeedPoint => (InitValue as EnumValueEventArgs<BusFeedPoint>)?.EnumValue ?? BusFeedPoint.PostTrim;

		/// <summary>
		/// Called when we're requested to provide all processing block specific 'feed details' that should be tacked onto the
		/// basic 'feed value'.
		/// 
		/// May be null.
		/// </summary>
		/// <returns></returns>
		PRIRORA.NetworkTypes.BusFeedRelativeToFader ISourceFeedPointFunction.GetFeedRelativeToFader() { return GetFeedRelativeToFader(); }

		public abstract BusFeedRelativeToFader GetFeedRelativeToFader();

		public event EventHandler FeedRelativeToFaderChanged;

		/// <summary>
		/// Invoked when the feed relative to fader changes.
		/// </summary>
		protected void OnFeedRelativeToFaderChanged()
		{
			// Copied to a local so a handler removed on another thread cannot cause a null call
			// between the check and the invoke.
			var handler = FeedRelativeToFaderChanged;
			if (handler != null) handler(this, EventArgs.Empty);
		}

		GenericGrouping IHasReplaceableGenericGrouping.BuildGenericGrouping(GenericGroupingPurpose purpose)
		{
			// The Format purpose returns the format-locked grouping; every other purpose links to
			// the master.
			if (purpose == GenericGroupingPurpose.FormatLocked)
			{
				return FormatLockableGroupingBuilder.BuildFormatLockedGrouping(this);
			}
			else
			{
				// Make this function always slave to the format lock master.
				return new LinkToMasterSlaveGenericGrouping(this);
			}
		}

		/// <param name="parentHasConfigurableFeed">The parent we use to determine if our destination feed points are valid.</param>
		protected BusFeedPointFunction(string name, AssignerRegularity regularity, int regular, int index, BusFeedPoint initFeedPoint, IHasConfigurableFeed parentHasConfigurableFeed):
			base(EnumValueEventArgs<BusFeedPoint>.GetEnumValueEventArgs(initFeedPoint))
		{
			// Assigned before the assigner function is built, because that constructor reads
			// ValidFeedPoints through this object.
			this.m_parentHasConfigurableFeed = parentHasConfigurableFeed;
			var assignerFunction = new BusFeedPointGenericAssignerFunction(name, regularity, regular, index, feedPointLegends, this);
			GenericStorage storage;
			// Control room core builds persist to memento file storage; all other builds persist
			// through the parent's snapshot section.
			if (!Options.Options.IsControlRoomCoreFamily)
			{
				storage = new SnapshotStorageGenericStorage(this, parentHasConfigurableFeed.AutoSection);
			}
			else
			{
				storage = new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.Misc);
			}
			// Built with the Standard purpose, so the function starts out as a slave that follows
			// the format lock master.
			SetFunctions(assignerFunction, storage, ((IHasReplaceableGenericGrouping)this).BuildGenericGrouping(GenericGroupingPurpose.Normal));
		}

		/// <summary>
		/// Operator requests go through the assigner, but values from storage or grouping can still
		/// land here. Anything outside ValidFeedPoints falls back to InitValue, not to the last
		/// good value.
		/// </summary>
		protected override ValueEventArgs RestrictValue(ValueEventArgs requestedVal)
		{
			// A different ValueEventArgs type counts as a caller error, so it throws instead of
			// falling back.
			var castedVal = requestedVal as EnumValueEventArgs<BusFeedPoint>;
			if (castedVal == null)
			{
				throw new ArgumentException("requestedVal isn't a BusFeedPoint EnumValueEventArgs. Can't check if it needs to be restricted.");
			}

			if (ValidFeedPoints.Contains(castedVal.EnumValue))
			{
				return requestedVal;
			}

			// InitValue is not checked against ValidFeedPoints, so it should be a valid point for
			// this parent.
			return InitValue;
		}

		/// <summary>
		/// Must be called with a non-null function. It registers this function so that
		/// DefaultChanged reaches it later.
		/// </summary>
		public void SetDefaultFeedPointFunction(BusDefaultFeedPointFunction defaultFeedPointFunction)
		{
			PriroraAssert.Assert(defaultFeedPointFunction != null);
			m_defaultFeedPointFunction = defaultFeedPointFunction;
			defaultFeedPointFunction.AddFeedPointFunction(this);

			// Outputs only depend on the default while this is set to Default, so other values
			// need no refresh.
			if (CurrentEnumValue.EnumValue == BusFeedPoint.UseDestDefault)
			{
				RefreshOutputs();
			}
		}

		/// <summary>
		/// Returns the current feed point, taking into account a temp override set from <see cref="SetBusFeedPointOverride"/> or the default value
		/// if this function is currently set to default.
		/// 
		/// This function is best, and maybe only, used for insert and TB settings.
		/// 
		/// To check the current assignment, use <see cref="CurrentEnumValue"/>
		/// </summary>
		/// <returns></returns>
		public BusFeedPoint CurrentFeedPoint()
		{
			var currFeedPoint = CurrentEnumValue.EnumValue;
			// Order of precedence: override, then the explicit value, then the default function's
			// value (when set to Default), then Source. For example, with no override, Default
			// selected and no default function, the result is Source.
			return m_busFeedPointOverride ?? (currFeedPoint != BusFeedPoint.UseDestDefault ? currFeedPoint : m_defaultFeedPointFunction?.CurrentEnumValue.EnumValue) ?? BusFeedPoint.PostTrim;
		}

		/// <summary>
		/// The default feed point changed, check if we should cause our output to be refreshed.
		/// </summary>
		public void DefaultChanged()
		{
			// An active override hides the default, so a change to the default cannot alter the
			// effective point.
			if (CurrentEnumValue.EnumValue == BusFeedPoint.UseDestDefault && !m_busFeedPointOverride.HasValue)
			{
				RefreshOutputs();
			}
		}

		/// <summary>
		/// Temporarily overrides what <see cref="CurrentFeedPoint"/> will return, and refreshes the outputs.
		/// Passing null removes the override.
		/// </summary>
		/// <param name="busFeedPointOverride"></param>
		public void SetBusFeedPointOverride(BusFeedPoint? busFeedPointOverride)
		{
			// Null clears the override. Outputs are refreshed either way.
			m_busFeedPointOverride = busFeedPointOverride;
			RefreshOutputs();
		}


		private BusDefaultFeedPointFunction m_defaultFeedPointFunction;
		private BusFeedPoint? m_busFeedPointOverride;
	}
}
