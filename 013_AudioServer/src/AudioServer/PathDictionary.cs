/*
 * Models a graphic equaliser with a fixed set of one-third-octave bands that run on a smaller pool
 * of DSP filter stages. The constructor builds per-band gain, switch and label functions plus one
 * stage object per filter, and then applies the selected gain range. ExtractConfig maps the
 * enabled bands in ascending order onto consecutive stages, refreshes every stage, reports stage
 * usage and greys out unmapped bands once every stage is taken. The stages read each band's gain
 * and frequency back through CloneDisk and AttachCommand. Allocating, freeing and writing the
 * output gain of the DSP process all lock previousSession.
 */
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;

namespace AudioServer
{
	/// <summary>
	/// AudioServer.PathDictionary
	/// </summary>
	internal class PathDictionary : TeltanexFactory
	{

		/// <summary>
		/// Nominal one-third-octave centre frequencies in Hz, from 16 Hz to 20 kHz; their count
		/// (32) fixes the number of bands through keywordsCache.
		/// </summary>
		private static readonly double[] bandFrequencies =
		{
			16d, 20d, 25d, 31.5d, 40d, 50d, 63d, 80d, 100d, 125d, 160d, 200d, 250d,
			315d, 400d, 500d, 630d, 800d, 1000d, 1250d, 1600d, 2000d, 2500d, 3150d,
			4000d, 5000d, 6300d, 8000d, 10000d, 12500d, 16000d, 20000d
		};       
        private const double KiloHertz = 1000d;       
        /// <summary>
        /// One list shared by every filter stage the constructor creates.
        /// </summary>
        private static readonly List<TeltanexService> stageParameters = new List<TeltanexService>(new[]
        {
            PageSettings.currentKeywords,
            PageSettings.firstUserData,
        });

	    private readonly VectorCollection[] frequencyLabels;
		
		private readonly BuilderOptions[] bandGains;
	
		private readonly SolutionEventArgs[] bandSwitches;
	
		private readonly BitmapContext bandStates;
	
		private readonly BitmapResolver inputGain;

		private readonly EditorConverter gainRange;
	
		/// <summary>
		/// Shows the share of filter stages in use, as a percentage from 0 to 100.
		/// </summary>
		private readonly ReadonlyRealAssignerFunction biquadUsage;

		/// <summary>
		/// The stage objects from addressEnabledAndcurrentKeywords, typed so that their BandNum can
		/// be read and set.
		/// </summary>
		private readonly VectorSet[] filterStages;

		private static readonly string[] gainRange6dBLabels = { "6dB", };
		
		private static readonly string[] gainRange12dBLabels = { "12dB", };
		
		private static readonly string[] gainRange18dBLabels = { "18dB", };
		
		private static readonly string[] biquadUsageLabels = {"DSP", "DSP Usage"};

        private static readonly string[] frequencyLabelTexts;

		/// <summary>
		/// Builds the short label for each band once. Below 1 kHz the number is printed as it is,
		/// so 31.5 gives "31.5". Whole kilohertz get a "k" suffix, so 2000 gives "2k". Other values
		/// use a format whose comma before the point divides by 1000, with "k" as the decimal
		/// separator, so 1250 gives "1k25" and 6300 gives "6k3".
		/// </summary>
		static PathDictionary()
		{
            frequencyLabelTexts = new string[bandFrequencies.Length];

            for (int i = 0; i < bandFrequencies.Length; i++ )
            {
                string localizedFreqString;
                if (bandFrequencies[i] < KiloHertz)
                {
                    localizedFreqString = bandFrequencies[i].ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    if ((bandFrequencies[i]%KiloHertz).Equals(0))
                    {
                        localizedFreqString = (bandFrequencies[i]*0.001) + "k";
                    }
                    else
                    {
                        // The invariant culture is read-only, so it is cloned before its decimal
                        // separator is changed.
                        var localizationProvider = (CultureInfo) CultureInfo.InvariantCulture.Clone();
                        localizationProvider.NumberFormat.NumberDecimalSeparator = "k";

                        localizedFreqString = bandFrequencies[i].ToString("0,.0##", localizationProvider);
                    }
                }
                frequencyLabelTexts[i] = localizedFreqString; 
            }
		}

