/*
 * Holds the settings of a gate effect and passes each change on as soon as it is made. Every
 * setter stores its value under the uriCache lock and hands it to a base-class call with its own
 * code, 36 * 125 + n. InsertDeployment reports the same values with a text label under code n + 1.
 * IncreaseSelection packs all of them into one record and hands it to sessionCache. Routing has
 * two input nodes, and lockMap decides which one is sent as the sidechain route; QuoteServer only
 * resets fields and sends nothing.
 */
using System;
using System.Collections.Generic;

namespace AudioEngine
{
	/// <summary>
	/// A very simple Noise Gate.
	/// </summary>
	public sealed class ActivatorCollection : ProcessService, ToolboxDesigner, OutlineContext
	{
		public const double parentValues = 99999;
		/// <summary>
		/// ReplaceAddin clamps the knee to this floor and QuoteServer starts from it, so a
		/// requested knee of 0 or below ends up as 0.001.
		/// </summary>
		private const double parentSession = 0.001;	//the smallest value allowed for knee
		private const double rootAddress = 20;
		private const double syncObjectMap = 3;

		/// <summary>
		/// When true, the sidechain route is syncObjectSet; otherwise it is propStoreSet. Only the
		/// constructor and DeployWindow change it, and QuoteServer does not reset it.
		/// </summary>
		bool lockMap = false;
			
		#region "Construction/Destruction"
		public ActivatorCollection (XmlFileFactory queryID, int activeFont)
			: base(queryID, activeFont, new List<XmlFileContext>() { new XmlFileContext(MetaTemplate.RackGateIcon, activeFont)})
		{
			lockMap = false;
			QuoteServer();
		}

		#endregion //Construction/Destruction

		#region "Operations"
		
		/// <summary>
		/// Restores the default settings in the fields only. colorCollection becomes ln(10) * 0.15,
		/// about 0.345, fontList starts at the knee floor 0.001, and both group indices start at
		/// ExtractTeltanex.
		/// </summary>
		public override void QuoteServer()
		{
			propStoreSet = 0;
			syncObjectSet = 0;
			cancelCount = false;
			reasonHandle = (uint)ExtractTeltanex;
			nameToken = (uint)ExtractTeltanex;
			dataMap = false;
			previousWindow = 0;
			firstUri = -19;
			managerToken = 0;
			colorCollection = System.Math.Log(10) * 0.15;
			managerPosition = 0;
			firstPath = 0;
			fontList = parentSession;
			versionList = 0;
			logToken = false;
			messageMap = 1;
			urlID = 1;
		}

		public override void IncreaseSelection()
		{
			lock (uriCache)
			{
				// The fields are written in a fixed order, and that order is the record layout, so
				// reordering or inserting a write changes it. Doubles are narrowed to float, and
				// the sidechain slot holds whichever node RemoveActivator picks rather than
				// syncObjectSet itself.
				PageProvider writer = PageProvider.ReplaceDeployment(36 * 125, 8192);

				writer.ExtractPackage(ExtractTeltanex);
				writer.DeployAspect(pathCache);
				writer.DeployAspect(cancelCount);
				writer.ExtractPackage(propStoreSet);
				writer.ExtractPackage(RemoveActivator());
				writer.ResolveFile(reasonHandle);
				writer.ResolveFile(nameToken);
				writer.DeployAspect(dataMap);
				writer.SearchMenu((float)previousWindow);
				writer.SearchMenu((float)firstUri);
				writer.SearchMenu((float)managerToken);
				writer.SearchMenu((float)colorCollection);
				writer.SearchMenu((float)managerPosition);
				writer.SearchMenu((float)firstPath);
				writer.SearchMenu((float)fontList);
				writer.SearchMenu((float)messageMap);
				writer.SearchMenu((float)urlID);
				writer.ExtractPackage(versionList);
				writer.DeployAspect(logToken);
				writer.CloseEmulator();
				
				sessionCache.QuoteDeployment(writer, false);
			}
		}
		#endregion //Operations		
		
		#region "Properties"
		
		public override int DisconnectDomain { get { return 2; } }
		public override int EditAssembly { get { return 2; } }
		
