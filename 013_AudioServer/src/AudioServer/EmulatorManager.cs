/*
 * Adds band-pass settings to a function generator node: an on/off switch, a centre frequency and a
 * bandwidth in octaves. The three controls are valid only while the generator function is Custom2.
 * They are checked again each time cancelInstanceAndcurrentKeywords fires. A DSP generator object
 * is allocated in UncheckXmlFile and freed in ChangeConnection, and both hold the previousSession
 * lock. Each update method takes that lock too, writes to the DSP object only while one is
 * allocated, and traces both the function value and the value read back.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class EmulatorManager : NodeManager
	{
		private readonly MenuItemOptions bandPassIn;
		private readonly OptionsList bandPassCentreFreq;
		private readonly ToolbarSite bandPassBandwidth;

		public EmulatorManager(AssignerRegularity regularity, int position, AutoSection autoSection,
			LedColourType colour = LedColourType.Custom6)
			: base(regularity, position, autoSection, colour, "Plus")
		{
			// Each band-pass function is created with this node as its owner, so its
			// UpdateHardware can call back into the matching write method here.
			StoreFunction(bandPassIn =
				new MenuItemOptions("GeneratorPlusBandPassIn", regularity, position, 0, this));
			StoreFunction(bandPassCentreFreq = new OptionsList("GeneratorPlusBandPassCentreFreq", regularity, position, 0,
				this));
			StoreFunction(bandPassBandwidth = new ToolbarSite("GeneratorPlusBandPassBandwidth", regularity, position, 0,
				this));

			// Two centre-frequency presets, 40 Hz and 1 kHz, each have a short and a long legend.
			foreach (Tuple<double, string[]> customItem in new[]
			{
				new Tuple<double, string[]>(40.0, new[] {"40Hz", "40Hz Centre"}),
				new Tuple<double, string[]>(1000.0, new[] {"1KHz", "1KHz Centre"})
			})
			{
				// Each preset targets the centre-frequency function. Its own id adds the value to
				// that id, for example "GeneratorPlusBandPassCentreFreq.40".
				new RealToSwitch("GeneratorPlusBandPassCentreFreq", regularity, position, 0,
					"GeneratorPlusBandPassCentreFreq." + customItem.Item1, customItem.Item2,
					customItem.Item1);
			}
			cancelInstanceAndcurrentKeywords += DetachPane;
			// Called once straight away so the controls start with the right validity, before any
			// event has fired.
			DetachPane();
		}

		private FunctionGeneratorPlusProcess This
		{
			// Reads the shared wrapperEnabled field as the generator object. It is null when
			// nothing is allocated or the stored object is of another type.
			get { return wrapperEnabled as FunctionGeneratorPlusProcess; }
			set { wrapperEnabled = value; }
		}

		private void DetachPane()
		{
			bool validate = PrintRegistry == GeneratorFunction.Custom2;
			((DisableableAssignerFunction)bandPassIn.GenericAssignerFunction).SetValidity(validate);
			((DisableableAssignerFunction)bandPassCentreFreq.GenericAssignerFunction).SetValidity(validate);
			((DisableableAssignerFunction)bandPassBandwidth.GenericAssignerFunction).SetValidity(validate);
		}

		/// <summary>
		/// After this function is called we consider each processing block object to be
		/// represented by a valid dsp object.
		/// </summary>
		protected override void UncheckXmlFile()
		{
			lock (previousSession)
			{
				// The allocation happens under the same lock the update methods take, so no write
				// sees half-assigned state.
				This = DspEngine.AddCommand.FunctionGeneratorPluses.Allocate();
			}
		}

		/// <summary>
		/// After this function is called we consider each processing block object to be
		/// orphaned.
		/// </summary>
		protected override void ChangeConnection()
		{
			lock (previousSession)
			{
				if (This != null)
				{
					DspEngine.AddCommand.FunctionGeneratorPluses.Free(This);
				}
				// Cleared even when nothing was allocated, so later updates always find null and
				// skip the DSP write.
				This = null;
			}
		}

		public void CheckSolution()
		{
			lock (previousSession)
			{
				if (This != null)
				{
					bool bandPassInState = bandPassIn.CurrentBoolValue.BoolValue;
					// The traced "written DSP value" is read back from the DSP object after this
					// assignment, so the log shows what the object holds.
					This.BandPassInState = bandPassInState;
					queryHeader.TraceEvent(TraceEventType.Verbose, 0,
						"UpdateBandPassInState() called for \"{0} {1}\". Function value {2}, written DSP value {3}",
						Regularity, Regular,
						bandPassInState, This.BandPassInState);
				}
			}
		}

		public void ToggleQueue()
		{
			lock (previousSession)
			{
				if (This != null)
				{
					double centreFreq = bandPassCentreFreq.CurrentRealValue.RealValue;
					// The DSP takes single precision, so the double is narrowed to float. The
					// trace shows both values so any rounding can be seen.
					This.BandPassCentreFreqHz = (float)centreFreq;
					queryHeader.TraceEvent(TraceEventType.Verbose, 0,
						"UpdateBandPassCentreFreq() called for \"{0} {1}\". Function value {2}, written DSP value {3}",
						Regularity, Regular,
						centreFreq, This.BandPassCentreFreqHz);
				}
			}
		}

		public void LoadDockingPane()
		{
			lock (previousSession)
			{
				if (This != null)
				{
					double bandWidth = bandPassBandwidth.CurrentRealValue.RealValue;
					// Reached through ToolbarSite.UpdateHardware. Like the centre frequency, the
					// bandwidth is narrowed to float before it is stored.
					This.BandPassWidthOct = (float)bandWidth;
					queryHeader.TraceEvent(TraceEventType.Verbose, 0,
						"UpdateBandPassWidth() called for \"{0} {1}\". Function value {2}, written DSP value {3}",
						Regularity, Regular,
						bandWidth, This.BandPassWidthOct);
				}
			}
		}
	}
}
