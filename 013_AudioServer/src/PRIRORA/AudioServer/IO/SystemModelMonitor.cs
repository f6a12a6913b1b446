/*
 * Base class for MEF parts that keep the IO configuration in line with the system model. Once
 * imports are satisfied, it subscribes to SystemModel.ModelChanged and at once runs the subclass's
 * UpdateConfigurationAccordingToModel. That method runs again on every later change.
 * GetGlobalIOController gives subclasses the first imported controller of a given type, or null.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
 
namespace PRIRORA.AudioServer.IO
{
	public abstract class SystemModelMonitor : IPartImportsSatisfiedNotification
	{
		[Import]
		GlobalController.Importer controllerImporter;
		protected abstract void UpdateConfigurationAccordingToModel();
 
		protected SystemModelMonitor()
		{
		}
 
		protected T GetGlobalIOController<T>() where T : GlobalController
		{
			return ((InitComponentImporter<GlobalController>)controllerImporter).Components.OfType<T>().FirstOrDefault();
		}
 
		#region IPartImportsSatisfiedNotification Members
 
		void IPartImportsSatisfiedNotification.OnImportsSatisfied()
		{
			Singleton<SystemModel>.Instance.ModelChanged += OnModelChanged;
			UpdateConfigurationAccordingToModel();
		}
 
		void OnModelChanged(object sender, EventArgs e)
		{
			UpdateConfigurationAccordingToModel();
		}
 
		#endregion
	}
}