		/// <summary>
		/// Picks the sidechain node. With lockMap false the gate keys off its own input, so both
		/// routes carry propStoreSet. Callers that already hold uriCache can lock it again because
		/// C# locks are reentrant.
		/// </summary>
		private int RemoveActivator()
		{
			int nodeIdx;

			lock (uriCache)
			{
				nodeIdx = lockMap ? syncObjectSet : propStoreSet;
			}

			return nodeIdx;
		}

		/// <summary>
		/// Resends the current sidechain choice under code 36 * 125 + 8. It is called whenever
		/// lockMap changes or the node that lockMap selects changes.
		/// </summary>
		private void IncreaseVector()
		{
			lock (uriCache)
				IncreaseBitmap(36 * 125 + 8, RemoveActivator());
		}

		/// <summary>
		/// The route is resent at once; without this, the sidechain value last passed on would
		/// still point at the old source.
		/// </summary>
		public void DeployWindow(bool queryID)
		{
			lock (uriCache)
			{
				this.lockMap = queryID;
				IncreaseVector();				
			}
		}

		/// <summary>
		/// Set the link index.
		/// </summary>
		/// <param name="queryID">The self-node, or target of the connection</param>
		/// <param name="activeFont">The Node it is connected to</param>
		public override void UpdateOutline(int queryID, int activeFont)
		{
			lock (uriCache)
			{
				// Side 0 is the main input: it is sent under code +6, and while it also serves as
				// sidechain (lockMap false) the sidechain route is resent too. Side 1 is sent only
				// while it is the active sidechain, and any other side is ignored. For example,
				// with lockMap false, UpdateOutline(1, 7) stores 7 and sends nothing.
				if (queryID == 0)
				{
					propStoreSet = activeFont;
					IncreaseBitmap(36 * 125 + 6, propStoreSet);
					
					if (!lockMap)
						IncreaseVector();
				}
				else if (queryID == 1)
				{
					syncObjectSet = activeFont;
					
					if (lockMap)
						IncreaseVector();
				}
			}
		}

		/// <summary>
		/// Get the self-node, or target of the connection.
		/// </summary>		
		public override int FreeConfig(int queryID)
		{
			int node;
			
			lock (uriCache)
			{
				// A side other than 0 or 1 reads as 0.
				if (queryID == 0)
					node = propStoreSet;
				else if (queryID == 1)
					node = syncObjectSet;
				else
					node = 0;
			}
			
			return node;
		}

		public override int SavePartition(int queryID)
		{
			// Side 1 maps to 11136 and every other side to 11072, each offset by ExtractTeltanex.
			// With ExtractTeltanex equal to 3 this gives 11139 or 11075.
			int offset = (queryID == 1) ? 11136 : 11072;
			
			return offset + (int)ExtractTeltanex;
		}

		public bool ListNetwork
		{
			set
			{
				lock (uriCache)
				{
					cancelCount = value;
					OrderTextFile(36 * 125 + 4, cancelCount);
				}
			}
		}
		public uint ChangeCondition
		{
			set
			{
				lock (uriCache)
				{
					reasonHandle = value;
					ProcessProcess(36 * 125 + 10, reasonHandle);
				}
			}
		}
		public uint UpdateMethod
		{
			set
			{
				lock (uriCache)
				{
					nameToken = value;
					ProcessProcess(36 * 125 + 12, nameToken);
				}
			}
		}
		public bool ShowMethod
		{
			set
			{
				lock (uriCache)
				{
					dataMap = value;
					OrderTextFile(36 * 125 + 28, dataMap);
				}
			}
		}
		public double UnregisterDialog
		{
			set
			{
				lock (uriCache)
				{
					previousWindow = value;
					CloseTeltanex(36 * 125 + 14, (float)previousWindow);
				}
			}
		}
		public double TestStore
		{
			set
			{
				lock (uriCache)
				{
					firstUri = value;
					CloseTeltanex(36 * 125 + 16, (float)firstUri);
				}
			}
		}
		public double InsertClient
		{
			set
			{
				lock (uriCache)
				{
					managerToken = value;
					CloseTeltanex(36 * 125 + 18, (float)managerToken);
				}
			}
		}
		public double DisableMethod
		{
			set
			{
				lock (uriCache)
				{
					colorCollection = value;
					CloseTeltanex(36 * 125 + 20, (float)colorCollection);
				}
			}
		}
		public double RemoveControl
		{
			set
			{
				lock (uriCache)
				{
					managerPosition = value;
					CloseTeltanex(36 * 125 + 24, (float)managerPosition);
				}
			}
		}
		public double ChangeAspect
		{
			set
			{
				lock (uriCache)
				{
					firstPath = value;
					CloseTeltanex(36 * 125 + 26, (float)firstPath);
				}
			}
		}
		public double ReplaceAddin
		{
			set
			{
				lock (uriCache)
				{
					// Math.Max keeps the knee at or above 0.001: a requested 0 or -2 is stored and
					// sent as 0.001. The clamped value, not the requested one, is sent.
					fontList = System.Math.Max(parentSession, value);
					CloseTeltanex(36 * 125 + 30, (float)fontList);
				}
			}
		}
		public int BatchBuildForm
		{
			set
			{
				lock (uriCache)
				{
					versionList = value;
					IncreaseBitmap(36 * 125 + 22, versionList);
				}
			}
		}
		public bool ResolveMenu
		{
			set
			{
				lock (uriCache)
				{
					logToken = value;
					OrderTextFile(36 * 125 + 36, logToken);
				}
			}
		}
		public double EnableEmulator
		{
			set
			{
				lock (uriCache)
				{
					messageMap = value;
					CloseTeltanex(36 * 125 + 32, (float)messageMap);
				}
			}
		}
		public double ListSolution
		{
			set
			{
				lock (uriCache)
				{
					urlID = value;
					CloseTeltanex(36 * 125 + 34, (float)urlID);
				}
			}
		}

