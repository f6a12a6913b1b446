/*
 * Server bootstrap part that creates the browsing object and rebuilds it whenever the configured
 * interfaces change. The first build runs once the composition container has satisfied the
 * imports, and each ConfiguredInterfacesChanged from the imported provider runs the same build
 * method. A build stops any previous instance, calls NavigateCondition on every environment, calls
 * ListBuilder on every environment, then creates a new instance and calls AddMenu on it.
 * DeleteFunctionAndDisconnectNetwork does only the stop-and-release part.
 */
namespace PRIRORA.TempestDante
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using System.Linq;
	using PRIRORA.TempestDante;
	using PRIRORA.TempestDante.NetworkConfig;
	using PRIRORA.UtilsLib.Composition;

	/// <summary>
	/// Divide-and-conquer teclet
	/// </summary>
	[Export(typeof(IServerBootstrapComponent))]
	// ReSharper disable once UnusedMember.Global
	internal sealed class TextFileLoaderConditionInfo : IPartImportsSatisfiedNotification, IServerBootstrapComponent
	{
		#region Constructor
		[ImportingConstructor]
		private TextFileLoaderConditionInfo([ImportMany] IEnumerable<TempestDanteEnvironment> wrapperSet, ActivatorLoaderConditionInfo currentNameAndoptionsCollection, IProvidesConfiguredInterfaces path)
		{
			this.currentNameAndoptionsCollection = currentNameAndoptionsCollection;
			pathSetAndoptionsCollection = path;
			// The imported environments are copied into an array once, so every build and release
			// works on the same fixed set.
			userDataInitializedAndoptionsCollection = wrapperSet.ToArray();

			// Subscribed in the constructor, so a change raised before OnImportsSatisfied also
			// leads to a build.
			path.ConfiguredInterfacesChanged += RebuildAssistantAndDisconnectNetwork;
		}
		#endregion

		#region IPartImportsSatisfiedNotification Members
		void IPartImportsSatisfiedNotification.OnImportsSatisfied()
		{
			LoadPartitionAndDisconnectNetwork();
		}
		#endregion

		#region RebuildAssistantAndDisconnectNetwork()
		private void RebuildAssistantAndDisconnectNetwork(object wrapperSet, EventArgs userDataInitializedAndoptionsCollection)
		{
			LoadPartitionAndDisconnectNetwork();
		}
		#endregion

		#region LoadPartitionAndDisconnectNetwork()
		private void LoadPartitionAndDisconnectNetwork()
		{
			if (pathSetAndoptionsCollection.IsStillWaitingForSpecification())
			{
				//	Check again later, when we've been notified of a specification provided
				return;
			}


			// The environments run ListBuilder before the browsing object is rebuilt on each
			// change. A previous instance is stopped with CloseAspect and its environments released
			// first.
			if (childCaptionAndoptionsCollection != null)
			{
				childCaptionAndoptionsCollection.CloseAspect();
				DisconnectResourceAndDisconnectNetwork();
			}
			AllocateTemplateAndDisconnectNetwork();
			// Each call replaces the previous instance; a null result means nothing is started.
			childCaptionAndoptionsCollection = DockingPaneEventArgsConditionInfo.ListPane(currentNameAndoptionsCollection, pathSetAndoptionsCollection, userDataInitializedAndoptionsCollection);

			// AddMenu is called only on a newly created instance; a null result leaves the field
			// null, so the next build skips the stop-and-release step.
			childCaptionAndoptionsCollection?.AddMenu();
		}
		#endregion

		#region DeleteFunctionAndDisconnectNetwork()
		public void DeleteFunctionAndDisconnectNetwork()
		{
			// Environments are released even when no instance exists.
			childCaptionAndoptionsCollection?.CloseAspect();
			DisconnectResourceAndDisconnectNetwork();
		}
		#endregion

		#region AllocateTemplateAndDisconnectNetwork()
		private void AllocateTemplateAndDisconnectNetwork()
		{
			foreach (var environment in userDataInitializedAndoptionsCollection)
			{
				environment.ListBuilder();
			}
		}
		#endregion

		#region DisconnectResourceAndDisconnectNetwork()
		private void DisconnectResourceAndDisconnectNetwork()
		{
			foreach (var environment in userDataInitializedAndoptionsCollection)
			{
				environment.NavigateCondition();
			}
		}
		#endregion


		private readonly ActivatorLoaderConditionInfo currentNameAndoptionsCollection;
		private readonly IProvidesConfiguredInterfaces pathSetAndoptionsCollection;
		private readonly TempestDanteEnvironment[] userDataInitializedAndoptionsCollection;
		private DockingPaneEventArgsConditionInfo childCaptionAndoptionsCollection;
	}
}
