/*
 * MEF creates this bootstrap part once to wire the imported ProjectItem into the server. It first
 * hands the item to AssemblyTree so that project-loading queries consult it. It then adds the item
 * to the project client with DataContractLz4 serialization, without the false flag's option. Last,
 * it registers the item's ProjectMementoType with that serializer, passing null for the remaining
 * argument.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.AudioServer.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
 
namespace AudioServer
{
	[Export]
	[Export(typeof(IServerBootstrapComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	[SuppressMessage("Microsoft.Usage", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "This class is constructed by MEF")]
	sealed class ProcessSet : ServerBootstrapComponent
	{
		[ImportingConstructor]
		ProcessSet(ProjectItem projectItem, AssemblyTree threadContextProvider)
		{
			threadContextProvider.CheckComponent(projectItem);
 
			Client client = Singleton<Project>.Instance.Client;
 
			client.AddProjectItem(projectItem, MementoSerializationScheme.DataContractLz4, false);
			client.AddDataContractLz4Serialization(projectItem, new List<Type> { projectItem.ProjectMementoType }, null);
		}
	}
}
