/*
 * Wraps a trace source with per-category gating: a dictionary maps integer categories to
 * ComponentToken objects, and each trace method asks PopulateEditorMenu before emitting. Both
 * constructors register category 0, using a new PageInvoker when no token is passed. JoinMemory
 * adds tokens, and UpdateDirectory forwards to a registered token's AddOutline.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.Severity
{
	public class DiskStack : SeverityTraceSource
	{
		public DiskStack(string fileName, ComponentToken category = null) : base(fileName)
		{
			JoinMemory(0,category ?? new PageInvoker());
		}
		public DiskStack(string fileName, SourceLevels settings, ComponentToken category = null) : base(fileName, settings)
		{
			JoinMemory(0,category ?? new PageInvoker());
		}
		/// <summary>
		/// Indexer assignment replaces any token already held for the category instead of throwing,
		/// so registering category 0 again overrides the constructor's default.
		/// </summary>
		public void JoinMemory(int category, ComponentToken valueComment)
		{
			userDataMap[category] = valueComment;
		}
		public void UpdateDirectory(int category)
		{
			ComponentToken mcal;
			if (userDataMap.TryGetValue(category, out mcal))
			{
				mcal.AddOutline();
			}
		}
		/// <summary>
		/// Calls to these methods are dropped at compile time unless the caller defines TRACE.
		/// </summary>
		[Conditional("TRACE")]
		public void EnableDisk(TraceEventType eventType, int category)
		{
			if (PopulateEditorMenu(category))
			{
				TraceEvent(eventType, category);
			}
		}
		[Conditional("TRACE")]
		public void EnableDisk(TraceEventType eventType, int category, string format)
		{
			if (PopulateEditorMenu(category))
			{
				TraceEvent(eventType, category,format);
			}
		}
		[Conditional("TRACE")]
		public void EnableDisk(TraceEventType eventType, int category, string messageFormat, params object[] messageArgs)
		{
			if (PopulateEditorMenu(category))
			{
				TraceEvent(eventType, category,messageFormat,messageArgs);
			}
		}
		[Conditional("TRACE")]
		public void AddOutline(TraceEventType eventType, int category, object value)
		{
			if (PopulateEditorMenu(category))
			{
				TraceData(eventType,category,value);
			}
		}
		[Conditional("TRACE")]
		public void AddOutline(TraceEventType eventType, int category, params object[] value)
		{
			if (PopulateEditorMenu(category))
			{
				TraceData(eventType,category,value);
			}
		}
		/// <summary>
		/// These overloads gate on category 0, the one registered at construction.
		/// </summary>
		[Conditional("TRACE")]
		public void AddDockingPane(string format)
		{
			if (PopulateEditorMenu(0))
			{
				TraceInformation(format);
			}
		}
		[Conditional("TRACE")]
		public void AddDockingPane(string format, params object[] messageArgs)
		{
			if (PopulateEditorMenu(0))
			{
				TraceInformation(format,messageArgs);
			}
		}
		[Conditional("TRACE")]
		public void UpdateTreeNode(int categoryId, string relatedActivity, Guid transitionId)
		{
			if (PopulateEditorMenu(categoryId))
			{
				TraceTransfer(categoryId,relatedActivity,transitionId);
			}
		}
		private readonly Dictionary<int,ComponentToken> userDataMap = new Dictionary< int, ComponentToken >();
		/// <summary>
		/// True when the category has no token, so unknown categories emit; a registered token
		/// blocks output while its EnableDisk returns true.
		/// </summary>
		private bool PopulateEditorMenu(int category)
		{
			ComponentToken mcal;
			return !userDataMap.TryGetValue(category,out mcal) || !mcal.EnableDisk();
		}

	}
}
