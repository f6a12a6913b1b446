/*
 * Offers a choice between three talkback-group feed points as an enum function and raises userData
 * whenever the applied feed point really changes. The last reported value is cached, so repeated
 * hardware updates with the same value stay silent.
 */
using System;
using System.Windows;

using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    class ControlTable : DeploymentDesigner<PathMainSoloFeedPoint>
    {
        #region private static readonly PathMainSoloFeedPoint[] colorInitialized
        private static readonly string[] childSession = { "Feed" };
        /// <summary>
        /// Only these three feed points are offered as choices.
        /// </summary>
        private static readonly PathMainSoloFeedPoint[] colorInitialized = new[]  {
                                                  PathMainSoloFeedPoint.None,
                                                  PathMainSoloFeedPoint.talkbackGroupPre,
                                                  PathMainSoloFeedPoint.talkbackGroupPost 
                                              };
        #endregion

        /// <summary>
        /// Last value reported to listeners. The constructor seeds it with the initial feed point,
        /// so a first update that keeps that value raises nothing.
        /// </summary>
        private PathMainSoloFeedPoint? addressSet;

        #region public DhmAssignerControl(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap)
        public ControlTable(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, PathMainSoloFeedPoint nodeLength)
            : base(queryHeader, currentKeywords, firstUserData, timerMap,
childSession, nodeLength, false,
colorInitialized)
        {
            addressSet = nodeLength;
        }

        public event EventHandler userData;
        private void SplitStream()
        {
            // The delegate is copied to a local so that an unsubscribe between the check and the
            // call cannot leave it null.
            var tmp = userData;
            tmp?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region protected override void UpdateHardware()
        /// <summary>
        /// Example: the cache holds None and the current value is talkbackGroupPre, so the cache
        /// becomes talkbackGroupPre and userData fires once; a later call still at talkbackGroupPre
        /// fires nothing.
        /// </summary>
        protected override void UpdateHardware()
        {
            if (addressSet == null || CurrentEnumValue.EnumValue != addressSet.Value)
            {
                addressSet = CurrentEnumValue.EnumValue;
                SplitStream();
            }
        }
        #endregion
    }
}
