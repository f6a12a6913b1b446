/*
 * Holds a list of parameter records of a length set at construction, plus a few global settings,
 * and forwards every change to base-class send methods while holding the lock on categoryID. The
 * constructor creates parentVersion ContextList records and keeps twelve ToolbarScope id pairs.
 * Where a setter exists, the second component of a pair goes with that setter's update call, and
 * the first component goes with the matching AddView entry. DisposeSymbol resets the globals and
 * each record, HideNetwork writes all values into a ConfigQueue in a fixed order, and AddView
 * reports them one at a time until a call returns false. LineOptions fixes six records and one set
 * of ids.
 */
using System;
using System.Collections.Generic;

namespace AudioEngine
{
	public abstract class OutlineSet : NodeService, MenuItemAttribute
	{
		/// <summary>
		/// Field initializers run before the base constructor, so uriEnabled already exists here.
		/// parentVersion fixes how many ContextList entries the object ever has, because no other
		/// member of this class adds or removes them; zero or a negative count leaves the list
		/// empty. The third pair, queryCache, also passes its second component to the base
		/// constructor.
		/// </summary>
		protected OutlineSet(BuilderOptions urlList, int cancelInitialized, int parentVersion, int childUrl,
			int userDataID, ToolbarScope categoryID, ToolbarScope keywordsCount, ToolbarScope queryCache,
			ToolbarScope containerCollection, ToolbarScope categoryEnabled, ToolbarScope lineList, ToolbarScope namesLength,
			ToolbarScope userDataInitialized, ToolbarScope variableCollection, ToolbarScope userDataCollection,
			ToolbarScope rootValues, ToolbarScope keywordsPosition)
			: base(urlList, cancelInitialized, queryCache.cancelInitialized, childUrl)
		{
			for (int i = 0; i < parentVersion; i++)
			{
				this.uriEnabled.Add(new ContextList());
			}

			// Used as the first argument to ConfigQueue.UnregisterEditor in HideNetwork.
			this.uriToken = userDataID;

			this.syncObjectAvailable = categoryID;
			this.variableDisposed = keywordsCount;
			this.optionsPosition = queryCache;
			this.currentNode = containerCollection;
			this.windowInitialized = categoryEnabled;
			this.nextCategory = lineList;
			this.rootGenerator = namesLength;
			this.firstTimer = userDataInitialized;
			this.firstMessage = variableCollection;
			this.syncObjectHeader = userDataCollection;
			this.parentColor = rootValues;
			this.keywordsDisposed = keywordsPosition;

			// Runs only after every field above is set and the list is filled. DisposeSymbol is
			// sealed here, so no subclass override can run before that subclass's own constructor.
			this.DisposeSymbol();
		}

		/// <summary>
		/// Resets the three global values and then calls NavigateSolution on every ContextList
		/// entry through IncreaseAssembly.
		/// </summary>
		public override sealed void DisposeSymbol()
		{
			this.containerCollection = false;
			this.windowToken = 0.0;
			this.childGenerator = 0.0f;
			this.userDataInitialized = MemoryCollection.cancelInitialized;

			// The delegate is kept in a static field, so later resets on any instance reuse one
			// Action instead of allocating a new one on each call.
			if (namesLength == null)
			{
				namesLength = new Action<ContextList>(IncreaseAssembly);
			}

			this.uriEnabled.ForEach(namesLength);
		}

		/// <summary>
		/// Values go to activator in a fixed sequence: the globals first, then each entry in list
		/// order. The overload follows the value's type: doubles go to ExtractBuilder, floats to
		/// CheckMenuItem, ints to DisconnectDialog and bools to QuoteOptions.
		/// </summary>
		public override void HideNetwork(BuilderOptions urlList)
		{
			lock (this.categoryID)
			{
				ConfigQueue activator = ConfigQueue.UnregisterEditor(this.uriToken, 512);

				activator.DisconnectDialog(this.SaveDialog);
				activator.DisconnectDialog(this.userDataInitialized);
				activator.QuoteOptions(this.userDataID);
				activator.QuoteOptions(this.containerCollection);
				activator.ExtractBuilder(this.windowToken);
				activator.CheckMenuItem(this.childGenerator);

				// Each entry adds its fields in the order shown. The number of values it adds
				// depends on the length of its categoryID array, so the total is not a fixed
				// count.
				foreach (ContextList id in uriEnabled)
				{
					activator.ExtractBuilder(id.urlList);
					activator.ExtractBuilder(id.cancelInitialized);
					activator.ExtractBuilder(id.parentVersion);
					activator.DisconnectDialog(id.childUrl);
					activator.CheckMenuItem(id.userDataID);

					foreach (float controlList in id.categoryID)
					{
						activator.CheckMenuItem(controlList);
					}

					activator.CheckMenuItem(id.keywordsCount);
					activator.ExtractBuilder(id.queryCache);
				}

				urlList.DeleteToolbox(activator, false);
			}
		}

