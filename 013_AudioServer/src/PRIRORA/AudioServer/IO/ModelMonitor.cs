/*
 * Base for MEF-composed parts that reapply model-specific configuration. Once the imports are
 * satisfied, it subscribes to SystemModel.Instance.ModelChanged and then runs
 * UpdateConfigurationAccordingToModel right away. This means subclasses apply the current model
 * first and again after each change.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.AudioServer.IO
{
	/// <summary>
	/// Handles initialising and updating specific additions to the DM64 config file based on DM64 model.
	/// </summary>
	public abstract class ModelMonitor : IPartImportsSatisfiedNotification
	{
		[Import]
		private BulkIO.GenericControl.GlobalController.Importer globalControllers;

		protected abstract void UpdateConfigurationAccordingToModel();

		protected T GetGlobalIOController<T>() where T : GlobalController
		{
			// Returns the first imported controller of type T, or null if none matches.
			return globalControllers.Components.OfType<T>().FirstOrDefault();
		}

		void IPartImportsSatisfiedNotification.OnImportsSatisfied()
		{
			SystemModel.Instance.ModelChanged += OnModelChanged;
			UpdateConfigurationAccordingToModel();
		}

		private void OnModelChanged(object sender, System.EventArgs e)
		{
			UpdateConfigurationAccordingToModel();
		}
	}
}
