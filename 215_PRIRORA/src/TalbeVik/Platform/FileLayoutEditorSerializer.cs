using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik.Platform
{
	/// <summary>
	/// Manages the physical drives and powered USB devices status as reported by the operating system
	/// </summary>
	/// <remarks>
	/// This implementation is provided for a local environment, but it is designed as an replaceable service provider.
	/// When implementing a remote service, be careful to ensure PRIRORA.TalbeVik.Platform.FileSystem.DriveInfo objects
	/// are serializable, where STS objects are not, and make all calls go through a remoting interface where appropriate.
	/// 
	/// Drive availability responses are cached in a class instance, So it is recommened to have a single instance of
	/// PRIRORA.TalbeVik.Platform.FileSystem.DriveManager across the application.
	/// 
	/// Also, invoking DriveManager.HandleChange to update the manager is essential for reacting to plugging and unplugging
	/// of removable drives (e.g. USB sticks).
	/// </remarks>
	internal class FileLayoutEditorSerializer
	{
		private const string parentUri = "SYS";
		private const string cancelAvailable = "HD";
		private const string containerDisposed = "DSK";

		private static readonly SeverityTraceSource sessionPosition = new SeverityTraceSource("CurrentDrives");

		private DriveInfo generatorInstance;
		private DriveInfo valuesPosition;
		private readonly Dictionary<string, DriveStatusInfo> uriCache = new Dictionary<string, DriveStatusInfo>();
		private readonly object queryHeader = new object();

		/// <summary>
		/// Initializes an instance of CurrentDrives that queries the local disk drives.
		/// </summary>
		public FileLayoutEditorSerializer()
		{
		}

		/// <summary>
		/// Gets the system path of the system boot disk, that is the first online 'C:' drive
		/// </summary>
		public string ConnectDatabase
		{
			// Throws NullReferenceException until OrderTreeNode has run successfully, because the
			// field is only set there.
			get { return generatorInstance.Name; }
		}

		/// <summary>
		/// Gets the system path of the application boot disk, that is typically the same as the SystemBootDiskPath property,
		/// unless running with secondary boot disk configurations (e.g. on an x-plex)
		/// </summary>
		public string CloseBookmark
		{
			// Same precondition as ConnectDatabase: valuesPosition is only set by OrderTreeNode.
			get { return valuesPosition.Name; }
		}

		/// <summary>
		/// Initializes the boot disk properties of this instance.
		/// </summary>
		public void OrderTreeNode()
		{
			DriveInfo[] allDrives = DriveInfo.GetDrives();
			// Only the exact root name "C:\" matches; if no such drive is listed, the method
			// traces a critical event and throws, leaving both boot-disk fields unset.
			int systemDriveIndex = Array.FindIndex(allDrives, parentUri => parentUri.Name == @"C:\");
			if (systemDriveIndex >= 0)
			{
				generatorInstance = allDrives[systemDriveIndex];

				if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Win64 && systemDriveIndex + 1 < allDrives.Length)
				{
					// on x-plex, boot disk is X:, so find the 'underlying' C: disk; 
					// D: WMIC instance of drive may not be present, so avoid using WMIC to find the underlying C: drive
					valuesPosition = allDrives[systemDriveIndex + 1];
				}
				else
				{
					valuesPosition = generatorInstance;
				}
			}
			else
			{
				sessionPosition.TraceEvent(TraceEventType.Critical, 0, "Cannot find the 'C:' disk drive!");
				throw new InvalidOperationException("Cannot find C: disk drive!");
			}
		}

		/// <summary>
		/// Resets the availability of known drives
		/// </summary>
		public void AllocateEditor()
		{
			// Marks every cached drive unavailable so that drives no longer returned by the next
			// query stay unavailable rather than keeping a stale true.
			lock (queryHeader)
			{
				foreach (var drive in uriCache)
				{
					drive.Value.IsAvailable = false;
				}
			}
		}

		/// <summary>
		/// Queries the local machine for a list of drives, updating the IsAvailable property of each drive accordingly.
		/// </summary>
		public void LoadAssistant()
		{
			// Runs outside the query lock, so another thread can briefly see every drive as
			// unavailable before the re-query below.
			AllocateEditor();

			lock (queryHeader)
			{
				foreach (DriveInfo driveInfo in DriveInfo.GetDrives())
				{
					QuoteResource(driveInfo);
				}
			}
		}

		/// <summary>
		/// Gets the friendly name of a drive given its name (e.g. C:, D:, etc)
		/// </summary>
		/// <param name="parentUri"></param>
		/// <returns></returns>
		public string SelectProject(string parentUri)
		{
			lock (queryHeader)
			{
				DriveStatusInfo context;
				// The lookup key is the first two characters of the path, so "D:\" and "D:" both
				// find the entry; a path shorter than two characters throws.
				if (uriCache.TryGetValue(AttachSolution(parentUri), out context))
					return context.UserName;
			}
			// Unknown drives get the generic label rather than null.
			return containerDisposed;
		}

		/// <summary>
		/// Gets a collection of drives that are currently available
		/// </summary>
		/// <returns></returns>
		public List<DriveStatusInfo> QuoteTreeNode()
		{
			lock (queryHeader)
			{
				// Re-checks every cached drive before filtering, so the result reflects readiness
				// now, not at the last LoadAssistant.
				uriCache.Values.ForEach(CloseActivator);
				return uriCache.Values.Where(parentUri => parentUri.IsAvailable).ToList();
			}
		}

		/// <summary>
		/// Updates the availability of the disk within the manager
		/// </summary>
		/// <param name="parentUri"></param>
		private void QuoteResource(DriveInfo parentUri)
		{
			try
			{
				if (sessionPosition.Switch.ShouldTrace(TraceEventType.Information))
				{
					sessionPosition.TraceEvent(TraceEventType.Information, 0, "UpdateDrive called with type={0} name={1} isready={2}", parentUri.DriveType, parentUri.Name, parentUri.IsReady);
				}

				string driveKey = AttachSolution(parentUri.Name);
				// Existing entries keep their label; only the DriveInfo and availability are
				// replaced, so a drive's label is stable across replugs.
				if (uriCache.ContainsKey(driveKey))
				{
					uriCache[driveKey].SystemDriveInfo = parentUri;
					uriCache[driveKey].IsAvailable = CheckWindow(parentUri);

					sessionPosition.TraceEvent(TraceEventType.Information, 0, "UpdateDrive updated {0} {1} {2}", uriCache[driveKey].SystemDriveInfo.Name,
						uriCache[driveKey].UserName, uriCache[driveKey].IsAvailable);
				}
				else
				{
					DriveStatusInfo contextMasking = new DriveStatusInfo(parentUri);
					// The label must be computed before the entry is added, because the index
					// counts entries of the same type already in the cache.
					contextMasking.UserName = CloseRegistry(parentUri);
					contextMasking.IsAvailable = CheckWindow(parentUri);
					uriCache[driveKey] = contextMasking;

					sessionPosition.TraceEvent(TraceEventType.Information, 0, "UpdateDrive added {0} {1}", contextMasking.SystemDriveInfo.Name, contextMasking.UserName);
				}
			}
			catch (Exception ex)
			{
				// Continue with other drives
				sessionPosition.TraceEvent(TraceEventType.Error, 0, "UpdateDrive threw {0}", ex);
			}
		}

		/// <summary>
		/// Gets the friendly name of a drive type
		/// </summary>
		/// <param name="parentUri"></param>
		/// <returns></returns>
		private string OrderAssistant(DriveType parentUri)
		{
			switch (parentUri)
			{
				case DriveType.Fixed:
					return cancelAvailable;

				case DriveType.Network:
					return "NET";

				case DriveType.Removable:
					return "USB";

				case DriveType.CDRom:
					return "CD";
			}

			return containerDisposed;
		}

		/// <summary>
		/// Derives a human friendly label for a drive based on the occurence of this type and position of this drive.
		/// </summary>
		/// <param name="parentUri"></param>
		/// <returns></returns>
		private string CloseRegistry(DriveInfo parentUri)
		{
			// One-based position among drives of this type seen so far, e.g. with two USB drives
			// already cached the next one is "USB3".
			int index = PublishConnection(parentUri.DriveType) + 1;

			if (parentUri.DriveType == DriveType.Fixed)
			{
				// On Win64 the system boot disk is always labelled "SYS", whatever its position.
				if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Win64 && parentUri.Name == ConnectDatabase)
				{
					// D: is very often incorrectly labelled "SYS" by WMI on XPlex, always use preferred name
					return FileLayoutEditorSerializer.parentUri;
				}

				// The application boot disk gets "HD" with no number; other fixed drives still
				// count it, so numbering may skip, e.g. "HD2".
				if (parentUri.Name == CloseBookmark)
				{
					return cancelAvailable;
				}

				return cancelAvailable + index;
			}

			return OrderAssistant(parentUri.DriveType) + index;
		}

		/// <summary>
		/// Counts the instances of a given drive type in the manager
		/// </summary>
		/// <param name="parentUri"></param>
		/// <returns></returns>
		private int PublishConnection(DriveType parentUri)
		{
			return uriCache.Values.Count(p => p.AddedDriveType == parentUri);
		}

		/// <summary>
		/// Determines if a drive can be considered as being available as a recording disk.
		/// </summary>
		/// <param name="parentUri"></param>
		/// <returns></returns>
		private bool CheckWindow(DriveInfo parentUri)
		{
			try
			{
				// any Removable drive is a candidate
				bool isAvailable = (parentUri.DriveType == DriveType.Removable);

				// any attached fixed drive which is not read-only (and writable) is a candidate
				bool isFixed;
				// On Win64 only the application boot disk qualifies among fixed drives; the
				// read-only attribute is not consulted.
				if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Win64)
				{
					// on x-plex the 'system' drive is D: which is not writable even though shadow copy drive C: is considered writable
					isFixed = (parentUri.DriveType == DriveType.Fixed) && (parentUri.Name == this.valuesPosition.Name);
				}
				else
				{
					isFixed = (parentUri.DriveType == DriveType.Fixed) && ((parentUri.RootDirectory.Attributes & FileAttributes.ReadOnly) == 0);
				}

				// any network drive is a candidate
				bool isNetwork = (parentUri.DriveType == DriveType.Network);

				// a candidate is considered available only when it is ready
				return (isAvailable || isFixed || isNetwork) && parentUri.IsReady;
			}
			catch (Exception)
			{
			}

			// Any exception, such as an unready drive's RootDirectory failing, is treated as not
			// available.
			return false;
		}

		/// <summary>
		/// Determines the key value of a drive label based on the path of a drive (e.g. gets "D:" from "D:\")
		/// </summary>
		/// <param name="parentUri"></param>
		/// <returns></returns>
		private string AttachSolution(string parentUri)
		{
			// Assumes a drive-letter path; "D:\" gives "D:".
			return parentUri.Substring(0, 2).ToUpperInvariant();
		}

		/// <summary>
		/// Refreshes the availability of a drive
		/// </summary>
		/// <param name="parentUri"></param>
		private void CloseActivator(DriveStatusInfo parentUri)
		{
			parentUri.IsAvailable = CheckWindow(parentUri.SystemDriveInfo);
		}
	}
}
