/*
 * Supplies the base MCU MIDI code dictionary with a fixed table of DAW control messages for the
 * Ableton layout. Every entry pairs a message with a DawMessageCodeInfo that holds either
 * int.MaxValue with a null flag, or a specific code with a true or false flag. The table is a
 * static readonly field built once at type initialization, and each instance hands that same
 * dictionary to the base constructor.
 */
using System.Collections.Generic;

namespace PRIRORA.DawControl
{
	/// <summary>
	/// Derives from McuMidiCodeDictionary and adds no members beyond the constructor and the table.
	/// </summary>
	public class AbletonMidiCodeDictionaryAdditions : McuMidiCodeDictionary
	{
		/// <summary>
		/// Construction only forwards the shared static table, so any two instances pass the same
		/// dictionary object to the base.
		/// </summary>
		public AbletonMidiCodeDictionaryAdditions() : base(mapCodeNameTokenToMcuMidiCodeInfo)
		{
		}

		/// <summary>
		/// Keys must stay unique, because the collection initializer calls Add and a repeated
		/// message would throw during type initialization, leaving the class unusable. Numeric
		/// codes rise from 40 to 101 in listing order, for example AssignIO at 40, AssignDevice at
		/// 43 and LaunchScene at 101. Most of them carry true; AddLocator, Follow and LaunchScene
		/// carry false. Codes skipped here, such as 86 between Next at 85 and PunchIn at 87, appear
		/// under no message in this table.
		/// </summary>
		private static readonly Dictionary<DawControlMessage, DawMessageCodeInfo>
			mapCodeNameTokenToMcuMidiCodeInfo = new Dictionary<DawControlMessage, DawMessageCodeInfo>
			{
				{ DawControlMessage.AssignTrack, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.AssignIO, new DawMessageCodeInfo(40, true) },
				{ DawControlMessage.AssignPlugin, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.AssignDevice, new DawMessageCodeInfo(43, true) },
				{ DawControlMessage.AssignEQ, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.PageParameterGroupLeft, new DawMessageCodeInfo(44, true) },
				{ DawControlMessage.AssignInst, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.PageParameterGroupRight, new DawMessageCodeInfo(45, true) },
				{ DawControlMessage.F1, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.F2, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.F3, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.F4, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.F5, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.F6, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.F7, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.F8, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.GlobalView, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.ReturnTracks, new DawMessageCodeInfo(51, true) },
				{ DawControlMessage.NameVal, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.AmRead, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.ViewArrSs, new DawMessageCodeInfo(74, true) },
				{ DawControlMessage.AmWrite, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.ViewTrackClip, new DawMessageCodeInfo(75, true) },
				{ DawControlMessage.EdUndo, new DawMessageCodeInfo(76, true) },
				{ DawControlMessage.AmTouch, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.ViewBrowser, new DawMessageCodeInfo(77, true) },
				{ DawControlMessage.AmLatch, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.ViewDetail, new DawMessageCodeInfo(78, true) },
				{ DawControlMessage.Redo, new DawMessageCodeInfo(79, true) },
				{ DawControlMessage.EdSave, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.Bta, new DawMessageCodeInfo(80, true) },
				{ DawControlMessage.Draw, new DawMessageCodeInfo(81, true) },
				{ DawControlMessage.Cancel, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.AddLocator, new DawMessageCodeInfo(82, false) },
				{ DawControlMessage.Enter, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.Follow, new DawMessageCodeInfo(83, false) },
				{ DawControlMessage.Marker, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.Prev, new DawMessageCodeInfo(84, true) },
				{ DawControlMessage.Next, new DawMessageCodeInfo(85, true) },
				{ DawControlMessage.PunchIn, new DawMessageCodeInfo(87, true) },
				{ DawControlMessage.PunchOut, new DawMessageCodeInfo(88, true) },
				{ DawControlMessage.TcClick, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.ToStart, new DawMessageCodeInfo(89, true) },
				{ DawControlMessage.ToEnd, new DawMessageCodeInfo(90, true) },
				{ DawControlMessage.CursorMode, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.LaunchClip, new DawMessageCodeInfo(100, true) },
				{ DawControlMessage.TcScrub, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.LaunchScene, new DawMessageCodeInfo(101, false) },
				{ DawControlMessage.FootPlay, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.FootRec, new DawMessageCodeInfo(int.MaxValue, null) }
			};
	}
}
