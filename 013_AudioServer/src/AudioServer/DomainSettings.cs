/*
 * Extends a transmission-mode settings block with six studio-monitor functions: two flags, a
 * default source selector whose range comes from the monitor, and cut, dim and talkback-inhibit
 * controls. The base constructor runs first, so the four inhibit flags are stored before these
 * six. Each function is stored with the block so the base class can replay it when this mode
 * becomes active, and AddinSet subscribes to their change events.
 */
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
	internal class DomainSettings : ComponentDesigner
	{
		private readonly static string[] sourceSelectInhibitNames        = new string[] { "Src-"  , "Src Sel Inhibit"     , "PathLive Studio Monitor Source Selector Inhibit"         };
		private readonly static string[] applyDefaultSourceSelectNames   = new string[] { "ApDf"  , "Apply Default Source Select" , "PathLive Studio Monitor Apply Default Source Select" };
		private readonly static string[] defaultSourceSelectNames        = new string[] { "DftS" , "Default Source Select"       , "PathLive Studio Monitor Default Source Select"       };
		/// <summary>
		/// Cut and dim carry two labels where the others carry three.
		/// </summary>
		private readonly static string[] cutNames                        = new string[] { "Cut"   , "PathLive Studio Monitor Cut"                                                        };
		private readonly static string[] dimNames                        = new string[] { "Dim"   , "PathLive Studio Monitor Dim"                                                        };
		private readonly static string[] tbInhibitNames                  = new string[] { "TB-"   , "TB Inhibit"           , "PathLive Studio Monitor TB Inhibit"                      };

		/// <summary>
		/// Must be built with a live studioMonitor, whose DeployCommand supplies the selector's
		/// limits and which then receives the selector itself.
		/// </summary>
		public DomainSettings(TransmissionMode mode, AssignerRegularity regularity, int index, BookmarkToken studioMonitor, AutoSection autoSection = AutoSection.PathLive | AutoSection.PathLive) : base(mode, regularity, index, autoSection)
		{
			GroupResolver monitor = studioMonitor.DeployCommand;
			// Each property is assigned once, through its private setter, inside the StoreFunction
			// call.
			this.StoreFunction(this.StudioMonitorSourceSelectInhibitFunction      = new ActivatorStack                                                   (  "PathLiveStudioMonitorSourceSelectInhibit", regularity, index, this.DeployDeployment, sourceSelectInhibitNames         ,                                               BoolValueEventArgs.False, this), null);
			this.StoreFunction(this.StudioMonitorApplyDefaultSourceSelectFunction = new ActivatorStack                                                   (   "PathLiveStudioMonitorApplyDefaultSourceSelect", regularity, index, this.DeployDeployment, applyDefaultSourceSelectNames   ,                                               BoolValueEventArgs.False, this), null);
			// The selector starts at monitor.LoadSolution, the same value passed as its minimum,
			// with monitor.ClearView as its maximum; for example, limits 1 and 8 give a default of
			// 1 and a range of 1 to 8.
			this.StoreFunction(this.StudioMonitorDefaultSourceSelectFunction      = new Template                                                (   "PathLiveStudioMonitorDefaultSourceSelect"     , regularity, index, this.DeployDeployment, defaultSourceSelectNames   ,                new RealValueEventArgs(monitor.LoadSolution), this, monitor.LoadSolution, monitor.ClearView), null);
			// The selector is handed to the studio monitor right after it is stored, before the
			// remaining functions exist.
			studioMonitor.FormatStream(this.StudioMonitorDefaultSourceSelectFunction);
			// Cut, dim and talkback inhibit use AddinQueue rather than ActivatorStack, yet
			// AddinSet reads DeployForm and containerInstance from them just as it does from the
			// flags above.
			this.StoreFunction(this.StudioMonitorCutFunction                      = new AddinQueue                                        (  "PathLiveStudioMonitorCut"                      , regularity, index, this.DeployDeployment, cutNames, BoolValueEventArgs.False, this), null);
			this.StoreFunction(this.StudioMonitorDimFunction                      = new AddinQueue                                        (  "PathLiveStudioMonitorDim"                      , regularity, index, this.DeployDeployment, dimNames   , BoolValueEventArgs.False, this), null);
			this.StoreFunction(this.StudioMonitorTbInhibitFunction                = new AddinQueue                                        (  "PathLiveStudioMonitorTbInhibit"                , regularity, index, this.DeployDeployment, tbInhibitNames , BoolValueEventArgs.False, this), null);
		}

		/// <summary>
		/// Read by AddinSet to set the monitor's source-select inhibit through PublishProcess.
		/// </summary>
		public ActivatorStack StudioMonitorSourceSelectInhibitFunction
		{
			get { return this.sourceSelectInhibitFunction; }
			private set { this.sourceSelectInhibitFunction = value; }
		}
		private ActivatorStack sourceSelectInhibitFunction;

		public ActivatorStack StudioMonitorApplyDefaultSourceSelectFunction
		{
			get { return this.applyDefaultSourceSelectFunction; }
			private set { this.applyDefaultSourceSelectFunction = value; }
		}
		private ActivatorStack applyDefaultSourceSelectFunction;

		/// <summary>
		/// Read by AddinSet through ChangeTextFile, the current integer value, when the
		/// apply-default flag turns true.
		/// </summary>
		public Template StudioMonitorDefaultSourceSelectFunction
		{
			get { return this.defaultSourceSelectFunction; }
			private set { this.defaultSourceSelectFunction = value; }
		}
		private Template defaultSourceSelectFunction;

		public AddinQueue StudioMonitorCutFunction
		{
			get { return this.cutFunction; }
			private set { this.cutFunction = value; }
		}
		private AddinQueue cutFunction;

		public AddinQueue StudioMonitorDimFunction
		{
			get { return this.dimFunction; }
			private set { this.dimFunction = value; }
		}
		private AddinQueue dimFunction;

		public AddinQueue StudioMonitorTbInhibitFunction
		{
			get { return this.tbInhibitFunction; }
			private set { this.tbInhibitFunction = value; }
		}
		private AddinQueue tbInhibitFunction;
	}
}