		/// <summary>
		/// Each call uses its setter's code plus one, for example +4 becomes +5. The &amp;&amp;
		/// chain stops at the first call that returns false, so the remaining settings are not
		/// attempted and the result is false.
		/// </summary>
		public override bool InsertDeployment()
		{
			bool success = OpenPackage(36 * 125 + 5, "rack gate inState", cancelCount);
			success = success && CopyPath(36 * 125 + 7, "rack gate input route", propStoreSet);
			// Reports the selected sidechain node, the same value IncreaseSelection writes.
			success = success && CopyPath(36 * 125 + 9, "rack gate sidechain route", RemoveActivator());
			success = success && EditComponent(36 * 125 + 13, "rack gate gain write group", nameToken);
			success = success && EditComponent(36 * 125 + 11, "rack gate gain read group", reasonHandle);
			success = success && OpenPackage(36 * 125 + 29, "rack gate peakMode", dataMap);
			success = success && GenerateMethod(36 * 125 + 15, "rack gate threshold", (float)previousWindow);
			success = success && GenerateMethod(36 * 125 + 17, "rack gate slope", (float)firstUri);
			success = success && GenerateMethod(36 * 125 + 19, "rack gate depth", (float)managerToken);
			success = success && GenerateMethod(36 * 125 + 21, "rack gate hyst", (float)colorCollection);
			success = success && GenerateMethod(36 * 125 + 25, "rack gate attack", (float)managerPosition);
			success = success && GenerateMethod(36 * 125 + 27, "rack gate release", (float)firstPath);
			success = success && GenerateMethod(36 * 125 + 31, "rack gate knee", (float)fontList);
			success = success && CopyPath(36 * 125 + 23, "rack gate hold", versionList);
			success = success && GenerateMethod(36 * 125 + 33, "rack gate HPF normalised frequency", (float)messageMap);
			success = success && GenerateMethod(36 * 125 + 35, "rack gate LPF normalised frequency", (float)urlID);
			success = success && OpenPackage(36 * 125 + 37, "rack gate filt in", logToken);
			
			return success;
		}

		#endregion //Properties
		
		#region "Fields"

		int propStoreSet;	//Audio input node
		int syncObjectSet;	//Sidechain input node
		bool cancelCount;
		uint reasonHandle;	//readIndex
		uint nameToken;	//writeIndex
		bool dataMap;						//IsPeakMode?
		double previousWindow;						//Threshold in dBFS
		double firstUri;						//Slope
		double managerToken;						//Depth
		double colorCollection;						//Hysteresis
		double managerPosition;						//Attack
		double firstPath;						//Release
		double fontList;						//Knee in dBFS
		int versionList = 0;						//Hold time in samps
		bool logToken = false;					//filteredInput?
		double messageMap;						//HPF normalised frequency
		double urlID;						//LPF normalised frequency

		#endregion //Fields
	}
}
