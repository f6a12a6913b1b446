using System.Collections.ObjectModel;
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace PRIRORA.Effects.ViewModels.Tools
{
	/// <summary>
	/// Provides an implementation of <see cref="ContainerViewModel"/> for Down Mixer
	/// </summary>
	public class DownMixerViewModel : ContainerViewModel, ILoadsInAssignerScope
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DownMixerViewModel"/>.
		/// </summary>
		public DownMixerViewModel(EffectsRackType effectType = EffectsRackType.DownMixerMono)
		{
			// The effect type picks the routing labels below, so it must be set before they are
			// built.
			this.EffectType = effectType;
			this.AddChildren(
				this.LeftRightLevel = new SelectableRealAssignerControlData(),
				this.CenterLevel = new SelectableRealAssignerControlData(),
				this.SurroundLevel = new SelectableRealAssignerControlData(),
				this.OutputLevel = new SelectableRealAssignerControlData(),
				this.TbDim = new SelectableRealAssignerControlData(),
				this.TbToOutput = new LedSwitchAssignerControlViewModel(),
				this.Tone = new LedSwitchAssignerControlViewModel(),
				this.DefaultFoldDown = new LedSwitchAssignerControlViewModel(),
				this.AlternateFoldDown = new LedSwitchAssignerControlViewModel(),
				this.M3 = new LedSwitchAssignerControlViewModel(),
				this.M6 = new LedSwitchAssignerControlViewModel(),
				this.Solo = new LedSwitchAssignerControlViewModel());

			// One meter is made for each of MAX_METERS, though only the first two are bound in
			// LoadInScope.
			this.AddChildren(this.Meter = Enumerable
				.Range(1, AssignConstants.MAX_METERS)
				.Select(_ => new MeterViewModel())
				.BuildReadOnlyObservableCollection());

			// The mic down-mix folds to mono; any other type is treated as a stereo down-mix.
			var isMicDownMix = effectType == EffectsRackType.DownMixerMono;

			// Eight input labels in fixed port order; in the mic variant the tone takes one port
			// with no side suffix and the next port is unused.
			this.RoutingInputLabels = new string[]
			{
				AssignConstants.Ports.LEFT,
				AssignConstants.Ports.RIGHT,
				AssignConstants.Ports.CENTRE,
				AssignConstants.Ports.LEFT_SUR,
				AssignConstants.Ports.RIGHT_SUR,
				AssignConstants.Ports.TONE + (isMicDownMix ? "" : AssignConstants.Ports.LEFT_OFFSET),
				isMicDownMix ? AssignConstants.Ports.UNUSED : AssignConstants.Ports.TONE + AssignConstants.Ports.RIGHT_OFFSET,
				AssignConstants.Ports.TB_BUS
			};
			// Outputs are one mono port for the mic variant, or a left and right stereo pair; the
			// remaining ports are always unused.
			this.RoutingOutputLabels = new string[]
			{
				isMicDownMix ? AssignConstants.Ports.MONO : AssignConstants.Ports.STEREO + AssignConstants.Ports.LEFT_OFFSET,
				isMicDownMix ? AssignConstants.Ports.UNUSED : AssignConstants.Ports.STEREO + AssignConstants.Ports.RIGHT_OFFSET,
				AssignConstants.Ports.UNUSED,
				AssignConstants.Ports.UNUSED,
				AssignConstants.Ports.UNUSED,
				AssignConstants.Ports.UNUSED,
				AssignConstants.Ports.UNUSED,
				AssignConstants.Ports.UNUSED
			};
		}

		/// <summary>
		/// The effect type to use.
		/// </summary>
		public EffectsRackType EffectType
		{get; private set;}

		/// <summary>
		/// Gets the left right level.
		/// </summary>
		public SelectableRealAssignerControlData LeftRightLevel
		{get; private set;}

		/// <summary>
		/// Gets the center level.
		/// </summary>
		public SelectableRealAssignerControlData CenterLevel
		{get; private set;}

		/// <summary>
		/// Gets the surround level.
		/// </summary>
		public SelectableRealAssignerControlData SurroundLevel
		{get; private set;}

		/// <summary>
		/// Gets the output level.
		/// </summary>
		public SelectableRealAssignerControlData OutputLevel
		{get; private set;}

		/// <summary>
		/// Gets the TB dim level.
		/// </summary>
		public SelectableRealAssignerControlData TbDim
		{get; private set;}

		/// <summary>
		/// Gets the TB to output.
		/// </summary>
		public LedSwitchAssignerControlViewModel TbToOutput
		{get; private set;}

		/// <summary>
		/// Gets the tone.
		/// </summary>
		public LedSwitchAssignerControlViewModel Tone
		{get; private set;}

		/// <summary>
		/// Gets the default fold down.
		/// </summary>
		public LedSwitchAssignerControlViewModel DefaultFoldDown
		{get; private set;}

		/// <summary>
		/// Gets the alternate fold down.
		/// </summary>
		public LedSwitchAssignerControlViewModel AlternateFoldDown
		{get; private set;}

		/// <summary>
		/// Gets the m3.
		/// </summary>
		public LedSwitchAssignerControlViewModel M3
		{get;	private set;}

		/// <summary>
		/// Gets the m6.
		/// </summary>
		public LedSwitchAssignerControlViewModel M6
		{get;	private set;}

		/// <summary>
		/// Gets the solo.
		/// </summary>
		public LedSwitchAssignerControlViewModel Solo
		{get; private set;}


		/// <summary>
		/// Gets the meter.
		/// </summary>
		public ReadOnlyObservableCollection<MeterViewModel> Meter
		{get; private set;}
		
		/// <summary>
		/// Gets the input labels.
		/// </summary>
		public string[] RoutingInputLabels
		{ get; private set; }

		/// <summary>
		/// Gets the output labels.
		/// </summary>
		public string[] RoutingOutputLabels
		{ get; private set; }

		/// <summary>
		/// Handle assigner control scope.
		/// </summary>
		/// <param name="assignerScope">The scope.</param>
		public void LoadInScope(AssignerScope assignerScope)
		{
			// Children that load in scope themselves are loaded before the named controls below
			// are built.
			this.LoadAllScopedChildren(assignerScope);

			assignerScope.BuildAssignerControls(new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>()
			{
				{this.LeftRightLevel,  "LeftRightLevel"},
				{this.CenterLevel,  "CenterLevel"},
				{this.SurroundLevel,  "SurroundLevel"},
				{this.OutputLevel,  "OutputLevel"},
				{this.TbDim,  "TbDim"},
				{this.TbToOutput,  "TbToOutput"},
				{this.Tone,  "Tone"},
				{this.DefaultFoldDown,  "DefaultFoldDown"},
				{this.AlternateFoldDown,  "AlternateFoldDown"},
				{this.M3,  "M3"},
				{this.M6,  "M6"},
				{this.Solo,  "Solo"}
			});

			// Only the first two meters are bound, named Meter1 and Meter2, so MAX_METERS must be
			// at least 2.
			for (int i = 0; i < 2; i++)
			{
				assignerScope.BuildAssignerControl(this.Meter[i], "Meter" + (i + 1).ToString());
			}
		}
	}
}
