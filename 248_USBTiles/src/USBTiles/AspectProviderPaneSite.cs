using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.DisplayUtils.Laws;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System.Diagnostics.CodeAnalysis;

namespace USBTiles
{
	/// <summary>
	/// Adjust the backlight brightness
	/// </summary>
	[ExcludeFromCodeCoverage]
	internal class AspectProviderPaneSite : ImageInfoPaneSite
	{
		/// <summary>
		/// Trace name is kept as a literal and shared by all instances, so trace filters must match
		/// this string.
		/// </summary>
		protected static SeverityTraceSource lastFilter = new SeverityTraceSource("EncoderPositionAssignerControl", true);

		#region Local helper constants

		/// <summary>
		/// The law maps control levels between 0 and 96; EnableComponent clamps currentLevel to the
		/// same range.
		/// </summary>
		private const double lawMinimum = 0;
		private const double maximumLevel = 96;
		/// <summary>
		/// A jog gesture ends after 500 ms without input; the next jog then starts a new direction
		/// count.
		/// </summary>
		private const int jogTimeout = 500;
		/// <summary>
		/// Three jogs in one direction are needed before the level moves, which filters stray
		/// reverse clicks.
		/// </summary>
		private const int jogThreshold = 3;
      
	  private static readonly LedValueEventArgs clearLedEvent = new LedValueEventArgs(LedStatus.On, LedColourType.Green, LedColourType.Green);

		#endregion

		#region Local data variables

		private double travelMin;
		private double currentLevel;
		private double displayedLevel;
		private double travelMultiplier;
      private System.Threading.Timer jogTimer;
		private bool jogging;
		private int jogTrend;
		private bool adjusting;
		private readonly object jogLock = new object();
        
		#endregion

		#region Control inputs and outputs

		private readonly AssemblySitePaneSite valueOutput;
      // Value input control
      private readonly AssemblySitePaneSite valueInput;
      private readonly ValueDisplayStringGenerator displayStringGenerator;
		protected PrepareEventArgs captionList;
    	private readonly DatabaseListPaneSite displayTranslator;
      
      private ILaw law = null;

      #endregion

		//===========================================================================
		#region Constructors

		/// <summary>
		/// Constructor for the brightness control
		/// </summary>
		/// <param name="childHandler">Adjusted to set the control type</param>
		/// <param name="sessionPosition">Control position to set</param>
		/// <param name="idInstance">Control id to set</param>
		/// <param name="userDataAvailable">Container control position to set</param>
      /// <param name="containerInstance">Event source for this control</param>
      /// <param name="nameHandle">Display container for the on/off state</param>
      /// <param name="firstVersion">Value output control</param>
      /// <param name="nameLength">Value input control</param>
      public AspectProviderPaneSite(string childHandler, AssignerRegularity sessionPosition, int idInstance, int userDataAvailable, SolutionPaneSite containerInstance, ComponentQueuePaneSite nameHandle, AssemblySitePaneSite firstVersion = null, AssemblySitePaneSite nameLength = null)
         : base(childHandler, sessionPosition, idInstance, userDataAvailable, containerInstance, null)
      {
        if (nameHandle != null)
        {
			displayTranslator = new DatabaseListPaneSite(nameHandle, DatabaseListPaneSite.ServerStreamPaneSite.childHandler);
         }

			// Created without a due time, so it stays idle until StartJogTimeout arms it.
			jogTimer = new System.Threading.Timer(OnJogTimeout);
			if (nameLength != null)
			{
				((SolutionConverterPaneSite)nameLength).SplitDatabase(0);
			}
			valueInput = nameLength;
			valueOutput = firstVersion;
         displayStringGenerator = new ValueDisplayStringGenerator(this);
		}

      /// <summary>
      /// Destructor
      /// </summary>
      ~AspectProviderPaneSite()
      {
         // Clean up timer if necessary.
			if (jogTimer != null)
         {
				// Disposing in the finalizer only stops the callback; nothing else here releases
				// the timer.
				jogTimer.Dispose();
				jogTimer = null;
         }
      }

      #endregion
		//===========================================================================
		#region Local helper methods

		protected void FreeBitmap(PrepareEventArgs childHandler)
      {
        if (displayTranslator != null)
        {
			displayTranslator.RemoveProcess(childHandler);
         }
      }

      protected void JoinAspect(ValueEventArgs childHandler)
      {
        if (displayTranslator != null)
        {
			displayTranslator.EnablePlugin(childHandler);
         }
      }
      #endregion
      
      //===========================================================================
		#region Prepare

		/// <summary>
		/// Prepare.
		/// </summary>
        /// <param name="e">PrepareEventArgs</param>
        public override void Prepare(PrepareEventArgs e)
        {
			PrepareEventArgs lightEvent = new PrepareEventArgs();
			lightEvent.InputValid = InputValidity.IsInput;
			// The on/off indicator only accepts output when the incoming prepare can input;
			// PartitionCollectionPaneSite reads this through captionList.
			lightEvent.OutputValid = e.InputValid == InputValidity.CanInput ? OutputValidity.CanOutput : OutputValidity.IsOutput;
			lightEvent.DisplayAs = DisplayAs.OnOff;
			lightEvent.BaseColour = e.BaseColour;
			captionList = lightEvent;
            
            // Clear and ready the OnOff status
			FreeBitmap(lightEvent);

            // Clear led
			JoinAspect(clearLedEvent);

			// A new prepare discards any jog in progress so a stale trend cannot carry into the
			// new parameter.
			ResetJogState();
            RealPrepareEventArgs hardwareEvent = e as RealPrepareEventArgs;
            if (null != hardwareEvent)
            {
				// Without real prepare data there is no law, and LevelToOutput then sends
				// travelMin.
				law = LawBuilder.MakeMeALaw(hardwareEvent, maximumLevel, lawMinimum, 0.25, false, null);
				travelMin = hardwareEvent.TravelMin;
				travelMultiplier = hardwareEvent.TravelMultiplier;
            }
            else
            {
				law = null;
            }
         
            if (null != e && null != valueInput)
            {
				valueInput.GeneratePlugin(e);
            }
            if (null != e && null != valueOutput)
            {
				valueOutput.GeneratePlugin(e);
            }
        }
        
