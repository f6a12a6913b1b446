/*
 * Provides remote create, delete, move and sort operations over the global tag registry held by
 * the shared network manager. Each call sets a thread debug name, logs the intended change,
 * delegates to GlobalTagsRegistry and maps the registry's answer to a Boolean, logging a warning
 * when it refuses. Exceptions are caught and logged so clients see false, and the debug name is
 * cleared in finally on every path. Calls depend on NetworkModel.Instance having been set during
 * bootstrap.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.ServiceModel;

using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.SolraLor.NetworkClientServices
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
	internal sealed class TagFactoryService : KeepAliveService, ITagFactoryService
	{
		public const Int32 Version = 1;

		readonly static SeverityTraceSource log = new SeverityTraceSource("TagFactoryService", SourceLevels.Information);

		GlobalTagsRegistry TagsRegistry => NetworkModel.Instance.Manager.GlobalTagsRegistry;

		public Int32 TagFactoryServiceVersion() => Version;

		Boolean ITagFactoryService.CreateGlobalTag(String tagName, Boolean topLevel)
		{
			try
			{
				ThreadManager.AddAndSetDebugName("TagFactoryService.CreateGlobalTag");

				String header = $"global tag \"{tagName}\" (top level: {topLevel})";

				log.TraceEvent(TraceEventType.Information, default, $"Creating {header}.");

				// RegisterTag signals failure by returning the default GlobalTag, so any other
				// returned tag counts as created. For a class type that default is null.
				if (TagsRegistry.RegisterTag(tagName, topLevel) != default(GlobalTag))
					return true;

				log.TraceEvent(TraceEventType.Warning, default, $"Failed to create {header}.");
			}
			catch (Exception e)
			{
				log.TraceEvent(TraceEventType.Error, default, $"{nameof(ITagFactoryService.CreateGlobalTag)}: Encountered exception: {e}");
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}

			// Reached after a refused registration or a caught exception, which clients cannot
			// tell apart.
			return false;
		}

		Boolean ITagFactoryService.DeleteGlobalTag(String tagName)
		{
			try
			{
				ThreadManager.AddAndSetDebugName("TagFactoryService.DeleteGlobalTag");

				String header = $"global tag \"{tagName}\".";

				log.TraceEvent(TraceEventType.Information, default, $"Deleting {header}.");

				if (TagsRegistry.DeregisterTag(tagName))
					return true;

				log.TraceEvent(TraceEventType.Warning, default, $"Failed to delete {header}.");
			}
			catch (Exception e)
			{
				log.TraceEvent(TraceEventType.Error, default, $"{nameof(ITagFactoryService.DeleteGlobalTag)}: Encountered exception: {e}");
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}

			return false;
		}

		Boolean ITagFactoryService.MoveGlobalTag(String tagName, Int32 position)
		{
			try
			{
				ThreadManager.AddAndSetDebugName("TagFactoryService.MoveGlobalTag");

				// The position is passed unchanged to ReorderTag, which decides whether it is
				// acceptable. A refused move returns false and logs a warning.
				String header = $"global tag \"{tagName}\" to {position}.";

				log.TraceEvent(TraceEventType.Information, default, $"Moving {header}.");

				if (TagsRegistry.ReorderTag(tagName, position))
					return true;

				log.TraceEvent(TraceEventType.Warning, default, $"Failed to move {header}.");
			}
			catch (Exception e)
			{
				log.TraceEvent(TraceEventType.Error, default, $"{nameof(ITagFactoryService.MoveGlobalTag)}: Encountered exception: {e}");
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}

			return false;
		}

		Boolean ITagFactoryService.SortGlobalTags(Boolean ascending, Boolean topLevelFirst)
		{
			try
			{
				ThreadManager.AddAndSetDebugName("TagFactoryService.SortGlobalTags");

				// SortTags returns nothing, so success here only means it did not throw.
				TagsRegistry.SortTags(ascending, topLevelFirst);

				return true;
			}
			catch (Exception e)
			{
				log.TraceEvent(TraceEventType.Error, default, $"{nameof(ITagFactoryService.SortGlobalTags)}: Encountered exception: {e}");
			}	
			finally
			{
				ThreadManager.ClearDebugName();
			}

			return false;
		}


		[Export(typeof(IDescribesService))]
		class TagFactoryServiceDescriptor : ServiceDescriptor<TagFactoryService, ITagFactoryService>
		{ }
	}
}
