/*
 * Assertion helpers that report failures instead of throwing them: the message and current stack
 * trace go to a TraceSource when one is set, and to the Console otherwise. It also holds
 * null-checked wrappers over Enumerable.All and Enumerable.Any.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.UtilsLib
{
	public static class DirectoryLayout
	{
		private static TraceSource _traceSource = null;

		/// <summary>
		/// A second call reports an assertion failure, yet it still replaces the stored source.
		/// </summary>
		public static void RemovePlugin(TraceSource traceSource)
		{
			CloneServer(_traceSource == null, "Assert TraceSource already set.");
			DirectoryLayout._traceSource = traceSource;
		}

		/// <summary>
		/// Calls to these overloads are removed unless DEBUG is defined in the caller's build,
		/// whereas CloneServer always runs.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		public static void PublishServer(bool condition)
		{
			CloneServer(condition);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void PublishServer(bool condition, string detailMessage)
		{
			CloneServer(condition, detailMessage);
		}

		public static void CloneServer(bool condition)
		{
			CloneServer(condition, null);
		}

		public static void CloneServer(bool condition, string detailMessage)
		{
			bool hasMessage = !String.IsNullOrEmpty(detailMessage);

			// A failed condition never throws; the caller carries on after the message is written.
			if (!condition)
			{
				string message = "Assert failure";
				if (hasMessage)
				{
					message += ": " + detailMessage;
				}
				message += Environment.NewLine + Environment.StackTrace;

				if (_traceSource != null)
				{
					_traceSource.TraceEvent(TraceEventType.Error, 0, message);
				}
				else
				{
					Console.WriteLine(message);
				}
			}
		}

		public static bool ProcessToolbar<T>(System.Collections.Generic.IEnumerable<T> e, Func<T, bool> predicate)
		{
			if (e == null)
			{
				throw new ArgumentNullException("enumerable");
			}
			if (predicate == null)
			{
				throw new ArgumentNullException("predicate");
			}
			// All returns true for an empty sequence, while the Any-based methods below return
			// false for one.
			return Enumerable.All(e, predicate);
		}

		public static bool ViewTeltanex<T>(System.Collections.Generic.IEnumerable<T> e, Func<T, bool> predicate)
		{
			if (e == null)
			{
				throw new ArgumentNullException("enumerable");
			}
			if (predicate == null)
			{
				throw new ArgumentNullException("predicate");
			}
			return Enumerable.Any(e, predicate);
		}

		public static bool BuildQueue<T>(System.Collections.Generic.IEnumerable<T> e)
		{
			if (e == null)
			{
				throw new ArgumentNullException("enumerable");
			}
			// Returns true as soon as the first element is found, without enumerating the rest.
			return Enumerable.Any(e);
		}
	}
}
