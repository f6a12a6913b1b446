/*
 * A Surface-type StubInvoker that reports seven fixed names and, in SearchServer, builds a
 * FileQueue from the given WindowScope and a TemplateCollection on the connected assigner's
 * audio-server client.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;


namespace Project
{
    public class AssemblyEventArgs : StubInvoker
    {
        public AssemblyEventArgs() : base(ComponentType.Surface)
        {            
        }

        public override List<string> RebuildNode
        {
            // A fresh list is built on every read, so a caller may modify it without affecting
            // later reads.
            get { return new List<string> { "Misc", "Layers", "MasterSelectedPath", "MasterFaderPath", "FocusFaderPath", "MonitorMode", "FocusLockMode" }; }
        }
        public override void DetachMenu(WindowScope childHandler)
        {            
        }
        public override void SearchServer(WindowScope childHandler)
        {
		    PRIRORA.AssignerLib.AssignerClient userInformation = (PRIRORA.AssignerLib.Assigner.TheAssigner as PRIRORA.AssignerLib.ConnectedAssigner).ClientForAudioServer;

		    TemplateCollection client = new TemplateCollection(userInformation, default(PRIRORA.NetworkTypes.DirectData.DirectDataType), true);

		    new FileQueue(childHandler, client);
        }
    }
}
