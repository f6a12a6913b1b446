namespace AudioServer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.AssignerLib;
    using PRIRORA.AssignerLib.Helpers;
    using PRIRORA.DisplayUtils;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// On/off state of every band as one bool list of length WindowStream.previousVersion. The
    /// number of true entries may not exceed pathLength.
    /// </summary>
    class ServerStream : GenericFunction
    {
		readonly WindowStream valuesToken;
        private readonly int pathLength;

        public ServerStream(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, WindowStream activeNames, int colorEnabled)
            : base(new BoolListValueEventArgs(Enumerable.Repeat(false, WindowStream.previousVersion).ToList()), false)
        {
            SetFunctions(new NoGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, this),
                new SnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));

            valuesToken = activeNames;
            pathLength = colorEnabled;
        }

        public BoolListValueEventArgs LoadDatabase
        {
            get { return CurrentValue as BoolListValueEventArgs; }
        }

        public void AttachAspect(int nameToken, SwitchValueEventArgs reasonCount)
        {
			//only do somethig for a high so that it's effectivly a momentary push switch (unlike Desk bands which are toggles)
			if (reasonCount.SwitchValue != SwitchEventType.On)
			{
				return;
			}

            // Turning a band off is always allowed. Turning one on is refused once the active
            // count reaches the limit, and the list is left unchanged.
            if (!(LoadDatabase.BoolListValue[nameToken]) && AddRegistry >= pathLength)
            {
				PluginProvider.nameToken.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Unable to turn on band " + nameToken + ", max bands already active");
                return;
            }

            // toggle the bit requested only, and send the whole bool list
            List<bool> boolList = new List<bool>(LoadDatabase.BoolListValue);
            boolList[nameToken] = !boolList[nameToken];
            SetValue(new BoolListValueEventArgs(boolList), false);
        }

		public void ClearDomain(int nameToken)
        {
            // A band that is already on returns early, so this call is idempotent and the limit
            // check is not reached.
            if (LoadDatabase.BoolListValue[nameToken])
            {
                return;
            }
            if (AddRegistry >= pathLength)
            {
				PluginProvider.nameToken.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Unable to turn on band " + nameToken + ", max bands already active");
                return;
            }

            // turn the bit requested on, and send the whole bool list
            List<bool> boolList = new List<bool>(LoadDatabase.BoolListValue);
            boolList[nameToken] = true;
            SetValue(new BoolListValueEventArgs(boolList), false);
        }

        //\brief Number of bands that are currently on
        public int AddRegistry
        {
            // Counts the true entries. This is O(n) on every call, so each toggle rescans the
            // whole list.
            get { return LoadDatabase.BoolListValue.Count(nameToken => nameToken); }
        }

		/// <summary>
		/// Called when the hardware value of this function have been changed. Tells the parent AudioProcessorInstance that we need
		/// to resend our current value to the relevant AudioEngine control.
		/// </summary>
		protected override void UpdateHardware()
		{
			valuesToken.QuoteForm(); // send it asynchronously
		}
    }

    class ClientScope : DisableableAssignerFunction
    {
        /// <summary>
        /// Band button legends are one-based, so parentOptions 0 shows as "Band 1".
        /// </summary>
        static readonly FormattedLegendCache lastNode = new FormattedLegendCache(new[] { "{0}", "B{0}", "Band {0}" });
        private readonly ServerStream logMap;
        private readonly int parentOptions;

		public ClientScope(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, int activeNames, ServerStream colorEnabled,
			LedValueEventArgs reasonInstance)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsSwitch, reasonInstance,
                InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet)
        {
            parentOptions = activeNames;
            logMap = colorEnabled;
            AddLegends(lastNode.GetLegends(parentOptions + 1));
        }

        //\brief Assigner is wanting to activate or deactivate a band
        protected override void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs textSize = e as SwitchValueEventArgs;
            // Only switch events are handled. Other value types are ignored.
            if (textSize == null) 
                return;
            logMap.AttachAspect(parentOptions, textSize);
        }
    }
    /// <summary>
    /// Gain for one multi-band EQ band, in the range -20..+20 dB. keywordsCollection is the band
    /// index used for every call to WindowStream.
    /// </summary>
    class WindowSite : RealGenericFunction
    {
        private static readonly RealValueEventArgs optionsToken = new RealValueEventArgs(0);
        static readonly string[] cancelToken = { "Gain" };
        static readonly FormattedLegendCache rootAddress = new FormattedLegendCache(new[] { "Gain", "Gn {0}", "Gain {0}" });
        public int ConnectImage
        {
            get { return keywordsCollection; }
        }

		readonly WindowStream valuesToken;
        private readonly int keywordsCollection;

		public WindowSite(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, int activeNames, string colorEnabled,
			WindowStream reasonInstance)
            : base(optionsToken, -20, 20, double.NaN, double.NaN)
        {
            valuesToken = reasonInstance;
            keywordsCollection = activeNames;
            string[] legends = string.IsNullOrEmpty(colorEnabled) ? cancelToken : rootAddress.GetLegends(colorEnabled);
            SetFunctions(new AssistantResolver(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsGain,
                legends, this, false),
                new OffsetRealSnapshotStorageGenericStorage(this, reasonInstance.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        internal void ResolveFile(double nameToken, double reasonCount)
        {
            //\brief Set the min and max value for this RealGenericFunction when it is grouped to key other functions
            SetGroupedMinMax(nameToken, reasonCount);
        }

		/// <summary>
		/// Receives the value while the fader is still moving and forwards it to the stream for
		/// this band. Non-real values are dropped.
		/// </summary>
		public void valuesList(ValueEventArgs nameToken)
        {
            RealValueEventArgs @new = nameToken as RealValueEventArgs;
            if (@new == null) return;
            valuesToken.TestVector(keywordsCollection, @new);
        }

        protected override void UpdateHardware()
        {
            PluginProvider.nameToken.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "MEQGainFunction: Update Hardware called with value {0}", CurrentRealValue);
            valuesToken.PublishConfig(keywordsCollection);
        }
    }

    /// <summary>
    /// Knob assigner that also passes each accepted fader movement straight to its WindowSite.
    /// </summary>
    class AssistantResolver : KnobGenericAssignerFunction
    {
        public WindowSite SplitConnection { get { return GenericFunction as WindowSite; } }

        public AssistantResolver(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, DisplayAs activeNames,
            string[] colorEnabled, WindowSite reasonInstance, bool keywords = false, ScaleType firstId = ScaleType.Linear,
            double parentData = 1, DisplayUnits wrapperCache = DisplayUnits.DisplayUnitsUnknown)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, activeNames, colorEnabled, reasonInstance, keywords, firstId,
                double.NaN, double.NaN, parentData, wrapperCache)
        {

        }

        //\brief Called when an assigner is moving the fader - on the way to the device
        //\param[out] ignoreAction will be set to true if the event caused no change in the value data
        //\return ValueEventArgs to pass to DSP engine.
        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            ValueEventArgs rvalue = base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawInputVal, out ignoreAction);
            // The value is forwarded only when the base call reported a change and the owner is a
            // WindowSite.
            if (!ignoreAction && SplitConnection != null)
            {
                SplitConnection.valuesList(rvalue);
            }
            return rvalue;
        }
    }
}