		/// <summary>
		/// Each setter below stores the value and forwards it inside the same lock, together with
		/// the second component of its ToolbarScope. HideNetwork and AddView later read that stored
		/// copy.
		/// </summary>
		public bool FindToolbar
		{
			set
			{
				lock (this.categoryID)
				{
					this.containerCollection = value;
					this.DisposeToolbar(this.variableDisposed.cancelInitialized, this.containerCollection);
				}
			}
		}

		public double GenerateOutline
		{
			set
			{
				lock (this.categoryID)
				{
					this.windowToken = value;
					this.BuildComponent(this.currentNode.cancelInitialized, this.windowToken);
				}
			}
		}

		public double EditAssembly
		{
			set
			{
				lock (this.categoryID)
				{
					// Narrows the double to float, so the value that is forwarded and later
					// reported is the rounded float, not the value passed in.
					this.childGenerator = (float)value;
					this.ReplaceRegistry(this.windowInitialized.cancelInitialized, this.childGenerator);
				}
			}
		}

		/// <summary>
		/// urlList indexes uriEnabled. Any value outside 0 to ConnectToolbar minus one makes the
		/// List indexer throw before anything is stored or sent.
		/// </summary>
		public void GenerateDisk(int urlList, double cancelInitialized)
		{
			lock (this.categoryID)
			{
				this.uriEnabled[urlList].urlList = cancelInitialized;
				this.UncheckForm(this.nextCategory.cancelInitialized, urlList, this.uriEnabled[urlList].urlList);
			}
		}

		public void HideTreeNode(int urlList, double cancelInitialized)
		{
			lock (this.categoryID)
			{
				this.uriEnabled[urlList].cancelInitialized = cancelInitialized;
				this.UncheckForm(this.syncObjectHeader.cancelInitialized, urlList,
					this.uriEnabled[urlList].cancelInitialized);
			}
		}

		public void ShowStream(int urlList, double cancelInitialized)
		{
			lock (this.categoryID)
			{
				this.uriEnabled[urlList].parentVersion = cancelInitialized;
				this.UncheckForm(this.rootGenerator.cancelInitialized, urlList,
					this.uriEnabled[urlList].parentVersion);
			}
		}

		public void EnablePath(int urlList, float cancelInitialized)
		{
			lock (this.categoryID)
			{
				// For values at or above zero this rounds half up: 2.4 becomes 2.9 and truncates
				// to 2, while 2.5 becomes 3.0 and gives 3.
				this.uriEnabled[urlList].childUrl = (int)(cancelInitialized + 0.5f);
				this.DeployProcess(this.firstTimer.cancelInitialized, urlList,
					this.uriEnabled[urlList].childUrl);
			}
		}

		/// <summary>
		/// parentVersion is copied element by element into the entry's existing categoryID array. A
		/// longer input throws IndexOutOfRangeException after the earlier elements are already
		/// written, and a shorter one leaves the tail unchanged. The scalar and the array are then
		/// joined by QuoteSolution and sent as one vector.
		/// </summary>
		public void AllocateNetwork(int urlList, double cancelInitialized, double[] parentVersion)
		{
			lock (this.categoryID)
			{
				this.uriEnabled[urlList].userDataID = (float)cancelInitialized;

				for (int i = 0; i < parentVersion.Length; i++)
				{
					this.uriEnabled[urlList].categoryID[i] = (float)parentVersion[i];
				}

				float[] filterCoeffs = this.QuoteSolution(urlList);

				this.SelectCondition(this.firstMessage.cancelInitialized, urlList, filterCoeffs);
			}
		}

		public void SelectStream(int urlList, double cancelInitialized)
		{
			lock (this.categoryID)
			{
				this.uriEnabled[urlList].keywordsCount = (float)cancelInitialized;
				this.UncheckDrive(this.parentColor.cancelInitialized, urlList,
					this.uriEnabled[urlList].keywordsCount);
			}
		}

		public void AllocateVector(int urlList, double cancelInitialized)
		{
			lock (this.categoryID)
			{
				this.uriEnabled[urlList].queryCache = cancelInitialized;
				this.UncheckForm(this.keywordsDisposed.cancelInitialized, urlList,
					this.uriEnabled[urlList].queryCache);
			}
		}