		public PathDictionary(AssignerRegularity regularity, int regularNumber, AutoSection autoSection, int blockId, string namePrefix, LedColourType ledColour = LedColourType.LED_WHITE_TYPE)
			: base(blockId, regularity, regularNumber, autoSection, ledColour)
		{                     

            // All three per-band arrays hold one entry per band (keywordsCache), not one per
            // filter stage.
            frequencyLabels = new VectorCollection[keywordsCache];
            bandGains = new BuilderOptions[keywordsCache];
            bandSwitches = new SolutionEventArgs[keywordsCache];

            // Both Q-type entries share the same IntercancelSet, and only the first passes true as
            // its last argument.
            var qTypeSet = new IntercancelSet(false);
            CopyProject(namePrefix + "TypeConstantQ", new[] { "CntQ", "Cnst Q", "Const Q", "Constant Q" }, 0, qTypeSet, true);
            CopyProject(namePrefix + "TypeProportionalQ", new[] { "PrpQ", "Prop Q", "Proportional Q" }, 0, qTypeSet, false);

			StoreFunction(gainRange = new EditorConverter(namePrefix + "GainRange", regularity, regularNumber, 0, this));
            for (int index = 0; index < ConnectAddin; index++)
            {
                // Creates one stage per filter (ConnectAddin), named from 1, with frequencies
                // scaled by KiloHertz.
                addressEnabledAndcurrentKeywords[index] = new VectorSet(index, this, regularity, regularNumber, namePrefix, Convert.ToString(index + 1), KiloHertz, stageParameters, lastQueryAndcurrentKeywords);
            }

		    filterStages = Array.ConvertAll(addressEnabledAndcurrentKeywords, target => target as VectorSet);
		    
			// The band state function is sized by the number of filter stages, although bands are
			// indexed up to keywordsCache.
			StoreFunction(bandStates = new BitmapContext(namePrefix + "BandStates", regularity, regularNumber, 0, this, ConnectAddin));
	
			for (var i = 0; i < keywordsCache; i++)
			{
				// The functions take a 1-based band index, while the arrays stay 0-based.
				var bandDspIndex = i + 1;
				string localizedFreq = frequencyLabelTexts[i];

				StoreFunction(bandGains[i] = new BuilderOptions(namePrefix + "Gain", regularity, regularNumber, bandDspIndex, i, localizedFreq, this));
				StoreAssignerFunction(bandSwitches[i] = new SolutionEventArgs(namePrefix + "BandSwitch", regularity, regularNumber, bandDspIndex, i, bandStates, LedValueEventArgs.Off));
				StoreAssignerFunction(frequencyLabels[i] = new VectorCollection(namePrefix + "FreqLabel", regularity, regularNumber, bandDspIndex, bandFrequencies[i]));
			}

			StoreFunction(inputGain = new BitmapResolver(namePrefix + "InputGain", regularity, regularNumber, 0, this));
		    StoreAssignerFunction(biquadUsage = new ReadonlyRealAssignerFunction(namePrefix + "BiquadUsage", regularity, regularNumber, 0, DisplayAs.REAL_BAR_STYLE_SLASH, 0, 0, 100, biquadUsageLabels));
			
			// DeployPage must run after the loop above, because it calls ExitMenu on every entry
			// of bandGains.
			CreateGainRangeSwitches(regularity, regularNumber, namePrefix);
			DeployPage();
		
            OrderDialog(namePrefix + "In", true, DiskEventArgs.FunctionAttribute.currentKeywords, StandardLegends.FxInLegends);

			AddResetFunction(namePrefix + "Reset");
		}                         
		
        /// <summary>
        /// Number of bands, taken from the length of the frequency table.
        /// </summary>
        public static int keywordsCache { get { return bandFrequencies.Length; } }

		protected CrossfadingEqWithGainFxProcess BatchBuildActivator
		{
			// The `as` cast yields null when no process is allocated or when the stored one is of
			// another type.
			get { return wrapperEnabled as CrossfadingEqWithGainFxProcess; }
			set { wrapperEnabled = value; }
		}

		private void CreateGainRangeSwitches(AssignerRegularity regularity, int regularNumber, string namePrefix)
		{
			new EnumToSwitch<GraphicEQGainRange>(namePrefix + "GainRange", regularity, regularNumber, 0, namePrefix + "GainRange6dB", gainRange6dBLabels, GraphicEQGainRange.SGER_GAIN_RANGE_6);
			new EnumToSwitch<GraphicEQGainRange>(namePrefix + "GainRange", regularity, regularNumber, 0, namePrefix + "GainRange12dB", gainRange12dBLabels, GraphicEQGainRange.SGER_GAIN_RANGE_12);
			new EnumToSwitch<GraphicEQGainRange>(namePrefix + "GainRange", regularity, regularNumber, 0, namePrefix + "GainRange18dB", gainRange18dBLabels, GraphicEQGainRange.SGER_GAIN_RANGE_18);
		}