		#endregion
		//===========================================================================
		#region AdjustBacklight

		/// <summary>
		/// Adjust the backlight brightness
		/// </summary>
		public override void EnableComponent(int childHandler)
		{
			lock (jogLock)
			{
			// If we receive jogs of the wrong direction before we've received any jog at all, prioritise the most recent jogs, because they're probably the direction of travel.
			if (!jogging)
			{
				// Outside a gesture the level restarts from the last displayed value, so jogs move
				// from what the user sees.
				currentLevel = displayedLevel;
			}

			// If we not yet changing the brightness then we need a few jogs to determine the direction ...ignore 1, 2 or 3 jogs trend.
			if (!adjusting)
			{
				// Zero trend counts as either direction, so the first jog always starts a trend.
				if (jogTrend <= 0 && childHandler < 0 || jogTrend >= 0 && childHandler > 0)
				{
					jogTrend += childHandler; // same trend
				}
				else
				{
					jogTrend = childHandler; // new trend
				}

				// If counts deducted was more than jogThreshold...begin changing the brightness.
				uint count = (uint)Math.Abs(jogTrend);
				if (count >= jogThreshold)
				{
					adjusting = true;
					// Adjust the count so that the number of crossed slots is recorded.
					childHandler = jogTrend < 0 ? jogThreshold - (int)count : (int)count - jogThreshold;
					jogTrend = 0;
				}
			}

			// If the jog count is more than jogThreshold (or most recently, in the right direction) then adjust the brightness.
			if (adjusting && childHandler != 0)
			{
				// Each jog moves the level by travelMultiplier, which stays 0 until a real prepare
				// arrives, so jogs before that change nothing.
				currentLevel += childHandler * travelMultiplier;

				// Bound the value 
				if (currentLevel < 0)
				{
					currentLevel = 0;
				}
				else if (currentLevel > maximumLevel)
				{
					currentLevel = maximumLevel;
				}
                
                // Event that changes display
				Send(new RealValueEventArgs(LevelToOutput(currentLevel)));
			}

			// Timeout the jogs.
			StartJogTimeout();
			}
		}

		#endregion
		//===========================================================================
		#region Display

		/// <summary>
		/// Display new brightness setting
		/// </summary>
		/// <param name="e">Setting to display</param>
		public override void Display(ValueEventArgs e)
		{
			RealValueEventArgs shapeList = e as RealValueEventArgs;
			if (null == shapeList)
			{
				// LED events get a warning and are still shown; any other non-real type is logged
				// as an error and dropped.
				lastFilter.TraceEvent(e is LedValueEventArgs ? TraceEventType.Warning : TraceEventType.Error, 0,
					e is LedValueEventArgs ? "EncoderPositionAssignerControl displaying {0} on LED. Should only receive Real values" : "EncoderPositionAssignerControl received unsupported type {0} to display.", e.GetType());

            if (e is LedValueEventArgs)
            {
					JoinAspect(e);
            }

            return;
			}
         
         // Update the level to display as a percentage
         if (null != law)
         {
				// Only displayedLevel follows the device; currentLevel is reloaded from it when
				// the next gesture starts.
				displayedLevel = law.FunctionToControl(shapeList.RealValue);
         }

         if (null != valueOutput)
         {
				// The jogging flag lets the value panes show that the value is being adjusted.
				valueOutput.TestDockingPane(displayStringGenerator, shapeList, jogging);
         }

         if (null != valueInput)
         {
				valueInput.TestDockingPane(displayStringGenerator, shapeList, jogging);
			}
		}

		#endregion
		//===========================================================================
		#region AdjustBacklightHelpers

		// Set output active level
		private double LevelToOutput(double level)
		{
			return (law != null) ? law.ControlToFunction(level) : travelMin;
		}

		// Callback for timeout
		private void OnJogTimeout(object state)
		{
			ResetJogState();
		}

		// Pause for 500ms before the jog state is reset.
		private void StartJogTimeout()
		{
			// One-shot: a period of -1 means the timer never repeats, and each jog pushes the
			// timeout back by 500 ms.
			jogTimer.Change(jogTimeout, -1); // 500ms delay and no timer reset.
			jogging = true;
		}

		// Reset the timers and state
		private void ResetJogState()
		{
			lock (jogLock)
			{
			// Doesn't start changing the brightness straight away because we might have missed the first few jogs.
			adjusting = false;
			// Never jogged.
			jogging = false;
			jogTrend = 0;
			// Stop timeout timer - rely on first event of new direction to restart the count.
			jogTimer.Change(-1, -1);
			}
		}

		#endregion
	}
}
