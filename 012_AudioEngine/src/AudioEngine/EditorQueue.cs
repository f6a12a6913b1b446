/*
 * Pairs a ContextResolver and a NodeQueue built from the same prefix and display name, forwarding
 * a hardware variant to both through ChangeMenuItem and resetting both through JoinSolution,
 * always resolver first.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;

namespace AudioEngine
{
    internal class EditorQueue
    {
		private readonly ContextResolver versionListFunction;

		private readonly NodeQueue updateFunction;

		/// <summary>
		/// Both members are readonly and set here, so later calls never see them unset.
		/// </summary>
		public EditorQueue( string prefix, string displayName )
		{
			this.versionListFunction = new ContextResolver( prefix, displayName );

			this.updateFunction = new NodeQueue( prefix, displayName );
		}

		private ContextResolver VersionListFunc
		{
			get { return versionListFunction; }
		}

		private NodeQueue UpdateFunc
		{
			get { return updateFunction; }
		}

		public void ChangeMemory( DspSoundCardHardwareVariant hardwareVariant )
		{
			VersionListFunc.ChangeMenuItem( hardwareVariant );

			UpdateFunc.ChangeMenuItem( hardwareVariant );
		}

		public void RebuildPath()
		{
			VersionListFunc.JoinSolution();

			UpdateFunc.JoinSolution();
		}
	}
}
