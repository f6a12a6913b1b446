/*
 * Exposes, per client session, remote operations on the global tag registry at
 * TextFileLoaderDriveConverter.Instance.DisableStream.GlobalTagsRegistry: create, delete, move to
 * a position and sort. Each operation names the thread for debugging, builds a description for its
 * Information and Warning traces, calls one registry method and maps the outcome to a bool.
 * Exceptions are logged as errors and end in false, and the debug name is cleared in finally on
 * every path.
 */
using System;
using System.ServiceModel;
using PRIRORA.SolraLor.Remote.Services;
using PRIRORA.UtilsLib;
using PRIRORA.RemotingFramework;
using PRIRORA.RemotingFramework.Services;
using PRIRORA.Severity;

namespace PRIRORA.SolraLor.NetworkClientServices
{
	/// <summary>
	/// Implements ITagFactoryService.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
	internal sealed class TagFactoryService : PRIRORA.NetworkUtils.Platform.KeepAliveService, PRIRORA.SolraLor.Remote.Tagging.ITagFactoryService
    {
        #region Constants
        // Interface version

        public const int InterfaceVersion = 1;

        #endregion

        #region Readonly fields
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("TagFactoryService", System.Diagnostics.SourceLevels.Information);
		#endregion

		#region Properties

		/// <summary>
		/// Read afresh on every access rather than cached, so each call works on whatever registry
		/// DisableStream holds at that moment.
		/// </summary>
		private PRIRORA.SolraLor.Tagging.GlobalTagsRegistry TagsRegistry
		{
			get { return TextFileLoaderDriveConverter.Instance.DisableStream.GlobalTagsRegistry; }
		}

		#endregion

		#region ITagFactoryService implementation

		/// <summary>
		/// Unlike the other members this is public rather than an explicit interface
		/// implementation, so it can also be called directly on the class.
		/// </summary>
		public int TagFactoryServiceVersion()
		{
			return InterfaceVersion;
		}

		bool PRIRORA.SolraLor.Remote.Tagging.ITagFactoryService.CreateGlobalTag(string tagName, bool topLevel)
		{
            try
            {
				ThreadManager.AddAndSetDebugName("TagFactoryService.CreateGlobalTag");
				// For tagName Alarm and topLevel true this gives: global tag "Alarm" (top level:
				// True), and the same text is reused in the failure warning.
				string description = string.Format("global tag \"{0}\" (top level: {1})", tagName, topLevel);

				TagFactoryService.Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Creating {0}.", description);
				// RegisterTag signals success with a non-null result; a null result is logged as a
				// warning and falls through to the final return false.
				if (TagsRegistry.RegisterTag(tagName, topLevel) != null)
				{
					return true;
				}
				else
				{
                    TagFactoryService.Log.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Failed to create {0}.", description);
				}
			}
            catch (Exception e)
			{
				TagFactoryService.Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("CreateGlobalTag: Encountered exception: {0}", e));
			}
            finally
            {
				ThreadManager.ClearDebugName();
            }

            return false;
		}

		bool PRIRORA.SolraLor.Remote.Tagging.ITagFactoryService.DeleteGlobalTag(string tagName)
		{
            try
            {
				ThreadManager.AddAndSetDebugName("TagFactoryService.DeleteGlobalTag");
				string description = string.Format("global tag \"{0}\".", tagName);

                Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Deleting {0}.", description);
				// DeregisterTag's result is passed through, with a false result logged as a
				// warning before the method falls through to return false.
				if (TagsRegistry.DeregisterTag(tagName))
				{
					return true;
				}
				else
				{
                    Log.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Failed to delete {0}.", description);
				}
			}
            catch (Exception e)
			{
                Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("DeleteGlobalTag: Encountered exception: {0}", e));
			}
            finally
            {
				ThreadManager.ClearDebugName();
            }

            return false;
		}

		bool PRIRORA.SolraLor.Remote.Tagging.ITagFactoryService.MoveGlobalTag(string tagName, int position)
		{
            try
            {
				ThreadManager.AddAndSetDebugName("TagFactoryService.MoveGlobalTag");
				string description = string.Format("global tag \"{0}\" to {1}.", tagName, position);

				TagFactoryService.Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Moving {0}.", description);
				// position is handed to ReorderTag without any check here, so any range rule
				// belongs to the registry, and its false result becomes a warning and false.
				if (TagsRegistry.ReorderTag(tagName, position))
				{
					return true;
				}
				else
				{
                    TagFactoryService.Log.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Failed to move {0}.", description);
				}
			}
            catch (Exception e)
			{
				TagFactoryService.Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("MoveGlobalTag: Encountered exception: {0}", e));
			}
            finally
            {
				ThreadManager.ClearDebugName();
            }

            return false;
		}

		bool PRIRORA.SolraLor.Remote.Tagging.ITagFactoryService.SortGlobalTags(bool primaryFlag, bool secondaryFlag)
		{
            try
            {
				ThreadManager.AddAndSetDebugName("TagFactoryService.SortGlobalTags");
				// SortTags returns nothing, so true means only that it finished without throwing;
				// both flags go through unchanged.
				TagsRegistry.SortTags(primaryFlag, secondaryFlag);
				return true;
			}
			catch (Exception e)
			{
				TagFactoryService.Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("SortGlobalTags: Encountered exception: {0}", e));
			}
            finally
            {
				ThreadManager.ClearDebugName();
            }

            return false;
		}

		#endregion

		#region Descriptor class

		/// <summary>
		/// The MEF export under IDescribesService pairs TagFactoryService with its
		/// ITagFactoryService contract for discovery.
		/// </summary>
		[System.ComponentModel.Composition.Export(typeof(IDescribesService))]
		private class Descriptor : ServiceDescriptor<TagFactoryService, PRIRORA.SolraLor.Remote.Tagging.ITagFactoryService> { }

		#endregion
	}
}
