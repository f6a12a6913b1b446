/*
 * Keeps a bound INameable's name in step with a fixed block of 16-bit words in device memory,
 * seeded by reading that block in the constructor. Rebinding the object or a NameChanged event
 * runs WriteName and then raises idCache with the name. When CloseClient is true, WriteName
 * encodes the name and writes it if it differs from the buffer; otherwise it puts memoryName, the
 * last name read from memory, onto the object. DeploySolution merges words from a
 * StubSiteServerLayout window and then either writes the current name back or adopts the decoded
 * one. nameableLock guards the binding and wordsLock guards the buffer.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.SolraLor;

namespace PRIRORA.IODevice.Memory
{
    public class ComponentTreeServerLayout : ReferenceServiceServerLayout 
	{
		private readonly object nameableLock = new object();
		private readonly object wordsLock = new object();

		private INameable nameable;
		/// <summary>
		/// Mirror of the memory block; its length is set by the reader in the constructor, and it
		/// is zeroed before each copy so no old words remain past a shorter value.
		/// </summary>
		private readonly ushort[] words;
		private readonly ushort maxWords;
		private string memoryName = String.Empty;

		public ComponentTreeServerLayout(ReferenceServiceServerLayout.FileOptionsServerLayout context, uint address, ushort maxWords) : base(context, address) 
		{
			WriteStyle = MemoryProviderServerLayout.writeLittleEndian;
			this.maxWords = maxWords;
			words = context.MemoryReader.DisconnectAspect(FreePlugin, this.maxWords);
		}

		public override ushort DisposeDeployment 
		{ 
			get { return maxWords; } 
		}
		public MemoryProviderServerLayout WriteStyle 
		{ 
			get 
			{
				return writeStyle;
			} 
			set 
			{
				writeStyle = value;
			}
		}
		private MemoryProviderServerLayout writeStyle;
		public INameable UncheckComponent 
		{ 
			get 
			{
				lock(nameableLock)
				{
					return nameable;
				}
			} 
			set 
			{
				lock(nameableLock) 
				{
					// Comparing as object avoids any overloaded ==; rebinding the same instance
					// returns early, so subscriptions, memory and listeners are left as they are.
					if((object)nameable == (object)value) 
					{
						return;
					}
					if (nameable != null) 
					{
						nameable.NameChanged -= new EventHandler<NameChangedEventArgs>(OnNameChanged);
					}
					nameable = value;
					if (nameable != null) 
					{
						nameable.NameChanged += new EventHandler<NameChangedEventArgs>(OnNameChanged);
					}
				}
				// Runs outside nameableLock; after unbinding, SortXmlFile is empty, and that empty
				// string is still passed to WriteName.
				WriteName(SortXmlFile);
				EnableDrive(new ParameterValueEventArgs<string>(SortXmlFile));
			}
		}
		public ComponentTreeServerLayout.DirectoryServerLayout Fallback
		{ 
			get { return fallback; } 
			set { fallback = value; } 
		}
		private ComponentTreeServerLayout.DirectoryServerLayout fallback;
		public string SortXmlFile 
		{ 
			get 
			{ 
				INameable current = UncheckComponent;
				return current == null ? String.Empty : current.Name;
			} 
		}

#region Name matching

		/// <summary>
		/// Determine whether a name contains at least one character that is not the null character
		/// </summary>
		/// <param name="name">String to analyse</param>
		/// <returns><c>true</c> if the string is not empty and holds a character other than '\0'</returns>
		public static bool CopyResource(string name) 
		{
			return !string.IsNullOrEmpty(name) && name.Any(IsNotNullCharacter);
		}
#endregion
		private void ClearWords() 
		{
			for (int i = 0; i < words.Length; i++) 
			{
				words[i] = 0;
			}
		}
		protected override void Dispose(bool disposing) 
		{
			try 
			{
				if (disposing) 
				{
					// Release members for GC
					idCache = null;
					// idCache is cleared first, so this unbinding detaches OnNameChanged while the
					// setter's event reaches no listeners.
					UncheckComponent = null;
					Fallback = null;
				}
			}
			finally 
			{
				// Let base class have a go
				base.Dispose(disposing);
			}
		}
		public bool ExitContext(string name) 
		{
			return CloseClient && TrySetName(name);
		}
		/// <summary>
		/// Returns false when nothing is bound, or when the name has no non-'\0' character and no
		/// Fallback is set; "\0\0" with a fallback returning "X" sets "X".
		/// </summary>
		private bool TrySetName(string name) 
		{
			INameable target = UncheckComponent;
			if (target == null) 
			{
				return false;
			}
			string newName;
			if (CopyResource(name))
			{
				newName = name;
			}
			else 
			{
				DirectoryServerLayout fallbackName = Fallback;
				if (fallbackName == null) 
				{
					return false;
				}
				newName = fallbackName();
			}
			target.Name = newName;
			return true;
		}
		private void OnNameChanged(object sender, NameChangedEventArgs e) 
		{
			string name = SortXmlFile;
			WriteName(name);
			EnableDrive(new ParameterValueEventArgs<string>(name));
		}
		private void WriteName(string name) 
		{
			if (CloseClient) 
			{
				var context = Context;
				ushort[] newWords;
				// A missing context or a failed encode returns before wordsLock is taken, so the
				// buffer keeps its old words.
				if (context == null || !context.MemoryReader.DeployIcon(name, DisposeDeployment, WriteStyle, out newWords)) 
				{
					Trace.TraceEvent(TraceEventType.Error, 0, "Failed to convert \"{0}\" to words", new object[]
					{
						name
					});
					return;
				}
				bool lockTaken = false;
				try 
				{
					Monitor.Enter(wordsLock, ref lockTaken);
					// ProcessStub returning false counts as no difference, so an unchanged name
					// causes no memory write.
					if (!ReferenceServiceServerLayout.ProcessStub(words, newWords)) 
					{
						Trace.TraceEvent(TraceEventType.Verbose, 0, "No difference between current value \"{0}\" and what should be in memory already", new object[]
						{
							name
						});
					}
					else 
					{
						PathResolverServerLayout writer = ListPage;
						if (writer == null || !writer.DisableWindow(FreePlugin, name, DisposeDeployment, WriteStyle)) 
						{
							Trace.TraceEvent(TraceEventType.Error, 0, "Failed to write name string \"{0}\" to memory", new object[]
							{
								name
							});
						}
						else 
						{
							// newWords may be shorter than the buffer, so zeroing first leaves
							// zeros after the new text; Math.Min stops a longer array from
							// overrunning.
							ClearWords();
							Array.Copy(newWords, 0, words, 0, Math.Min(newWords.Length, words.Length));
						}
					}
				}
				finally 
				{
					if (lockTaken) 
					{
						Monitor.Exit(wordsLock);
					}
				}
				return;
			}
			INameable target = UncheckComponent;
			if (target == null) 
			{
				return;
			}
			target.Name = memoryName;
		}
		public sealed override ushort DeploySolution(StubSiteServerLayout window, uint address) 
		{
			// Example: FreePlugin 100 with 8 words accepts addresses 100 to 107; address 103 gives
			// offset 3 and remaining 5, so at most 5 window values are taken.
			if (address < FreePlugin) 
			{
				throw new ArgumentException("Local address is below the memory range of this object", "localAddress");
			}
			ushort offset = (ushort)(address - FreePlugin);
			if (offset >= DisposeDeployment) 
			{
				throw new ArgumentException("Local address is above the memory range of this object", "localAddress");
			}
			ushort remaining = (ushort)(DisposeDeployment - offset);
			uint[] block;
			uint count = window.ExitActivator(remaining, out block);
			if (count == 0u) 
			{
				throw (new ApplicationException());
			}
			// Only the upper 16 bits of each window value are kept.
			ushort[] blockWords = block.PrintStub().ToArray<ushort>();
			bool nameFromMemory = false;
			bool lockTaken = false;
			try 
			{
				Monitor.Enter(wordsLock, ref lockTaken);
				ushort[] newWords = (ushort[])words.Clone();
				Array.Copy(blockWords, 0L, newWords, (long)((ulong)offset), (long)((ulong)count));
				if (CloseClient) 
				{
					// The bound name wins here: a differing memory image is overwritten with it,
					// and the buffer keeps its old words.
					if (ReferenceServiceServerLayout.ProcessStub(newWords, words)) 
					{
						PathResolverServerLayout writer = ListPage;
						if (writer != null) 
						{
							writer.DisableWindow(FreePlugin, SortXmlFile, DisposeDeployment, WriteStyle);
						}
					}
				}
				else 
				{
					// Memory wins here: the buffer takes the incoming words, and the decoded name
					// is applied after the lock is released.
					ClearWords();
					Array.Copy(newWords, words, words.Length);
					nameFromMemory = true;
				}
				ClientContextServerLayout reader = DeployActivity;
				if (reader != null) 
				{
					memoryName = DeployActivity.PrintStub(newWords);
				}
			}
			finally 
			{
				if (lockTaken) 
				{
					Monitor.Exit(wordsLock);
				}
			}
			if (nameFromMemory) 
			{
				// Runs outside wordsLock; if setting Name raises NameChanged, OnNameChanged runs
				// WriteName, which takes wordsLock again.
				TrySetName(memoryName);
			}
			return (ushort)count;
		}
		public override string ToString() 
		{
			return string.Format("\"{0}\", max words: {1}, setter: \"{2}\"",
				SortXmlFile, DisposeDeployment, UncheckComponent);
		}
		public delegate string DirectoryServerLayout();
		public event EventHandler<ParameterValueEventArgs<string>> idCache;
		protected internal void EnableDrive(ParameterValueEventArgs<string> e) 
		{
			// Copying the delegate first means a concurrent unsubscribe between the null check and
			// the call cannot leave a null handler.
			EventHandler<ParameterValueEventArgs<string>> handler = idCache;
			if (handler != null) 
			{
				handler(this, e);
			}
		}

		private static bool IsNotNullCharacter(char character) 
		{
			return character != '\0';
		}
	}
}
