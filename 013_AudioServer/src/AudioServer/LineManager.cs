/*
 * Turns delta input from a rotary control into scaled values that are sent to the device parameter
 * through the processing block. InsertContext picks a shared decoder for the attached device type
 * from a static table. Input runs each delta through that decoder, skips zero results, multiplies
 * the rest by the decoder's scale and sends them through UpdateAssembly. Until InsertContext finds
 * a matching device type, every input is traced and dropped. Incoming OSC messages and re-send
 * requests are ignored.
 */
#region Using Directives

using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl;
using PRIRORA.PriroraRugOsc.Core;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

using System;
using System.Collections.Generic;
using System.Diagnostics;

#endregion

namespace AudioServer
{
	internal class LineManager : AssignerFunction, ISendsAndReceivesOscMessages
	{

		public LineManager(FunctionId functionId, string[] legends, DockingPaneDesigner audioServer)
			: base(functionId.Name, functionId.Regularity, functionId.Regular, functionId.Index,
				DisplayAs.DisplayAsDeltaInput, null,
				InputValidity.InputValid, OutputValidity.OutputInvalid, DisplayUnits.DisplayUnitsUnknown,
				LedColourType.White,
				true)
		{
			processingBlock = audioServer;
			AddLegends (legends);
			SetBaseColour (LedColourType.Green, true);
		}


		private const int reasonSet = 0;

		private static readonly SeverityTraceSource managerList = new SeverityTraceSource("OscDeltaAssignerFunction", SourceLevels.Information);

		/// <summary>
		/// Decoder settings per device type, in order: resolution, scale multiplier and step size.
		/// Device types missing from this table leave no decoder selected.
		/// </summary>
		private static readonly Dictionary<OscDeviceType, FileScope> userDataList = new Dictionary<OscDeviceType, FileScope>
		{
			{OscDeviceType.Lisa, new FileScope(200, (float) 0.008, 1)},
			{OscDeviceType.TempestDante, new FileScope(1000, (float) 0.001, 1)}
		};
		
		
		#region virtual overrides

		internal void InsertContext (OscDeviceType deviceType)
		{
			FileScope defaultScope;
			if (userDataList.TryGetValue (deviceType, out defaultScope))
			{
				rootSyncObject = defaultScope;
			} else
			{
				rootSyncObject = null;
			}
		}


		protected override void Input (ValueEventArgs e)
		{
			// The field is read once, so the null check and the decoding use the same decoder.
			FileScope scope = rootSyncObject;
			if (scope == null)
			{
				managerList.TraceEvent (TraceEventType.Verbose, reasonSet, "Cannot process input: no delta decoder selected.");
				return;
			}

			var valueArgs = e as DeltaValueEventArgs;
			if (valueArgs != null)
			{
				int value = scope.ProcessDeltaValue(valueArgs);
				// A zero result means there is no change to send.
				if (value == 0)
				{
					return;
				}

				// An int times a float gives a float, so a decoded 5 becomes 0.04 for Lisa and
				// 0.005 for TempestDante.
				var requestId = value * scope.ScaleMultiplier;
				SendValue(DeviceParameterId,requestId);
			}
			else
			{
				managerList.TraceEvent(TraceEventType.Warning, reasonSet,
				 "Received incorrect ValueEventArgs: {0}", e.GetType());
			}
		}


		protected override void CollatePrepareData()
		{
			// The base collation works on a DeltaPrepareEventArgs; an existing one is kept and
			// anything else is replaced.
			var result = PrepareData as DeltaPrepareEventArgs;
			if (result == null)
			{
				result = new DeltaPrepareEventArgs();
				PrepareData = result;
			}
			base.CollatePrepareData();
		}

		#endregion
		
		
		#region ISendsOscMessages Members
		
		public DeviceParameterId DeviceParameterId {
			get { return oscFunction; }
			set { oscFunction = value; }
		}
		
		
		public void SendValue(DeviceParameterId parameterId, object argument)
		{
			processingBlock.UpdateAssembly(parameterId, argument);
		}
		
		
		/// <summary>
		/// This function only sends, so there is nothing cached to re-send and incoming messages
		/// are not handled.
		/// </summary>
		void ISendsAndReceivesOscMessages.ReSendCurrentValue ()
		{ }
		
		
		void ISendsAndReceivesOscMessages.HandleOscMessage (OscMessage message)
		{ }
		#endregion

		readonly DockingPaneDesigner processingBlock;
		FileScope rootSyncObject;
		DeviceParameterId oscFunction;

		#region inner classes
		private class FileScope: DeltaValueDecoder
		{
			public FileScope(int resolution, float scaleMultiplier, int stepSize=1)
				: base(resolution, stepSize)
			{
				scale = scaleMultiplier;
			}
			
			
			/// <summary>
			/// value by which one rotary unit of change gets scaled.
			/// This compensates for the fact that each encoder has a different mnimum delta. 
			/// </summary>
			public float ScaleMultiplier {
				get { return scale; }
			}
			readonly float scale;
		}
		#endregion
		

		
	}
}
