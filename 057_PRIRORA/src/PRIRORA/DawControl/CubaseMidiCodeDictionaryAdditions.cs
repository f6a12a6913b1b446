/*
 * Supplies the base MCU MIDI code dictionary with a fixed table of DAW control messages for the
 * Cubase layout. Each entry maps a message to a DawMessageCodeInfo that holds either int.MaxValue
 * with a null flag, or a numeric code with a true or false flag. The table is built once as a
 * static readonly field, and every instance passes that same dictionary to the base constructor.
 */
using System.Collections.Generic;

namespace PRIRORA.DawControl
{
	/// <summary>
	/// Derives from McuMidiCodeDictionary and adds nothing beyond the constructor and the table.
	/// </summary>
	public class CubaseMidiCodeDictionaryAdditions : McuMidiCodeDictionary
	{
		/// <summary>
		/// No per-instance state is added; construction only forwards the shared static table.
		/// </summary>
		public CubaseMidiCodeDictionaryAdditions() : base(mapCodeNameTokenToMcuMidiCodeInfo)
		{
		}

		/// <summary>
		/// Keys must be unique, since the collection initializer uses Add and a duplicate message
		/// would throw during type initialization. Numeric codes ascend from 40 to 103 in listing
		/// order. FaderBank1 to FaderBank8 take consecutive codes 62 to 69, so FaderBankN is 61
		/// plus N; for example, FaderBank3 is 64. True flags go to AssignRouting, AssignFxSends,
		/// AssignIFxInserts, AssignStrip, WsEdit, AssignSendsFxIFx1stInsert, Motors,
		/// AssignVstInstruments, AssignMasterInsert, Punch and AddLocator, and every other numbered
		/// entry is false. Messages shared with the Ableton table can differ here: AddLocator is 89
		/// with true, and PageParameterGroupLeft is 48 with false.
		/// </summary>
		private static readonly Dictionary<DawControlMessage, DawMessageCodeInfo>
			mapCodeNameTokenToMcuMidiCodeInfo = new Dictionary<DawControlMessage, DawMessageCodeInfo>
			{
				{ DawControlMessage.AssignTrack, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.AssignRouting, new DawMessageCodeInfo(40, true) },
				{ DawControlMessage.AssignSend, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.AssignFxSends, new DawMessageCodeInfo(41, true) },
				{ DawControlMessage.AssignPlugin, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.AssignIFxInserts, new DawMessageCodeInfo(43, true) },
				{ DawControlMessage.AssignInst, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.AssignStrip, new DawMessageCodeInfo(45, true) },
				{ DawControlMessage.BanksChanLeft, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.BanksChanRight, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.PageParameterGroupLeft, new DawMessageCodeInfo(48, false) },
				{ DawControlMessage.PageParameterGroupRight, new DawMessageCodeInfo(49, false) },
				{ DawControlMessage.GlobalView, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.WsEdit, new DawMessageCodeInfo(51, true) },
				{ DawControlMessage.FaderBank1, new DawMessageCodeInfo(62, false) },
				{ DawControlMessage.FaderBank2, new DawMessageCodeInfo(63, false) },
				{ DawControlMessage.FaderBank3, new DawMessageCodeInfo(64, false) },
				{ DawControlMessage.FaderBank4, new DawMessageCodeInfo(65, false) },
				{ DawControlMessage.FaderBank5, new DawMessageCodeInfo(66, false) },
				{ DawControlMessage.FaderBank6, new DawMessageCodeInfo(67, false) },
				{ DawControlMessage.FaderBank7, new DawMessageCodeInfo(68, false) },
				{ DawControlMessage.FaderBank8, new DawMessageCodeInfo(69, false) },
				{ DawControlMessage.EdUndo, new DawMessageCodeInfo(70, false) },
				{ DawControlMessage.EdOption, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.Redo, new DawMessageCodeInfo(71, false) },
				{ DawControlMessage.EdCtrl, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.EdSave, new DawMessageCodeInfo(72, false) },
				{ DawControlMessage.EdAlt, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.Revert, new DawMessageCodeInfo(73, false) },
				{ DawControlMessage.AssignSendsFxIFx1stInsert, new DawMessageCodeInfo(76, true) },
				{ DawControlMessage.AmTouch, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.ViewProject, new DawMessageCodeInfo(77, false) },
				{ DawControlMessage.AmLatch, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.ViewMixer, new DawMessageCodeInfo(78, false) },
				{ DawControlMessage.Motors, new DawMessageCodeInfo(79, true) },
				{ DawControlMessage.AssignVstInstruments, new DawMessageCodeInfo(80, true) },
				{ DawControlMessage.AssignMasterInsert, new DawMessageCodeInfo(81, true) },
				{ DawControlMessage.Cancel, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.SoloDefeat, new DawMessageCodeInfo(82, false) },
				{ DawControlMessage.Enter, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.EdShift, new DawMessageCodeInfo(83, false) },
				{ DawControlMessage.Marker, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.LeftLocator, new DawMessageCodeInfo(84, false) },
				{ DawControlMessage.RightLocator, new DawMessageCodeInfo(85, false) },
				{ DawControlMessage.Punch, new DawMessageCodeInfo(87, true) },
				{ DawControlMessage.Prev, new DawMessageCodeInfo(88, false) },
				{ DawControlMessage.TcClick, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.AddLocator, new DawMessageCodeInfo(89, true) },
				{ DawControlMessage.Next, new DawMessageCodeInfo(90, false) },
				{ DawControlMessage.FootPlay, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.FootRec, new DawMessageCodeInfo(int.MaxValue, null) },
				{ DawControlMessage.FootUserA, new DawMessageCodeInfo(102, false) },
				{ DawControlMessage.FootUserB, new DawMessageCodeInfo(103, false) }
			};
	}
}