		/// <summary>
		/// Picks the process pool that matches the stage count. Only 8, 16 and 24 stages are
		/// supported; any other count logs an error and returns without calling PublishBuilder.
		/// </summary>
		protected override void UncheckXmlFile()
		{
			lock (previousSession)
			{
				switch (ConnectAddin)
				{
					case 8:
						BatchBuildActivator = AddCommand.MEq8s.Allocate();
						break;
					case 16:
						BatchBuildActivator = AddCommand.MEq16s.Allocate();
						break;
					case 24:
						BatchBuildActivator = AddCommand.MEq24s.Allocate();
						break;
					default:
						queryHeader.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "MEQProcessingBlock.AllocateDspBlock(): failed to allocate DSP, invalid number of bands {0}", ConnectAddin);
						return;
				}
				PublishBuilder();
			}
		}

		/// <summary>
		/// Returns the process to the pool that matches its runtime type. The reference is cleared
		/// even when the type is unknown and only an error is logged.
		/// </summary>
		protected override void ChangeConnection()
		{
			lock (previousSession)
			{
				if (BatchBuildActivator != null)
				{
					if (BatchBuildActivator is MEq8Process)
					{
						AddCommand.MEq8s.Free((MEq8Process)BatchBuildActivator);
					}
					else if (BatchBuildActivator is MEq16Process)
					{
						AddCommand.MEq16s.Free((MEq16Process)BatchBuildActivator);
					}
					else if (BatchBuildActivator is MEq24Process)
					{
						AddCommand.MEq24s.Free((MEq24Process)BatchBuildActivator);
					}
					else
					{
						queryHeader.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "MEQProcessingBlock.DeallocateDspBlock(): failed to deallocate DSP, unknown type of DspMEqProcess {0}", BatchBuildActivator.GetType());
					}

					BatchBuildActivator = null;
				}		
			}
		}

		/// <summary>
		/// Converts the input gain, held in dB, to a gain multiplier and writes it to the process;
		/// it does nothing while no process is allocated.
		/// </summary>
		public void CloseDockingPane()
		{
			lock (previousSession)
			{
				if (BatchBuildActivator != null)
				{
					double userValue = inputGain.CurrentRealValue.RealValue;
					double gainValue = ProcessingBlockUtils.DBToGain(userValue);

					BatchBuildActivator.OutputGain = gainValue;
					queryHeader.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "MEQProcessingBlock.UpdateOutputGain() called for \"{0} {1}\". GUI value {2}, gain multiplier send to DSP={3}",
						Regularity, Regular, userValue, gainValue);
				}
			}
		}

		/// <summary>
		/// Turns the selected gain range into symmetric limits for every band gain. An unknown
		/// range falls back to ±12 dB and logs an error.
		/// </summary>
		public void DeployPage()
		{                   
			GraphicEQGainRange currentGainRange = gainRange.CurrentEnumValue.EnumValue;

			double minGain;
			double maxGain;

			switch (currentGainRange)
			{
				case GraphicEQGainRange.SGER_GAIN_RANGE_6:
					minGain = -6;
					maxGain = +6;
					break;
				case GraphicEQGainRange.SGER_GAIN_RANGE_12:
					minGain = -12;
					maxGain = +12;
					break;
				case GraphicEQGainRange.SGER_GAIN_RANGE_18:
					minGain = -18;
					maxGain = +18;
					break;
				default:
					minGain = -12d;
					maxGain = +12d;
					queryHeader.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "MEQProcessingBlock.UpdateGainRange(): ERROR: Invalid Gain Range {0}", currentGainRange);
					break;
			}

			foreach (var bandDsp in bandGains)
			{
				bandDsp.ExitMenu(minGain, maxGain);
			}			

			queryHeader.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "MEQProcessingBlock.UpdateGainRange() called for \"{0} {1}\". MinGain={2}, MaxGain={3} ",
				Regularity, Regular, minGain, maxGain);
		}

		/// <summary>
		/// Refreshes only the stage that the band is mapped to; an unmapped band changes nothing.
		/// </summary>
		public void RegisterStream(int bandIndex)
		{
			int? stageIndex = FindStageIndex(bandIndex);

			if (stageIndex != null)
			{
				UpdateStage((int)stageIndex);
			}
		}

		/// <summary>
		/// The value argument is not used; only the band index is passed on to the band state
		/// function.
		/// </summary>
		public void CloseTeltanex(int bandIndex, RealValueEventArgs value)
		{
			bandStates.EditPlugin(bandIndex);
		}

		/// <summary>
		/// Clears every mapping first, so a stage whose band was turned off falls back to its base
		/// values.
		/// </summary>
		public void ExtractConfig()
		{                     
			ReadOnlyCollection<bool> enabledBands = bandStates.InsertCommand.BoolListValue;

			foreach (var stageBand in filterStages)
			{
				stageBand.BandNum = null;
			}

			// Counts the stages handed out so far. The loop assumes that no more than ConnectAddin
			// bands are enabled, since this value indexes filterStages.
			int currentStageIndex = 0;

			for (int bandIndex = 0; bandIndex < keywordsCache; bandIndex++)
			{
				if (enabledBands[bandIndex])
				{
					bandSwitches[bandIndex].SendToDisplays(LedValueEventArgs.On);
					filterStages[currentStageIndex].BandNum = bandIndex;
				    UpdateStage(currentStageIndex);
					++currentStageIndex;
				}
				else
				{
					bandSwitches[bandIndex].SendToDisplays(LedValueEventArgs.Off);
					// A disabled band's gain is reset to 0 as an internal change.
					bandGains[bandIndex].SetValue(new RealValueEventArgs(0), false, FunctionNewValueOrigin.INTERNAL);
				}
			}

			int totalUsedBands = currentStageIndex;

			// Refreshes the trailing stages that now have no band, so that they use their base
			// values.
			for (int filterIndex = currentStageIndex; filterIndex < ConnectAddin; filterIndex++)
			{
				UpdateStage(filterIndex);
			}
			
			// For example, 6 of 8 stages in use gives 75.
			biquadUsage.SendValue((100d * totalUsedBands)/(ConnectAddin));

			// Once every stage is taken, only mapped bands stay valid. With 8 stages and 8 bands
			// enabled, the other 24 bands are marked invalid. Otherwise every band is valid again.
			if (totalUsedBands == ConnectAddin)
			{
				for (var usedBandIndex = 0; usedBandIndex < keywordsCache; usedBandIndex++)
				{
					bool valid = IsBandUsed(usedBandIndex);

					frequencyLabels[usedBandIndex].SetValidity(valid);

					var gainFunctionAssigner = bandGains[usedBandIndex].GenericAssignerFunction;
                    gainFunctionAssigner.SetValidity(valid);
					
                    bandSwitches[usedBandIndex].SetValidity(valid);
				}	
			}
			else
			{
				for (var usedBandIndex = 0; usedBandIndex < keywordsCache; usedBandIndex++)
				{
					frequencyLabels[usedBandIndex].SetValidity(true);

					var gainFunctionAssigner = bandGains[usedBandIndex].GenericAssignerFunction;
                    gainFunctionAssigner.SetValidity(true);
					
                    bandSwitches[usedBandIndex].SetValidity(true);
				}
			}
		}

		private void UpdateStage(int stageIndex)
		{
			addressEnabledAndcurrentKeywords[stageIndex].OrderDevice();
		}

		private bool IsBandUsed(int bandIndex)
		{
			return filterStages.Any(dev => dev.BandNum == bandIndex);
		}

		/// <summary>
		/// Returns the first stage mapped to the band, or null if no stage is.
		/// </summary>
		private int? FindStageIndex(int bandIndex)
		{
			int? rfsStageIndex = null;
			for (int stageIndex = 0; stageIndex < ConnectAddin; stageIndex++)
			{
				if (filterStages[stageIndex].BandNum == bandIndex)
				{
					rfsStageIndex = stageIndex;
					break;
				}
			}

			return rfsStageIndex;
		}

		/// <summary>
		/// Current gain of the band, in the unit of the gain function.
		/// </summary>
		public double CloneDisk(int bandIndex)
		{
			return bandGains[bandIndex].CurrentRealValue.RealValue;
		}

		/// <summary>
		/// Nominal frequency of the band in Hz.
		/// </summary>
		public double AttachCommand(int bandIndex)
		{
			return bandFrequencies[bandIndex];
		}

    }//class
}//namespace
