/*
 * A ReaderWriterLockSlim that records, under its own monitor, the names of the current readers,
 * writer and upgradeable reader. It logs to the console when acquiring any mode takes over one
 * second, along with who held the lock when the wait began. Each acquire method has a matching
 * release that clears the name before releasing. RemoveView and BatchBuildNetwork wrap read and
 * write acquisition in disposable scopes for using blocks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace PRIRORA.UtilsLib
{
	/// <summary>
	/// A Read/Write Lock for Linux and Windows
	/// </summary>
	public class TextFileLoader : ReaderWriterLockSlim
	{
		#region Fields

		private string writer;
		private string upgrader;
		private readonly object syncRoot = new object();
		/// <summary>
		/// A list, so the same name can be present several times; FormatFile removes only the first
		/// match.
		/// </summary>
		private readonly List<string> readers = new List<string>();

		#endregion

		#region Constructors

		public TextFileLoader(LockRecursionPolicy recursionPolicy)
			: base(recursionPolicy)
		{
		}

		#endregion

		#region Methods

		#region Public

		/// <summary>
		/// With reader "a" and no writer or upgrader, this yields Readers:[ "a" ] Writer:""
		/// Upgrader:"".
		/// </summary>
		public string ClearComponent()
		{
			StringBuilder e = new StringBuilder("Readers:[");

			lock (syncRoot)
			{
				e.Append(FormatReaders());
				e.Append("] Writer:\"");
				e.Append(writer);
				e.Append("\" Upgrader:\"");
				e.Append(upgrader);
				e.Append("\"");
			}

			return e.ToString();
		}

		#endregion

		#region Private

		private string FormatReaders()
		{
			StringBuilder e = new StringBuilder(" ");

			foreach (string i in readers)
				e.Append("\"").Append(i).Append("\" ");

			return e.ToString();
		}

		public void ViewAction(string name)
		{
			int wait = Environment.TickCount;
			string currentReaders;
			string currentWriter;
			string currentUpgrader;
			int miliseconds;

			// The snapshot is taken before blocking, so the log shows who the caller waited
			// behind. syncRoot is not held while waiting, so holders can still update their names
			// and release.
			lock (syncRoot)
			{
				currentReaders = FormatReaders();
				currentWriter = writer;
				currentUpgrader = upgrader;
			}

			this.EnterReadLock();

			lock (syncRoot)
			{
				readers.Add(name);
			}

			miliseconds = Environment.TickCount;

			// TickCount differences in int arithmetic stay correct across its wraparound in an
			// unchecked context; only waits over 1000 ms are logged.
			if ((miliseconds - wait) > 1000)
			{
				Console.WriteLine($"{name} took {miliseconds - wait} to enter read lock. (Readers:[{currentReaders}] Writer:\"{currentWriter}\", Upgrader:\"{currentUpgrader}\")");
			}
		}

		public void FormatFile(string name)
		{
			lock (syncRoot)
			{
				readers.Remove(name);
			}

			this.ExitReadLock();
		}

		public void ExitMethod(string name)
		{
			int wait = Environment.TickCount;
			string currentReaders;
			string currentWriter;
			string currentUpgrader;
			int miliseconds;

			lock (syncRoot)
			{
				currentReaders = FormatReaders();
				currentWriter = writer;
				currentUpgrader = upgrader;
			}

			this.EnterWriteLock();

			lock (syncRoot)
			{
				writer = name;
			}

			miliseconds = Environment.TickCount;

			if ((miliseconds - wait) > 1000)
			{
				Console.WriteLine($"{name} took {miliseconds - wait} to enter write lock. (Readers:[{currentReaders}] Writer:\"{currentWriter}\", Upgrader:\"{currentUpgrader}\")");
			}
		}

		public void SortForm(string name)
		{
			lock (syncRoot)
			{
				// Cleared before ExitWriteLock, so the next writer's name, set once it acquires
				// the lock, is not wiped by this call.
				writer = null;
			}

			this.ExitWriteLock();
		}

		public void SelectForm(string name)
		{
			int wait = Environment.TickCount;
			string currentReaders;
			string currentWriter;
			string currentUpgrader;
			int miliseconds;

			lock (syncRoot)
			{
				currentReaders = FormatReaders();
				currentWriter = writer;
				currentUpgrader = upgrader;
			}

			this.EnterUpgradeableReadLock();

			lock (syncRoot)
			{
				upgrader = name;
			}

			miliseconds = Environment.TickCount;

			if ((miliseconds - wait) > 1000)
			{
				Console.WriteLine($"{name} took {miliseconds - wait} to enter upgradeable read lock." +
					$"(Readers:[{currentReaders}] Writer:\"{currentWriter}\", Upgrader:\"{currentUpgrader}\")");
			}
		}

		public void ViewFunction(string name)
		{
			lock (syncRoot)
			{
				// Cleared before release, for the same reason as the writer name in SortForm.
				upgrader = null;
			}

			this.ExitUpgradeableReadLock();
		}

		#endregion

		#region Nested classes to support using statement
		public IDisposable RemoveView(string name)
		{
			return new ReadLockScope(this, name);
		}

		/// <summary>
		/// No lock recursion allowed (alias in on the base class) - enter that lock
		/// </summary>
		public IDisposable BatchBuildNetwork(string name)
		{
			return new WriteLockScope(this, name);
		}

		private sealed class ReadLockScope : IDisposable
		{
			private TextFileLoader owner;
			private readonly string name;

			public ReadLockScope(TextFileLoader owner, string name)
			{
				this.owner = owner;
				this.name = name;
				// Acquiring in the constructor means the lock is held from the scope's creation
				// until Dispose.
				this.owner.ViewAction(this.name);
			}

			public void Dispose()
			{
				// Nulling owner makes a second Dispose a no-op instead of a second release.
				if (owner != null)
				{
					owner.FormatFile(name);
					owner = null;
				}
			}
		}

		private sealed class WriteLockScope : IDisposable
		{
			private TextFileLoader owner;
			private readonly string name;

			public WriteLockScope(TextFileLoader owner, string name)
			{
				this.owner = owner;
				this.name = name;
				this.owner.ExitMethod(this.name);
			}

			public void Dispose()
			{
				if (owner != null)
				{
					owner.SortForm(name);
					owner = null;
				}
			}
		}

		#endregion

		#endregion
	}
}
