/*
 * Enum function for a partition's main solo feed point. The partition is refreshed through
 * PrintBitmap when this function's own value changes. It is also refreshed when the linked default
 * feed point changes while this value is UseBusDefault. DisconnectDeployment resolves
 * UseBusDefault into the default function's current value, so readers always get a concrete feed
 * point.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace AudioServer
{
    /// <summary>
    /// Represents the solo feed point function.
    /// </summary>
    internal class SoloMainFeedPointFunction : EditorManager<PathMainSoloFeedPoint>
    {
        #region Private & Protected Static Fields

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SoloMainFeedPointFunction");
        private static readonly string[] feedLegends = new string[] { "Feed" };

        #endregion Private & Protected Static Fields

        #region Private Fields

        private readonly MethodAttribute soloPartition;
        /// <summary>
        /// Starts at the constructor's default, so a first update with that same value does not
        /// refresh the partition.
        /// </summary>
        private PathMainSoloFeedPoint? lastFeedPoint;
        /// <summary>
        /// Optional. When it is null, UseBusDefault cannot be resolved and no change event is
        /// subscribed.
        /// </summary>
        private readonly StubList defaultFeedPointFunction = null;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// keywords selects no storage in EditorManager, reasonInstance supplies the allowed
        /// values, and the legend is always Feed.
        /// </summary>
        public SoloMainFeedPointFunction(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, MethodAttribute activeNames, PathMainSoloFeedPoint colorEnabled, IEnumerable<PathMainSoloFeedPoint> reasonInstance, bool keywords = false, StubList firstId = null) : base(nameToken, reasonCount, syncObjectLength, activeKeywords, feedLegends, colorEnabled, keywords, reasonInstance)
        {
            soloPartition = activeNames;
            lastFeedPoint = colorEnabled;
            defaultFeedPointFunction = firstId;

            if (firstId != null)
            {
                firstId.currentVariable += OnDefaultFeedPointChanged;
            }
        }

        #endregion Public Constructors

        #region Public Properties

        public PathMainSoloFeedPoint DisconnectDeployment
        {
            get
            {
                PathMainSoloFeedPoint evt = CurrentEnumValue.EnumValue;

                // Example: with the value UseBusDefault and the default function holding
                // PostFader, PostFader is returned. With no default function an error is traced
                // and PreFader is returned.
                if (evt == PathMainSoloFeedPoint.UseBusDefault)
                {
                    if (defaultFeedPointFunction == null)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "FeedPointToUse can't find default feed point function but feed is set to use default.");
                        return PathMainSoloFeedPoint.PreFader;
                    }
                    return defaultFeedPointFunction.CurrentEnumValue.EnumValue;
                }

                return evt;
            }
        }

        #endregion Public Properties

        #region Protected Overrides

        protected override void UpdateHardware()
        {
            // Refreshes only when the value differs from the last one applied.
            if (!lastFeedPoint.HasValue || CurrentEnumValue.EnumValue != lastFeedPoint.Value)
            {
                lastFeedPoint = CurrentEnumValue.EnumValue;
                UpdateFeedPoint();
            }
        }

        private void OnDefaultFeedPointChanged(object sender, EventArgs e)
        {
            // A change of the default matters only while this function defers to it.
            if (CurrentEnumValue.EnumValue == PathMainSoloFeedPoint.UseBusDefault)
            {
                UpdateFeedPoint();
            }
        }
        
        private void UpdateFeedPoint()
        {
            soloPartition.PrintBitmap();
        }

        #endregion Protected Overrides
    }
}
