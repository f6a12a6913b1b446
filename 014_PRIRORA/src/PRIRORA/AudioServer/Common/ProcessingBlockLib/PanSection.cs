/*
 * Builds a set of pan control functions on a parent processing block, chosen by constructor flags,
 * and turns their values into per-channel panning gains through up to four panners held by the
 * nested PanGains object. The active panner is theta when the theta mode function is on; otherwise
 * it is balance, then individual leg, depending on which function groups were created, and XY
 * otherwise. When a function value changes, UpdatePanFunction reads it, passes it to every panner
 * that uses it, and tells each registered IPanningDest to refetch gains, but only if the active
 * panner actually changed. Registered destinations also supply the formats that decide which
 * functions are enabled. The syncObject lock guards the destination set and the format set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;


namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
	public class PanSection {
		/// <summary>
		/// Holds the four theta functions as one group; the group exists only when the theta panner
		/// was requested, so a null group means theta mode can never be on.
		/// </summary>
		private class ThetaPanFunctions{
			private PanThetaModeFunction panThetaModeFunction;
			private PanThetaAngleFunction panThetaAngleFunction;
			private PanThetaSpreadFunction panThetaSpreadFunction;
			private PanThetaWidthFunction panThetaWidthFunction;public ThetaPanFunctions(){
			}
			public PanThetaModeFunction PanThetaModeFunction{
				get { return panThetaModeFunction; }
				set { panThetaModeFunction = value; }
			}

			public PanThetaAngleFunction PanThetaAngleFunction{
				get { return panThetaAngleFunction; }
				set { panThetaAngleFunction = value; }
			}

			public PanThetaSpreadFunction PanThetaSpreadFunction{
				get { return panThetaSpreadFunction; }
				set { panThetaSpreadFunction = value; }
			}

			public PanThetaWidthFunction PanThetaWidthFunction{
				get { return panThetaWidthFunction; }
				set { panThetaWidthFunction = value; }
			}
		}
	
		/// <summary>
		/// Holds the left, centre and right leg functions as one group; IsIndividualLegPanMode
		/// tests whether this group exists rather than reading any value.
		/// </summary>
		private class IndividualLegPanFunctions{
			private PanLegLeftRightFunction panLeftLegLeftRightPanFunction;
			private PanLegLeftRightFunction panCentreLegLeftRightPanFunction;
			private PanLegLeftRightFunction panRightLegLeftRightPanFunction;public IndividualLegPanFunctions(){
			}public PanLegLeftRightFunction PanLeftLegLeftRightPanFunction{
				get { return panLeftLegLeftRightPanFunction; }
				set { panLeftLegLeftRightPanFunction = value; }
			}

			public PanLegLeftRightFunction PanCentreLegLeftRightPanFunction{
				get { return panCentreLegLeftRightPanFunction; }
				set { panCentreLegLeftRightPanFunction = value; }
			}

			public PanLegLeftRightFunction PanRightLegLeftRightPanFunction{
				get { return panRightLegLeftRightPanFunction; }
				set { panRightLegLeftRightPanFunction = value; }
			}
		}
	
		/// <summary>
		/// Single-function group whose existence alone puts the section into balance mode whenever
		/// theta mode is off.
		/// </summary>
		private class BalancePanFunctions{
			private PanBalanceFunction panBalanceFunction;public BalancePanFunctions(){
			}
			public PanBalanceFunction PanBalanceFunction{
				get { return panBalanceFunction; }
				set { panBalanceFunction = value; }
			}
		}
	
		/// <summary>
		/// Owns the panners and routes parameter values, source formats and fold-down settings into
		/// them; it decides whether destinations need to hear about a change by checking the owning
		/// section's current mode.
		/// </summary>
		private class PanGains{
			private readonly PanSection panSection;
			private readonly XyPanner xyPanner;
			private readonly ThetaPanner thetaPanner;
			private readonly IndividualLegPanner individualLegPanner;
			/// <summary>
			/// Only the requested panners are created; the others stay null, and every call below
			/// uses ?. so a missing panner is skipped.
			/// </summary>
			private readonly BalancePanner balancePanner;public PanGains(PanSection panSection, bool createXyPanner, bool createThetaPanner, bool createIndividualLegPanner, bool createBalancePanner){
				this.panSection = panSection;
				if (createXyPanner){
					xyPanner = new XyPanner();
					xyPanner.GainCalculationsChanged += HandleCalculateXyParamsChanged;
				}
				if (createThetaPanner){
					thetaPanner = new ThetaPanner();
					thetaPanner.GainCalculationsChanged += HandleCalculateThetaParamsChanged;
				}
				if (createIndividualLegPanner){
					individualLegPanner = new IndividualLegPanner();
					individualLegPanner.GainCalculationsChanged += HandleCalculateIndividualLegParamsChanged;
				}
				if (createBalancePanner){
					balancePanner = new BalancePanner(false);
					balancePanner.GainCalculationsChanged += HandleCalculateBalanceParamsChanged;
				}
			}
			public ThetaPanner ThetaPanner => thetaPanner;
			/// <summary>
			/// Checks the modes in a fixed order: theta, balance, individual leg, then XY. If both
			/// the balance and leg groups exist, balance wins. The XY fallback is null when no XY
			/// panner was created.
			/// </summary>
			public IPanner ActivePanner{
				get{
					if (panSection.IsThetaPanMode) return thetaPanner;
					if (panSection.IsBalancePanMode) return balancePanner;
					if (panSection.IsIndividualLegPanMode) return individualLegPanner;
					return xyPanner;
				}
			}
		
			/// <summary>
			/// Returns 0.0 when the selected panner was not created.
			/// </summary>
			public double GetPanningGain(FormatComponent destFormatComponent, int sourceLegIndex){
				return ActivePanner?.GetPanningGain(destFormatComponent, sourceLegIndex) ?? 0.0;
			}
			public void SetPannerFolddownParams(IProvidesXyPannerFolddownParams folddownParams){
				xyPanner?.SetPannerFolddownParams(folddownParams);
				thetaPanner?.SetPannerFolddownParams(folddownParams);
				individualLegPanner?.SetPannerFolddownParams(folddownParams);
				balancePanner?.SetPannerFolddownParams(folddownParams);
			}private void HandleCalculateXyParamsChanged(object sender, EventArgs e){
				if (panSection.IsXyPanMode){
					NotifyPanGainsChanged();
				}
			}
			private void HandleCalculateThetaParamsChanged(object sender, EventArgs e){
				if (panSection.IsThetaPanMode){
					NotifyPanGainsChanged();
				}
			}
			private void HandleCalculateIndividualLegParamsChanged(object sender, EventArgs e){
				if (panSection.IsIndividualLegPanMode){
					NotifyPanGainsChanged();
				}
			}
			private void HandleCalculateBalanceParamsChanged(object sender, EventArgs e){
				if (panSection.IsBalancePanMode){
					NotifyPanGainsChanged();
				}
			}
			/// <summary>
			/// The order matters. The panners get the new source first, because
			/// UpdatePanFunctionsEnabled asks the active panner which parameters are active, and
			/// the width visibility check asks the theta panner about the new source.
			/// </summary>
			public void SetSourceFormatComponents(IReadOnlyList<FormatComponent> sourceFormatComponents){
				xyPanner?.SetSourceFormatComponents(sourceFormatComponents);
				thetaPanner?.SetSourceFormatComponents(sourceFormatComponents);
				individualLegPanner?.SetSourceFormatComponents(sourceFormatComponents);
				balancePanner?.SetSourceFormatComponents(sourceFormatComponents);
				panSection.UpdatePanFunctionsEnabled();
				NotifyPanGainsChanged();
				panSection.UpdatePanWidthFunctionVisibility();
			}
			/// <summary>
			/// Reads the changed function's current value and passes it by named argument to each
			/// panner that takes it. SetPanParameters returns whether the value changed. Does
			/// nothing at all when no panner exists.
			/// </summary>
			public void UpdatePanParameter(PanParameter panParameter){
				if (xyPanner != null || thetaPanner != null || individualLegPanner != null || balancePanner != null){
					bool xyPanParameterChanged = false;
					bool thetaPanParameterChanged = false;
					bool individualLegPanParameterChanged = false;
					bool balancePanParameterChanged = false;
					switch (panParameter){
						case PanParameter.LeftRight:{
							if (panSection.panLeftRightFunction != null){
								// Functions are created only under some constructor flags, so each
								// case first checks that its function exists; a missing one leaves
								// the flags false and nothing is notified.
								xyPanParameterChanged = xyPanner?.SetPanParameters(panSection.panLeftRightFunction.CurrentRealValue.RealValue) ?? false;
							}
							break;
						}
						case PanParameter.Width:{
							if (panSection.panWidthFunction != null){
								xyPanParameterChanged = xyPanner?.SetPanParameters(width: panSection.panWidthFunction.CurrentRealValue.RealValue) ?? false;
							}
							break;
						}
						case PanParameter.FrontRear:{
							if (panSection.panFrontRearFunction != null){
								xyPanParameterChanged = xyPanner?.SetPanParameters(frontRearPan: panSection.panFrontRearFunction.CurrentRealValue.RealValue) ?? false;
							}
							break;
						}
						case PanParameter.Depth:{
							if (panSection.panDepthFunction != null){
								xyPanParameterChanged = xyPanner?.SetPanParameters(depth: panSection.panDepthFunction.CurrentRealValue.RealValue) ?? false;
							}
							break;
						}
						case PanParameter.BottomTop:{
							if (panSection.panBottomTopFunction != null){
								double bottomTop = panSection.panBottomTopFunction.CurrentRealValue.RealValue;
								xyPanParameterChanged = xyPanner?.SetPanParameters(bottomTopPan: bottomTop) ?? false;
								// On the theta panner, bottom/top drives its bottom/top pan parameter.
								thetaPanParameterChanged = thetaPanner?.SetPanParameters(bottomTopPan: bottomTop) ?? false;
							}
							break;
						}
						case PanParameter.Height:{
							if (panSection.panHeightFunction != null){
								double height = panSection.panHeightFunction.CurrentRealValue.RealValue;
								xyPanParameterChanged = xyPanner?.SetPanParameters(height: height) ?? false;
								// On the theta panner, height drives its height parameter.
								thetaPanParameterChanged = thetaPanner?.SetPanParameters(height: height) ?? false;
							}
							break;
						}
						case PanParameter.Divergence:{
							if (panSection.panDivergenceFunction != null){
								xyPanParameterChanged = xyPanner?.SetPanParameters(divergence: panSection.panDivergenceFunction.CurrentRealValue.RealValue) ?? false;
							}
							break;
						}
						case PanParameter.FrontRearDivergence:{
							if (panSection.panFrontRearDivergenceFunction != null){
								xyPanParameterChanged = xyPanner?.SetPanParameters(frontRearDivergence: panSection.panFrontRearDivergenceFunction.CurrentRealValue.RealValue) ?? false;
							}
							break;
						}
						case PanParameter.LfeGain:{
							if (panSection.panLfeGainFunction != null){
								// The function value is converted with DBToGain before use, and
								// the same factor goes to all four panners so they agree when the
								// mode later switches.
								double newLfeGain = ProcessingBlockUtils.DBToGain(panSection.panLfeGainFunction.CurrentRealValue.RealValue);
								xyPanParameterChanged = xyPanner?.SetPanParameters(lfeGainFactor: newLfeGain) ?? false;
								thetaPanParameterChanged = thetaPanner?.SetPanParameters(lfeGainFactor: newLfeGain) ?? false;
								individualLegPanParameterChanged = individualLegPanner?.SetPanParameters(lfeGainFactor: newLfeGain) ?? false;
								balancePanParameterChanged = balancePanner?.SetPanParameters(lfeGainFactor: newLfeGain) ?? false;
							}
							break;
						}
						case PanParameter.FeedLfeOnly:{
							if (panSection.feedLfeOnlyFunction != null){
								xyPanParameterChanged = xyPanner?.SetPanParameters(feedLfeOnly: panSection.feedLfeOnlyFunction.CurrentBoolValue.BoolValue) ?? false;
								// Feed-LFE-only can change which other parameters the XY panner
								// treats as active, so a real change refreshes the enabled states.
								if (xyPanParameterChanged){
									panSection.UpdatePanFunctionsEnabled();
								}
							}
							break;
						}
						case PanParameter.ThetaAngle:{
							if (panSection.PanThetaAngleFunction != null){
								thetaPanParameterChanged = thetaPanner?.SetPanParameters(angle: panSection.PanThetaAngleFunction.CurrentRealValue.RealValue) ?? false;
							}
							break;
						}
						case PanParameter.ThetaSpread:{
							if (panSection.PanThetaSpreadFunction != null){
								thetaPanParameterChanged = thetaPanner?.SetPanParameters(spread: panSection.PanThetaSpreadFunction.CurrentRealValue.RealValue) ?? false;
							}
							break;
						}
						case PanParameter.ThetaWidth:{
							if (panSection.PanThetaWidthFunction != null){
								thetaPanParameterChanged = thetaPanner?.SetPanParameters(width: panSection.PanThetaWidthFunction.CurrentRealValue.RealValue) ?? false;
							}
							break;
						}
						case PanParameter.LeftLegLeftRight:{
							if (panSection.PanLeftLegLeftRightFunction != null){
								individualLegPanParameterChanged = individualLegPanner?.SetPanParameters(leftLegLeftRight: panSection.PanLeftLegLeftRightFunction.CurrentRealValue.RealValue) ?? false;
							}
							break;
						}
						case PanParameter.CentreLegLeftRight:{
							if (panSection.PanCentreLegLeftRightFunction != null){
								individualLegPanParameterChanged = individualLegPanner?.SetPanParameters(centreLegLeftRight: panSection.PanCentreLegLeftRightFunction.CurrentRealValue.RealValue) ?? false;
							}
							break;
						}
						case PanParameter.RightLegLeftRight:{
							if (panSection.PanRightLegLeftRightFunction != null){
								individualLegPanParameterChanged = individualLegPanner?.SetPanParameters(rightLegLeftRight: panSection.PanRightLegLeftRightFunction.CurrentRealValue.RealValue) ?? false;
							}
							break;
						}
						case PanParameter.Balance:{
							if (panSection.PanBalanceFunction != null){
								balancePanParameterChanged = balancePanner?.SetPanParameters(panSection.PanBalanceFunction.CurrentRealValue.RealValue) ?? false;
							}
							break;
						}
						default:{
							// Reached for any PanParameter value not listed above; the error is
							// only logged, and with all flags false no notification follows.
							trace.TraceEvent(TraceEventType.Error, 0, "UpdatePanParameter can't handle parameter {0}", panParameter);
							break;
						}
					}
					// Only the active panner's change counts. For example, in theta mode a
					// LeftRight change updates the XY panner (xyPanParameterChanged true), but
					// paramChanged stays false, so destinations are not told.
					bool paramChanged;
					if (panSection.IsThetaPanMode){
						paramChanged = thetaPanParameterChanged;
					}
					else if (panSection.IsBalancePanMode){
						paramChanged = balancePanParameterChanged;
					}
					else if (panSection.IsIndividualLegPanMode){
						paramChanged = individualLegPanParameterChanged;
					}
					else if (panSection.IsXyPanMode){
						paramChanged = xyPanParameterChanged;
					}
					else{
						paramChanged = false;
					}
					if (paramChanged){
						NotifyPanGainsChanged();
					}
				}
			}
			/// <summary>
			/// Iterates a copy taken under the lock, so the lock is not held while destinations run
			/// PanGainsChanged, and the set can change during the loop without breaking
			/// enumeration.
			/// </summary>
			public void NotifyPanGainsChanged(){
				foreach (IPanningDest dest in panSection.GetPanningDests()){
					dest.PanGainsChanged();
				}
			}
		}

		/// <summary>
		/// Public constant exposing the storage category used for panning mementos.
		/// </summary>
		public const FileStorageCategory PanMementoStorageCategory = FileStorageCategory.Panning;
		private static readonly SeverityTraceSource trace = new SeverityTraceSource(nameof(PanSection));
		/// <summary>
		/// Every PanParameter enum value, used by CopyParametersFromPanSection to walk all possible
		/// parameters.
		/// </summary>
		private static readonly PanParameter[] allPanParameters = Enum.GetValues(typeof(PanParameter)).OfType<PanParameter>().ToArray();
		private readonly ProcessingBlock parentBlock;
		/// <summary>
		/// These function fields are assigned only in the constructor and only when their flag is
		/// set; the rest stay null, which UpdatePanParameter checks for each case.
		/// </summary>
		private readonly PanLeftRightFunction panLeftRightFunction;
		private readonly PanWidthFunction panWidthFunction;
		private readonly PanFrontRearFunction panFrontRearFunction;
		private readonly PanDepthFunction panDepthFunction;
		private readonly PanBottomTopFunction panBottomTopFunction;
		private readonly PanHeightFunction panHeightFunction;
		private readonly PanDivergenceFunction panDivergenceFunction;
		private readonly PanDivergenceFunction panFrontRearDivergenceFunction;
		private readonly PanLfeGainFunction panLfeGainFunction;
		private readonly PanFeedLfeOnlyFunction feedLfeOnlyFunction;
		private readonly ThetaPanFunctions thetaPanFunctions;
		private readonly IndividualLegPanFunctions individualLegPanFunctions;
		private readonly BalancePanFunctions balancePanFunctions;
		private readonly AutoSection? autoSection;
		/// <summary>
		/// Filled by RegisterPanningFunction; Dictionary.Add throws if a second function registers
		/// the same parameter.
		/// </summary>
		private readonly Dictionary<PanParameter, IPanningGenericFunction> panningFunctions = new Dictionary<PanParameter, IPanningGenericFunction>();
		/// <summary>
		/// Destinations notified of gain changes, and the source of destFormats; guarded by
		/// syncObject.
		/// </summary>
		private readonly HashSet<IPanningDest> panningDests = new HashSet<IPanningDest>();
		/// <summary>
		/// Together with centreValueArgs and rightValueArgs, these are the shared value arguments
		/// passed to the left, centre and right leg functions; the balance function also gets
		/// centreValueArgs.
		/// </summary>
		private static readonly RealValueEventArgs leftValueArgs = new RealValueEventArgs( -1.0);
		private IFormatComponentAware formatComponentInfo;
		private IFormatAware formatInfo;
		/// <summary>
		/// Last mode seen by UpdateThetaPanMode, so that it reacts only when the mode actually
		/// flips.
		/// </summary>
		private bool thetaPanMode;
		/// <summary>
		/// Stays null for a master regularity, in which case gain queries return 0.0 and parameter
		/// updates do nothing.
		/// </summary>
		private PanGains panGains;
		/// <summary>
		/// Union of the formats reported by all registered destinations. AddPanningDest adds to it,
		/// while UpdateDestFormats replaces it as a whole, which is why it is not readonly.
		/// </summary>
		private HashSet<Format> destFormats = new HashSet<Format>();
		private readonly object syncObject = new object();
		private static readonly RealValueEventArgs centreValueArgs = new RealValueEventArgs( 0.0);
		private static readonly RealValueEventArgs rightValueArgs = new RealValueEventArgs( 1.0);
		public PanSection
		(
			AssignerRegularity regularity,
			int regular,
			ProcessingBlock parentBlock,
			string namePrefix = "",
			int index = 0,
			AutoSection? autoSection = null,
			LedColourType? baseColour = null,
			bool createXyPanner = false,
			bool createThetaPanner = false,
			bool createIndividualLegPanner = false,
			bool createBalancePanner = false,
			bool createFrontRearPanFunctions = true,
			bool createVerticalPanFunctions = false,
			bool createFeedLfeOnlyFunction = false,
			bool createSidePanFunctions = false,
			bool useAutoWidthDepthHeight = false,
			bool dontCreateAnyPanFunctions = false
		){
			this.parentBlock = parentBlock;
			this.autoSection = autoSection;
			// With dontCreateAnyPanFunctions set, no function or group is created, so the mode
			// properties fall back to XY even if panners are requested.
			if (!dontCreateAnyPanFunctions){
				//Common pan regulars
				if (createXyPanner){
					// Width, left/right and divergence are created only with the XY panner, and
					// depth and front/rear need the front/rear flag as well. Height and bottom/top
					// depend only on the vertical flag.
					this.parentBlock.StoreFunction(this.panWidthFunction = new PanWidthFunction(namePrefix + "PanWidth", regularity, regular, index, this, useAutoWidthDepthHeight), baseColour);
					this.parentBlock.StoreFunction(this.panLeftRightFunction = new PanLeftRightFunction(namePrefix + "PanLeftRight", regularity, regular, index, this), baseColour);
					if (createFrontRearPanFunctions){
						this.parentBlock.StoreFunction(this.panDepthFunction = new PanDepthFunction(namePrefix + "PanDepth", regularity, regular, index, this, useAutoWidthDepthHeight), baseColour);
						this.parentBlock.StoreFunction(this.panFrontRearFunction = new PanFrontRearFunction(namePrefix + "PanFrontRear", regularity, regular, index, this), baseColour);
					}					
				}
				if (createVerticalPanFunctions){
					this.parentBlock.StoreFunction(this.panHeightFunction = new PanHeightFunction(namePrefix + "PanHeight", regularity, regular, index, this, useAutoWidthDepthHeight), baseColour);
					this.parentBlock.StoreFunction(this.panBottomTopFunction = new PanBottomTopFunction(namePrefix + "PanBottomTop", regularity, regular, index, this), baseColour);
				}
				if (createXyPanner){
					this.parentBlock.StoreFunction(this.panDivergenceFunction = new PanDivergenceFunction(namePrefix + "PanDivergence", regularity, regular, index, this, PanParameter.Divergence), baseColour);
				}
				if (createSidePanFunctions){
					this.parentBlock.StoreFunction(this.panFrontRearDivergenceFunction = new PanDivergenceFunction(namePrefix + "PanFrontRearDivergence", regularity, regular, index, this, PanParameter.FrontRearDivergence), baseColour);
				}
				// The LFE gain function is shared by XY and theta, and is created if either panner
				// is requested.
				if (createXyPanner | createThetaPanner){
					this.parentBlock.StoreFunction(this.panLfeGainFunction = new PanLfeGainFunction(namePrefix + "PanLFEGain", regularity, regular, index, this), baseColour);
				}
				if (createFeedLfeOnlyFunction){
					this.parentBlock.StoreFunction(this.feedLfeOnlyFunction = new PanFeedLfeOnlyFunction(namePrefix + "PanFeedLfeOnly", regularity, regular, index, this), baseColour);
				}
				//Theta pan
				if (createThetaPanner){
					this.thetaPanFunctions = new ThetaPanFunctions();
					this.parentBlock.StoreFunction(this.thetaPanFunctions.PanThetaModeFunction = new PanThetaModeFunction(namePrefix + "PanThetaMode", regularity, regular, index, this), baseColour);
					this.parentBlock.StoreFunction(this.thetaPanFunctions.PanThetaAngleFunction = new PanThetaAngleFunction(namePrefix + "PanThetaAngle", regularity, regular, index, this), baseColour);
					this.parentBlock.StoreFunction(this.thetaPanFunctions.PanThetaSpreadFunction = new PanThetaSpreadFunction(namePrefix + "PanThetaSpread", regularity, regular, index, this), baseColour);
					this.parentBlock.StoreFunction(this.thetaPanFunctions.PanThetaWidthFunction = new PanThetaWidthFunction(namePrefix + "PanThetaWidth", regularity, regular, index, this, namePrefix + "PanThetaWidthSourceIncludesRear"), baseColour);
				}
				//Individual Leg pan
				if (createIndividualLegPanner){
					this.individualLegPanFunctions = new IndividualLegPanFunctions();
					this.parentBlock.StoreFunction(this.individualLegPanFunctions.PanLeftLegLeftRightPanFunction = new PanLegLeftRightFunction(namePrefix + "PanLeftLegLeftRight", regularity, regular, index, this, PanParameter.LeftLegLeftRight, leftValueArgs, StandardLegends.LeftLegPanLeftRightLegends), baseColour);
					this.parentBlock.StoreFunction(this.individualLegPanFunctions.PanCentreLegLeftRightPanFunction = new PanLegLeftRightFunction(namePrefix + "PanCentreLegLeftRight", regularity, regular, index, this, PanParameter.CentreLegLeftRight, centreValueArgs, StandardLegends.PanLeftRightLegends), baseColour);
					this.parentBlock.StoreFunction(this.individualLegPanFunctions.PanRightLegLeftRightPanFunction = new PanLegLeftRightFunction(namePrefix + "PanRightLegLeftRight", regularity, regular, index, this, PanParameter.RightLegLeftRight, rightValueArgs, StandardLegends.RightLegPanLeftRightLegends), baseColour);
				}
				//Balance
				if (createBalancePanner){
					this.balancePanFunctions = new BalancePanFunctions();
					this.parentBlock.StoreFunction(this.balancePanFunctions.PanBalanceFunction = new PanBalanceFunction(namePrefix + "PanBalance", regularity, regular, index, this, PanParameter.Balance, centreValueArgs, StandardLegends.BalanceLegends), baseColour);
				}
			}
			// Seeds the cached mode from the theta mode function's initial value, so the first
			// UpdateThetaPanMode call does not report a false change.
			this.thetaPanMode = this.IsThetaPanMode;
			// Only non-master regularities get panners and format subscriptions; the parent block
			// calls the two setup methods once its format information is ready.
			if (!regularity.IsMasterRegularity()){
				this.panGains = new PanGains(this, createXyPanner, createThetaPanner, createIndividualLegPanner, createBalancePanner);
				this.parentBlock.CallWhenFormatComponentInfoReady(SetupFormatComponentInfo);
				this.parentBlock.CallWhenFormatInfoReady(SetupFormatInfo);
			}
		}

		private PanThetaModeFunction PanThetaModeFunction => this.thetaPanFunctions?.PanThetaModeFunction;
		private PanThetaAngleFunction PanThetaAngleFunction => this.thetaPanFunctions?.PanThetaAngleFunction;
		private PanThetaSpreadFunction PanThetaSpreadFunction => this.thetaPanFunctions?.PanThetaSpreadFunction;
		private PanThetaWidthFunction PanThetaWidthFunction => this.thetaPanFunctions?.PanThetaWidthFunction;
		private PanLegLeftRightFunction PanLeftLegLeftRightFunction => this.individualLegPanFunctions?.PanLeftLegLeftRightPanFunction;
		private PanLegLeftRightFunction PanCentreLegLeftRightFunction => this.individualLegPanFunctions?.PanCentreLegLeftRightPanFunction;
		private PanLegLeftRightFunction PanRightLegLeftRightFunction => this.individualLegPanFunctions?.PanRightLegLeftRightPanFunction;
		private PanBalanceFunction PanBalanceFunction => this.balancePanFunctions?.PanBalanceFunction;
		
		public IEnumerable<GenericFunction> AllGenericFunctions => this.panningFunctions.Values.Select(panningFunction => panningFunction.AsGenericFunction);
		public ProcessingBlock ProcessingBlock => parentBlock;
		/// <summary>
		/// Uses the section's own AutoSection if one was given, otherwise the parent block's.
		/// </summary>
		public AutoSection AutoSection => this.autoSection ?? this.ProcessingBlock.AutoSection;
		private bool IsThetaPanMode => PanThetaModeFunction?.CurrentBoolValue.BoolValue ?? false; // True if Theta 
		/// <summary>
		/// This can be true at the same time as IsBalancePanMode when both groups exist;
		/// ActivePanner and UpdatePanParameter then resolve to balance because they test it first.
		/// </summary>
		private bool IsIndividualLegPanMode => (this.IsThetaPanMode == false) && this.individualLegPanFunctions != null; // True if no Theta, and we have Leg functions
		private bool IsBalancePanMode => (this.IsThetaPanMode == false) && this.balancePanFunctions != null; // True if no Theta, and we have Balance functions
		/// <summary>
		/// Mirrors the fallback in ActivePanner, so XY is the mode exactly when no other mode
		/// applies.
		/// </summary>
		private bool IsXyPanMode => (this.IsThetaPanMode == false) && (this.IsIndividualLegPanMode == false) && (this.IsBalancePanMode == false); // True if no theta or any other mode

		public IPannerGains ActivePanner => this.panGains?.ActivePanner;

		/// <summary>
		/// The subscription is made only if the block actually provides component info; otherwise
		/// format-level changes drive the source.
		/// </summary>
		private void SetupFormatComponentInfo(){
			this.formatComponentInfo = this.parentBlock.FormatComponentInfo;
			if (this.formatComponentInfo != null){
				this.formatComponentInfo.FormatComponentChangedEvent += HandleFormatComponentChanged;
			}
		}
	
		private void SetupFormatInfo(){
			this.formatInfo = this.parentBlock.FormatInfo;
			if (this.formatInfo != null){
				this.formatInfo.FormatChangedEvent += HandleFormatChanged;
			}
		}
	
		/// <summary>
		/// The single component is wrapped as a one-element source list for the panners.
		/// </summary>
		private void HandleFormatComponentChanged(){
			if (this.formatComponentInfo != null){
				this.panGains.SetSourceFormatComponents(new[]{this.formatComponentInfo.GetFormatComponent()});
			}
		}
	
		/// <summary>
		/// Format-level changes are used only when the block has no format component info, so
		/// component info takes precedence. A null format passes a null list on to the panners.
		/// </summary>
		private void HandleFormatChanged(FormatChangeType formatChangeType){
			if (this.formatComponentInfo == null && this.formatInfo != null){
				IReadOnlyList<FormatComponent> formatComponents = this.formatInfo.GetFormat()?.FormatComponents;
				this.panGains.SetSourceFormatComponents(formatComponents);
			}
		}

		/// <summary>
		/// Without PanGains (master regularity) this logs an error and returns 0.0 rather than
		/// throwing.
		/// </summary>
		public double GetPanGain(FormatComponent destFormatComponent, int sourceLegIndex) {
			double panGain;
			if (this.panGains != null){
				panGain = this.panGains.GetPanningGain(destFormatComponent, sourceLegIndex);
			}
			else{
				panGain = 0.0;
				trace.TraceEvent(TraceEventType.Error, $"Can't GetPanGain for {this.parentBlock} as it has no PanGains object");
			}
			return panGain;
		}

		public void SetPannerXyFolddownParams(IProvidesXyPannerFolddownParams newFolddownParams) => this.panGains?.SetPannerFolddownParams(newFolddownParams);
		public void RegisterPanningFunction(PanGenericFunctionHelper panningFunctionHelper) => this.panningFunctions.Add(panningFunctionHelper.PanParameter, panningFunctionHelper.PanningGenericFunction);
		/// <summary>
		/// Returns null when no function has registered for the parameter.
		/// </summary>
		public IPanningGenericFunction GetPanningFunction(PanParameter panParameter){
			this.panningFunctions.TryGetValue(panParameter, out IPanningGenericFunction panningFunction);
			return panningFunction;
		}
		public BoolGenericFunction GetPanThetaModeFunction(){
			return this.thetaPanFunctions?.PanThetaModeFunction;
		}

		/// <summary>
		/// Destination formats are queried before taking the lock. A destination already in the set
		/// is ignored, and enabled states are recomputed only if a previously unseen format
		/// arrives. For example, mono format F already present plus a new stereo format G gives
		/// formatsChanged true.
		/// </summary>
		public void AddPanningDest(IPanningDest panningDest){
			panningDest.GetDestFormats(out Format panLeftRightMonoFormat, out Format[] panLeftRightStereoFormats);
			bool formatsChanged = false;
			lock (this.syncObject){
				if (this.panningDests.Add(panningDest)){
					if (panLeftRightMonoFormat != null){
						formatsChanged = this.destFormats.Add(panLeftRightMonoFormat);
					}
					if (panLeftRightStereoFormats != null){
						foreach (Format panLeftRightStereoFormat in panLeftRightStereoFormats){
							formatsChanged |= this.destFormats.Add(panLeftRightStereoFormat);
						}
					}
				}
			}
			if (formatsChanged){
				UpdatePanFunctionsEnabled();
			}
		}

		/// <summary>
		/// Rebuilds the format set from the remaining destinations instead of removing this
		/// destination's formats, because another destination may report the same format.
		/// </summary>
		public void RemovePanningDest(IPanningDest panningDest){
			bool removed;
			lock (this.syncObject){
				removed = this.panningDests.Remove(panningDest);
			}
			if (removed){
				UpdateDestFormats();
			}
		}

		/// <summary>
		/// Only a registered destination triggers a rebuild; calls for unknown destinations are
		/// ignored.
		/// </summary>
		public void DestFormatChanged(IPanningDest panningDest){
			bool contains;
			lock (this.syncObject){
				contains = this.panningDests.Contains(panningDest);
			}
			if (contains){
				UpdateDestFormats();
			}
		}
		private List<IPanningDest> GetPanningDests()
		{
			lock (this.syncObject){
				return new List<IPanningDest>(this.panningDests);
			}
		}

		/// <summary>
		/// Compares against the cached mode, so repeated calls with an unchanged theta mode
		/// function do nothing. A flip changes the active panner, so enabled states are recomputed
		/// and destinations refetch gains.
		/// </summary>
		public void UpdateThetaPanMode(){
			bool newThetaPanMode = this.IsThetaPanMode;
			if (this.thetaPanMode != newThetaPanMode){
				this.thetaPanMode = newThetaPanMode;
				UpdatePanFunctionsEnabled();
				this.panGains?.NotifyPanGainsChanged();
				trace.TraceEvent(TraceEventType.Information, 0, "UpdateThetaPanMode called and set theta mode: {0}.", newThetaPanMode);
			}
		}
		public void UpdatePanFunction(PanParameter panParameter) => this.panGains?.UpdatePanParameter(panParameter);

		/// <summary>
		/// A function is enabled if the active panner reports its parameter active for at least one
		/// channel of any destination format; the scan stops at the first hit. With no destination
		/// formats, every function is disabled. With no active panner, enabled states are left as
		/// they were.
		/// </summary>
		private void UpdatePanFunctionsEnabled(){ // XY or ThetaPan Mode has changed, or destination formats have changed. Work out which functions are enabled and tell them.
			IPanner panner = this.panGains?.ActivePanner;
			if (panner != null){
				foreach (KeyValuePair<PanParameter, IPanningGenericFunction> kvp in this.panningFunctions){
					PanParameter panParameter = kvp.Key;
					IPanningGenericFunction panningGenericFunction = kvp.Value;
					bool panParameterActive = false;
					lock (this.syncObject){
						foreach (Format destFormat in this.destFormats){
							for (int channelIndex = 0; (channelIndex < destFormat.FormatComponents.Count) && !panParameterActive; channelIndex++){
								panParameterActive |= panner.ParameterIsActive(panParameter, destFormat.FormatComponents[channelIndex]);
							}
							if (panParameterActive){
								break;
							}
						}
					}
					panningGenericFunction.PanFunctionHelper.SetParameterEnabled(panParameterActive);
				}
			}
		}
		/// <summary>
		/// Does nothing unless both the theta panner and the theta width function exist.
		/// </summary>
		private void UpdatePanWidthFunctionVisibility(){
			ThetaPanner thetaPanner = this.panGains?.ThetaPanner;
			if (thetaPanner != null){
				PanThetaWidthFunction panThetaWidthFunc = this.thetaPanFunctions?.PanThetaWidthFunction;
				if (panThetaWidthFunc != null){
					bool sourceIncludesRear = thetaPanner.SourceFrontRearAware();
					panThetaWidthFunc.UpdateSourceIncludesRearAssignerFunction(sourceIncludesRear);
				}
			}
		}
		/// <summary>
		/// Takes a snapshot of the destinations under the lock and queries their formats outside
		/// it, then swaps in the new set under the lock, so destination code never runs while the
		/// lock is held.
		/// </summary>
		private void UpdateDestFormats(){
			HashSet<Format> newDestFormats = new HashSet<Format>();
			List<IPanningDest> localCopyOfPanningDestSet;
			lock (this.syncObject){
				localCopyOfPanningDestSet = new List<IPanningDest>(this.panningDests);
			}
			foreach (IPanningDest panningDest in localCopyOfPanningDestSet){
				panningDest.GetDestFormats(out Format panLeftRightMonoFormat, out Format[] panLeftRightStereoFormats);
				if (panLeftRightMonoFormat != null){
					newDestFormats.Add(panLeftRightMonoFormat);
				}
				if (panLeftRightStereoFormats != null){
					foreach (Format panLeftRightStereoFormat in panLeftRightStereoFormats){
						newDestFormats.Add(panLeftRightStereoFormat);
					}
				}
			}
			lock (this.syncObject){
				this.destFormats = newDestFormats;
			}
			UpdatePanFunctionsEnabled();
		}

		/// <summary>
		/// Walks every enum value and copies only where both sections have a function for it;
		/// parameters missing on either side are skipped.
		/// </summary>
		public void CopyParametersFromPanSection(PanSection sourceSection){
			foreach (PanParameter panParameter in allPanParameters){
				IPanningGenericFunction destPanningFunction = GetPanningFunction(panParameter);
				IPanningGenericFunction sourcePanningFunction = sourceSection.GetPanningFunction(panParameter);
				if (destPanningFunction != null && sourcePanningFunction != null){
					destPanningFunction.AsGenericFunction.CopyUngroupedValueFromFunction(sourcePanningFunction.AsGenericFunction);
				}
			}
		}
	}
}
