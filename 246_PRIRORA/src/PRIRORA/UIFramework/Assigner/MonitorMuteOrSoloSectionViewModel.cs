/*
 * Presents a group of six LED switch assigner controls named L, C, R, Lrs, Lfe and Rrs, used for
 * either mute or solo depending on the mode string. The constructor creates the six controls and
 * registers them as children. Load then binds each one to an assigner control name built from the
 * mode. It does this inside an assigner scope that is per console and extended by the optional
 * prefix.
 */
using System.Collections.Generic;

namespace PRIRORA.UIFramework.Assigner
{
	/// <summary>
	/// MonitorMute or Solo Section Section
	/// </summary>
	// ReSharper disable InconsistentNaming
	public class MonitorMuteOrSoloSectionViewModel : ContainerViewModel
	{
		/// <summary>
		/// Inserted into every control name in Load, so "Solo" and another mode word bind the same
		/// six switches to different assigner controls.
		/// </summary>
		private readonly string mode;
		/// <summary>
		/// Passed to the scope's Extend before the controls are built; the default is an empty
		/// string.
		/// </summary>
		private readonly string assignerCtrlPrefix;
		public MonitorMuteOrSoloSectionViewModel(string mode = "Solo", string assignerCtrlPrefix = "")
		{
			this.mode = mode;
			this.assignerCtrlPrefix = assignerCtrlPrefix;
			// The controls must exist here, before Load runs, because Load uses these property
			// values as dictionary keys.
			AddChildren(L = new LedSwitchAssignerControlViewModel(),
						C = new LedSwitchAssignerControlViewModel(),
						R = new LedSwitchAssignerControlViewModel(),
						Lrs = new LedSwitchAssignerControlViewModel(),
						Lfe = new LedSwitchAssignerControlViewModel(),
						Rrs = new LedSwitchAssignerControlViewModel());
		}

		private LedSwitchAssignerControlViewModel l;
		public LedSwitchAssignerControlViewModel L
		{
			get { return l; }
			private set
			{
				l = value;
			}
		}
		private LedSwitchAssignerControlViewModel c;
		public LedSwitchAssignerControlViewModel C
		{
			get { return c; }
			private set
			{
				c = value;
			}
		}
		private LedSwitchAssignerControlViewModel r;
		public LedSwitchAssignerControlViewModel R
		{
			get { return r; }
			private set
			{
				r = value;
			}
		}
		private LedSwitchAssignerControlViewModel lrs;
		public LedSwitchAssignerControlViewModel Lrs
		{
			get { return lrs; }
			private set
			{
				lrs = value;
			}
		}
		private LedSwitchAssignerControlViewModel lfe;
		public LedSwitchAssignerControlViewModel Lfe
		{
			get { return lfe; }
			private set
			{
				lfe = value;
			}
		}
		private LedSwitchAssignerControlViewModel rrs;
		public LedSwitchAssignerControlViewModel Rrs
		{
			get { return rrs; }
			private set
			{
				rrs = value;
			}
		}
		public override void Load()
		{
			base.Load();
			using (var scope = new AssignerScope
			{
				Regularity = PRIRORA.NetworkTypes.AssignerRegularity.PerConsole
			})
			{
				// For example, with mode "Solo", L maps to "MainSoloLCtrl" and Lfe maps to
				// "MainSoloLFECtrl". Lfe alone is written in upper case, as LFE, in its name.
				scope.Extend(assignerCtrlPrefix).BuildAssignerControls(
					new Dictionary<IBuildsAssignerControl, string>
					{
						{L, $"Main{mode}LCtrl"},
						{C, $"Main{mode}CCtrl"},
						{R, $"Main{mode}RCtrl"},
						{Lrs, $"Main{mode}LrsCtrl"},
						{Lfe, $"Main{mode}LFECtrl"},
						{Rrs, $"Main{mode}RrsCtrl"}
					});
			}
		}
	}
}
