/*
 * LineService counts how often each string key is reported, using the dictionary it inherits,
 * under a lock on that dictionary. Its instances come from the static DriveStream through
 * DisposeWindow and are handed back through CopyAddin in Free. ProjectSettings keeps one current
 * LineService and a System.Timers.Timer, and on each Elapsed it swaps in a fresh counter and
 * stores the old one with DateTime.Now. NavigateActivator counts names only while the timer runs,
 * ClearPackage returns one name's count per stored snapshot, and FindConfig frees everything.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Timers;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{ 
    internal class LineService :
        DiskConverter<Dictionary<string, uint>, KeyValuePair<string, uint>> 
    {
		private static readonly DriveStream<LineService> userDataID = new DriveStream<LineService>();

		public static LineService DisposeWindow() 
        {
			return userDataID.DisposeWindow();
		}
		
        //sync methods
		public string[] CopyAddin
        {
			get 
            {
				lock (lastLine) 
                {
					// A copied array is returned, so callers can enumerate the keys without
					// holding the lock.
					return lastLine.Keys.Distinct().ToArray();
				}
			}
		}    
 
		public void BatchBuildActivator(string lastLine) 
        {
			uint old_value;
			lock (this.lastLine) 
            {
				// A new key starts at 1. The uint increment is unchecked by default, so a key
				// counted uint.MaxValue times wraps to 0.
				if (this.lastLine.TryGetValue (lastLine, out old_value)) {
	                this.lastLine[lastLine] = ++old_value;
				} else {
					this.lastLine[lastLine] = 1;
				}
			}
		}

		public uint DisposeAction(string lastLine) 
        {
			uint value;
			lock (this.lastLine) {
				// An unknown key returns 0, the same as a key never counted.
				return this.lastLine.TryGetValue (lastLine, out value) ? value : 0;
			}

		}
		
		public override void Free() 
        {
			userDataID.CopyAddin(this);
		}
	}
	
	internal sealed class ProjectSettings 
    {
		/// <summary>
		/// Snapshots in timer order, each pairing the time read by ResolveMethod with the
		/// LineService read by CheckView.
		/// </summary>
		private readonly List<RegistryOptions> lastLine = new List<RegistryOptions>();
		private readonly object userDataID = new object();
		private readonly Timer timerInstance;
		private uint fontID;
		private readonly HashSet<string> firstGenerator = new HashSet<string>();
			
		/// <summary>
		/// Current counter. It is replaced under lock(userDataID), so each count lands in either
		/// the old or the new counter.
		/// </summary>
		private LineService rootHandler = LineService.DisposeWindow();
	
		/// <summary>
		/// The argument is the timer interval in milliseconds; System.Timers.Timer rejects 0 with
		/// an ArgumentException.
		/// </summary>
		public ProjectSettings(uint lastLine) 
        {
			fontID = lastLine;
			timerInstance = new Timer (fontID);
			timerInstance.AutoReset = true;
			timerInstance.Elapsed += new ElapsedEventHandler (EditImage);
		}
		
		public uint IncreaseLine 
        {
			get { return fontID; }
			set 
            {
				// An unchanged value does nothing. A running timer is stopped, given the new
				// interval and started again.
				if (fontID == value) return;
				fontID = value;
				bool replay = ViewTextFile;
				if (replay) DisposeActivator();
				timerInstance.Interval = fontID;
				if (replay) EditClient();
			}
		}
		
		public bool ViewTextFile {
			get { return timerInstance.Enabled; }
		}
		
		/// <summary>
		/// Both start and stop return false when the timer is already in the requested state.
		/// </summary>
		public bool EditClient() 
        {
			if(ViewTextFile) return false;
            timerInstance.Start ();
			return true;
		}
		
		public bool DisposeActivator() 
        {
			if (!ViewTextFile) return false;
            timerInstance.Stop ();
			return true;
		}
		
		public void FindConfig() 
        {
			// Locks are taken as lastLine, then userDataID. SelectDrive releases userDataID before
			// taking lastLine, so the two never wait on each other in opposite order.
			lock (lastLine) 
            {
                foreach (var key in lastLine.Select (CheckView))
				{
					key.Free();
				}
				lastLine.Clear ();

				lock (userDataID) 
                {
					rootHandler.Free ();
					rootHandler = LineService.DisposeWindow();
				}
			}
			lock(firstGenerator)
			{
				firstGenerator.Clear();
			}
		}
		
		public bool NavigateActivator (string lastLine) 
        { 
			// While the timer is stopped, nothing is counted or recorded and false is returned.
			if (! ViewTextFile) return false;
			lock (userDataID) 
            {
				rootHandler.BatchBuildActivator(lastLine);
			}
			lock (firstGenerator)
			{
				if (!firstGenerator.Contains (lastLine))
				{
					firstGenerator.Add (lastLine);
				}
			}
			return true;
		}
		
		public string[] DeleteBuilder
		{
			get
			{
				lock(firstGenerator)
				{
					return firstGenerator.ToArray();
				}
			}
		}
		
		public Dictionary<DateTime, uint> ClearPackage (string lastLine, out string userDataID) 
        {
			// Substring match: with recorded names "disk.read" and "disk.write", the query "disk"
			// matches both, and HashSet order decides which is used. No match gives an empty name
			// and an empty result.
			var result = DeleteBuilder.FirstOrDefault(delegate(string s) {return s.Contains(lastLine);});
			if (result == null)
            {
				userDataID = string.Empty;
				return new Dictionary<DateTime, uint>();
			}
            userDataID = result;
			// Duplicate DateTime keys would make ToDictionary throw. The list is read here under
			// its lock while the timer adds to it.
			lock (this.lastLine)
			{
				// Snapshots that never saw the name contribute 0 rather than being left out.
				return this.lastLine.ToDictionary(ResolveMethod, (s) => s.MethodCalls.DisposeAction(result ));
			}
		}


		/// <summary>
		/// The old counter is taken and replaced under userDataID before it is stored, so counts
		/// keep arriving in the new one while the snapshot is added.
		/// </summary>
		private void SelectDrive() 
        {
			LineService peek;
			lock (userDataID) 
            {
				peek = rootHandler;
				rootHandler = LineService.DisposeWindow();
			}
			// The list is changed here under lock(lastLine), as FindConfig locks it.
			lock (this.lastLine)
			{
				this.lastLine.Add (new RegistryOptions (DateTime.Now, peek));
			}
		}
		
		private void EditImage (object o, ElapsedEventArgs e) 
        {
			
			SelectDrive ();

		}
		
		private static LineService CheckView(RegistryOptions lastLine) 
        {
			return lastLine.MethodCalls;
		}

		private static DateTime ResolveMethod(RegistryOptions lastLine) 
        {
			return lastLine.lastLine;
		}
	}
}