		/// <summary>
		/// The &amp;&amp; chain skips every call after the first one that returns false, and the
		/// method then returns false. Each call uses the first component of its ToolbarScope.
		/// Inside the loop, the entry index is passed as both index arguments.
		/// </summary>
		public override bool AddView(EditorConverter urlList)
		{
			bool ok = this.CopyFunction(urlList, this.optionsPosition.urlList,
				"multi-tap delay inputRoute", this.userDataInitialized);
			ok = ok && this.DisableAddin(urlList, this.syncObjectAvailable.urlList, "multi-tap delay used",
				     this.userDataID);
			ok = ok && this.DisableAddin(urlList, this.variableDisposed.urlList, "multi-tap delay inState",
				     this.containerCollection);
			ok = ok && this.AddAssistant(urlList, this.currentNode.urlList, "multi-tap delay mix", this.windowToken);
			ok = ok && this.QuoteStub(urlList, this.windowInitialized.urlList, "multi-tap delay dezip coeff",
				     this.childGenerator);

			for (int i = 0; i < this.ConnectToolbar; i++)
			{
				ContextList id = this.uriEnabled[i];
				ok = ok && this.AttachDockingPane(urlList, this.nextCategory.urlList,
					     "multi-tap delay gain", i, i, id.urlList);
				ok = ok && this.AttachDockingPane(urlList, this.syncObjectHeader.urlList,
					     "multi-tap delay delay time", i, i, id.cancelInitialized);
				ok = ok && this.AttachDockingPane(urlList, this.rootGenerator.urlList, "multi-tap delay feedback",
					     i, i, id.parentVersion);
				ok = ok && this.CopyConnection(urlList, this.firstTimer.urlList, "multi-tap delay filter type",
					     i, i, id.childUrl);

				// Rebuilt on each pass from the current fields, so the reported vector matches the
				// one AllocateNetwork builds for this entry.
				float[] vector = this.QuoteSolution(i);

				ok = ok && this.AddVector(urlList, this.firstMessage.urlList, "multi-tap delay filter coeffs",
					     i, i, vector);
				ok = ok && this.DisconnectAddin(urlList, this.parentColor.urlList, "multi-tap delay lfo delta",
					     i, i, id.keywordsCount);
				ok = ok && this.AttachDockingPane(urlList, this.keywordsDisposed.urlList,
					     "multi-tap delay lfo depth", i, i, id.queryCache);
			}

			return ok;
		}

		/// <summary>
		/// Always equals the entry count chosen in the constructor.
		/// </summary>
		public int ConnectToolbar
		{
			get
			{
				return this.uriEnabled.Count;
			}
		}

		private readonly int uriToken;
		private readonly List<ContextList> uriEnabled = new List<ContextList>();

		private readonly ToolbarScope syncObjectAvailable;
		private readonly ToolbarScope variableDisposed;
		private readonly ToolbarScope optionsPosition;
		private readonly ToolbarScope currentNode;
		private readonly ToolbarScope windowInitialized;
		private readonly ToolbarScope nextCategory;
		private readonly ToolbarScope rootGenerator;
		private readonly ToolbarScope firstTimer;
		private readonly ToolbarScope firstMessage;
		private readonly ToolbarScope syncObjectHeader;
		private readonly ToolbarScope parentColor;
		private readonly ToolbarScope keywordsDisposed;

		/// <summary>
		/// Pairs two ids for one parameter. The first component is used when AddView reports the
		/// parameter, and the second when a setter forwards a change, except for queryCache, whose
		/// second component also goes to the base constructor.
		/// </summary>
		protected struct ToolbarScope
		{
			public int urlList;
			public int cancelInitialized;

			public ToolbarScope(int urlList, int cancelInitialized)
			{
				this.urlList = urlList;
				this.cancelInitialized = cancelInitialized;
			}
		}

		/// <summary>
		/// Set by DisposeSymbol and otherwise changed only by the three property setters above.
		/// </summary>
		private bool containerCollection;
		private double windowToken;
		private float childGenerator;

		/// <summary>
		/// Places the entry's userDataID in front of its categoryID values. For example, userDataID
		/// 0.5 with categoryID {1, 2} gives {0.5, 1, 2}, which has a length of 3.
		/// </summary>
		private float[] QuoteSolution(int urlList)
		{
			float[] filterCoeff = new float[1 + this.uriEnabled[urlList].categoryID.Length];

			filterCoeff[0] = this.uriEnabled[urlList].userDataID;

			for (int i = 0; i < this.uriEnabled[urlList].categoryID.Length; i++)
			{
				filterCoeff[i + 1] = this.uriEnabled[urlList].categoryID[i];
			}

			return filterCoeff;
		}

		public const int namesCollection = 5;

		static Action<ContextList> namesLength;

		private static void IncreaseAssembly(ContextList urlList)
		{
			urlList.NavigateSolution();
		}
	}

	/// <summary>
	/// Fixes six entries, 3000 as uriToken, and twelve consecutive id pairs. In each pair the first
	/// component is one more than the second, for example 3003 and 3002.
	/// </summary>
	public class LineOptions : OutlineSet
	{
		public LineOptions(BuilderOptions urlList, int cancelInitialized)
			: base(urlList, cancelInitialized, 6,
				MemoryCollection.categoryAvailable, 3000, new ToolbarScope(3003, 3002),
				new ToolbarScope(3005, 3004), new ToolbarScope(3007, 3006), new ToolbarScope(3009, 3008),
				new ToolbarScope(3011, 3010), new ToolbarScope(3013, 3012), new ToolbarScope(3015, 3014),
				new ToolbarScope(3017, 3016), new ToolbarScope(3019, 3018),
				new ToolbarScope(3021, 3020), new ToolbarScope(3023, 3022), new ToolbarScope(3025, 3024))
		{
		}
	}
}
