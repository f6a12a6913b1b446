/*
 * Owns the top-level ROUTER command level and registers it with the PathConverter singleton at
 * construction. It is exported as itself and as IProvidesCmdLevel, and other parts add their
 * command groups to the level exposed through CmdLevel.
 */
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor.Diagnostics;
using PRIRORA.UtilsLib;
using System.ComponentModel.Composition;

namespace PRIRORA.RoutingEngine
{
   [PartCreationPolicy(CreationPolicy.Shared)]
   [Export(typeof(IProvidesCmdLevel))]
   [Export]
   public sealed class PathInfoServerLayout : IProvidesCmdLevel
   {
      private readonly PartitionSerializer cmdLevel = new PartitionSerializer("ROUTER", "Routing engine commands");

      [ImportingConstructor]
      private PathInfoServerLayout()
      {
         // Registration happens once, when the shared part is first composed.
         Singleton<PathConverter>.Instance.AddAddin(cmdLevel);
      }

      public PartitionSerializer CmdLevel { get { return cmdLevel; } }
   }
}
