/*
 * Keeps a process-wide registry of MethodManagerRegistryTree objects keyed by name, reached
 * through the lazily created LoadControl instance. Every dictionary read and write happens under
 * one private lock, and the array properties return snapshots, so callers can enumerate them while
 * others add or remove. Adding an entry raises the childUrl event after the lock is released,
 * while removing one raises nothing.
 */
namespace SyncCard
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public sealed class ConditionTreeRegistryTree
	{
		private readonly object syncRoot = new object();

		/// <summary>
		/// Lazy&lt;T&gt; built with only a factory is thread-safe, so concurrent first calls to
		/// LoadControl all get the same instance.
		/// </summary>
		private readonly static Lazy<ConditionTreeRegistryTree> instance;

		private readonly Dictionary<string, MethodManagerRegistryTree> methods = new Dictionary<string, MethodManagerRegistryTree>();

		public event EventHandler<ConditionTreeRegistryTree.SolutionInvokerRegistryTree> childUrl;

		public static ConditionTreeRegistryTree LoadControl
		{
			get
			{
				return ConditionTreeRegistryTree.instance.Value;
			}
		}

		public MethodManagerRegistryTree[] NavigateSolution
		{
			get
			{
				lock (this.syncRoot)
				{
					// Only entries whose FreeGroupAndTestStream is true are included, whereas
					// QuoteOptions returns every entry.
					return this.methods.Values.Where<MethodManagerRegistryTree>(new Func<MethodManagerRegistryTree, bool>(ConditionTreeRegistryTree.IsEnabled)).ToArray<MethodManagerRegistryTree>();
				}
			}
		}

		public MethodManagerRegistryTree[] QuoteOptions
		{
			get
			{
				lock (this.syncRoot)
				{
					return this.methods.Values.ToArray<MethodManagerRegistryTree>();
				}
			}
		}

		static ConditionTreeRegistryTree()
		{
			ConditionTreeRegistryTree.instance = new Lazy<ConditionTreeRegistryTree>(() => new ConditionTreeRegistryTree());
		}

		private ConditionTreeRegistryTree()
		{
		}

		private static bool IsEnabled(MethodManagerRegistryTree method)
		{
			return method.FreeGroupAndTestStream;
		}

		internal bool DisconnectDialog(string name)
		{
			MethodManagerRegistryTree method;
			lock (this.syncRoot)
			{
				if (!this.methods.TryGetValue(name, out method))
				{
					return false;
				}
				this.methods.Remove(name);
			}
			return true;
		}

		internal MethodManagerRegistryTree SortForm(string name)
		{
			lock (this.syncRoot)
			{
				// Returns null for an unknown name instead of throwing.
				return (this.methods.ContainsKey(name) ? this.methods[name] : null);
			}
		}

		internal bool SplitStore(MethodManagerRegistryTree method)
		{
			lock (this.syncRoot)
			{
				// The key is the method's own FreeOptionsAndTestStream, so a second method with
				// the same key is rejected with false and raises no event.
				if (this.methods.ContainsKey(method.FreeOptionsAndTestStream))
				{
					return false;
				}
				this.methods.Add(method.FreeOptionsAndTestStream, method);
			}
			// Raised outside the lock, so handlers do not run while other threads are blocked on
			// syncRoot.
			this.OnMethodAdded(new ConditionTreeRegistryTree.SolutionInvokerRegistryTree(method));
			return true;
		}

		private void OnMethodAdded(ConditionTreeRegistryTree.SolutionInvokerRegistryTree args)
		{
			// Copying the delegate first means that a handler unsubscribing between the null check
			// and the call cannot cause a NullReferenceException.
			EventHandler<ConditionTreeRegistryTree.SolutionInvokerRegistryTree> eventHandler = this.childUrl;
			if (eventHandler != null)
			{
				eventHandler(this, args);
			}
		}

		public class SolutionInvokerRegistryTree : EventArgs
		{
			private readonly MethodManagerRegistryTree method;

			public MethodManagerRegistryTree TestStream
			{
				get
				{
					return this.method;
				}
			}

			public SolutionInvokerRegistryTree(MethodManagerRegistryTree method)
			{
				this.method = method;
			}
		}
	}
}
