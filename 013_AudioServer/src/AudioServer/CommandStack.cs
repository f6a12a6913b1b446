/*
 * A shared bootstrap component whose constructor does all the work when the part is composed. It
 * hands the imported ProjectItem to StreamLayout, then registers the item with the project client
 * using the custom memento scheme and LZ4 data-contract serialization of its memento type.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.AudioServer.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace AudioServer
{
	[Export(typeof(IServerBootstrapComponent))]
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class CommandStack : ServerBootstrapComponent
    {
		[ImportingConstructor]
		private CommandStack(ProjectItem projectItem, StreamLayout server)
		{
			// Handing the item over first lets StreamLayout.IsOnProjectLoadingThread include this
			// item's memento-applying thread.
			server.BuildAssistant(projectItem);
			Client projectClient = Singleton<Project>.Instance.Client;
			projectClient.AddProjectItem(projectItem, MementoSerializationScheme.CustomMemento, false);
			projectClient.AddDataContractLz4Serialization(projectItem, new List<System.Type> { projectItem.ProjectMementoType }, null);
		}
	}
}
