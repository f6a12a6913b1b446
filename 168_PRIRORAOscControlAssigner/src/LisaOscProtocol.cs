/*
 * Describes the OSC parameters for an L-ISA device and loads them into device settings. Five
 * static tables, one each for string, real, integer, bitfield and no-argument parameters, map a
 * DeviceParameterId to its display name, address, data type, LED colour and value range. The
 * static constructor puts the tables in one list and counts the parameters by type.
 * PreconfigureOscAddressSettings walks that list to register each entry with an OscDeviceSettings,
 * then links the IDs that share an address. GetGetterAddress turns a normal address into its
 * getter form.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using static PRIRORA.NetworkTypes.OSC.OscDataType;
using static PRIRORA.NetworkTypes.OSC.ParameterType;

namespace PRIRORA.OscControl.Assigner
{
	public class LisaOscProtocol : IOscProtocol
	{
		/// <summary>
		/// Every address in all five tables is built from this prefix by string interpolation, so
		/// changing it moves every address the protocol sends or matches.
		/// </summary>
		private const string AddressPrefix = "/prirora";

		/// <summary>
		/// Appended to any address by GetterAddressModifier, with no check for an existing suffix
		/// or a trailing slash.
		/// </summary>
		private const string GetterSuffix = "/get";

		/// <summary>
		/// A getter address is the normal address with /get added. For example,
		/// /prirora/master/level becomes /prirora/master/level/get. The function is static, so
		/// every instance shares it.
		/// </summary>
		public static Func<string, string> GetterAddressModifier { get; } = address => address + GetterSuffix;

		/// <summary>
		/// Assigned in the static constructor, not here, because the five tables it holds are
		/// declared further down. Its order (string, real, int, bitfield, no-argument) sets the
		/// order in which PreconfigureOscAddressSettings registers parameters. A new table must be
		/// added to this list, or its entries are neither registered nor counted.
		/// </summary>
		private static readonly List<Dictionary<DeviceParameterId, OscDeviceParameterData>> s_allDictionaries;
		
		/// <summary>
		/// This is a public const, so any other assembly that reads it compiles the value in and
		/// must be rebuilt to see a change.
		/// </summary>
		public const int ProtocolVersion = 2;

		/// <summary>
		/// String IDs take numbers 0 to 3 under StringParameter. Numbering starts again in each
		/// group, so an ID is only unique together with its parameter type.
		/// </summary>
		public static readonly DeviceParameterId SetLisaGroupNameString
			= new DeviceParameterId(ParameterType.StringParameter, 0, false);
		public static readonly DeviceParameterId HeartbeatString
			= new DeviceParameterId(ParameterType.StringParameter, 1, false);
		public static readonly DeviceParameterId SetChanNameString
			= new DeviceParameterId(ParameterType.StringParameter, 2, false);
		public static readonly DeviceParameterId SetMixNameString
			= new DeviceParameterId(ParameterType.StringParameter, 3, false);

		/// <summary>
		/// Each string entry has LED colour 0 and a range of 0 to 0. Name entries use a "*" in
		/// their address, while the heartbeat entry has a fixed address that it shares with
		/// HeartbeatInt. A collection initializer uses Add, so two keys that compare equal would
		/// throw during type initialization and leave the class unusable.
		/// </summary>
		private static readonly Dictionary<DeviceParameterId, OscDeviceParameterData> s_stringParameterArgs = new Dictionary<DeviceParameterId, OscDeviceParameterData>
		{
			{ SetLisaGroupNameString, new OscDeviceParameterData("Set L-ISA Group Name", $"{AddressPrefix}/name/grp/*", SetLisaGroupNameString.ParameterType, OscDataType.StringData, 0, 0, 0) },
			{ HeartbeatString, new OscDeviceParameterData("Heartbeat", $"{AddressPrefix}/Console/Session/Filename", HeartbeatString.ParameterType, OscDataType.StringData, 0, 0, 0) },
			{ SetChanNameString, new OscDeviceParameterData("Set Chan Name", $"{AddressPrefix}/name/src/*", SetChanNameString.ParameterType, OscDataType.StringData, 0, 0, 0) },
			{ SetMixNameString, new OscDeviceParameterData("Set Mix Name", $"{AddressPrefix}/name/mix/*", SetMixNameString.ParameterType, OscDataType.StringData, 0, 0, 0) }
		};

		/// <summary>
		/// Real IDs run from 0 to 38 without gaps. The third constructor argument is true only for
		/// the two pan spread IDs, 6 and 12.
		/// </summary>
		public static readonly DeviceParameterId MasterVolumeRealParameter
			= new DeviceParameterId(Real, 0, false);
		public static readonly DeviceParameterId SetChanPanReal
			= new DeviceParameterId(Real, 1, false);
		public static readonly DeviceParameterId SetChanWidthReal
			= new DeviceParameterId(Real, 2, false);
		public static readonly DeviceParameterId SetChanDistanceReal
			= new DeviceParameterId(Real, 3, false);
		public static readonly DeviceParameterId SetChanElevationReal
			= new DeviceParameterId(Real, 4, false);
		public static readonly DeviceParameterId SetChanAuxSendReal
			= new DeviceParameterId(Real, 5, false);
		public static readonly DeviceParameterId SetChanPanSpreadReal
			= new DeviceParameterId(Real, 6, true);
		public static readonly DeviceParameterId SetMixPanReal
			= new DeviceParameterId(Real, 7, false);
		public static readonly DeviceParameterId SetMixWidthReal
			= new DeviceParameterId(Real, 8, false);
		public static readonly DeviceParameterId SetMixDistanceReal
			= new DeviceParameterId(Real, 9, false);
		public static readonly DeviceParameterId SetMixElevationReal
			= new DeviceParameterId(Real, 10, false);
		public static readonly DeviceParameterId SetMixAuxSendReal
			= new DeviceParameterId(Real, 11, false);
		public static readonly DeviceParameterId SetMixPanSpreadReal
			= new DeviceParameterId(Real, 12, true);

		public static readonly DeviceParameterId SetChanRightPanReal
			= new DeviceParameterId(Real, 13, false);
		public static readonly DeviceParameterId SetChanRightWidthReal
			= new DeviceParameterId(Real, 14, false);
		public static readonly DeviceParameterId SetChanRightDistanceReal
			= new DeviceParameterId(Real, 15, false);
		public static readonly DeviceParameterId SetChanRightElevationReal
			= new DeviceParameterId(Real, 16, false);
		public static readonly DeviceParameterId SetChanRightAuxSendReal
			= new DeviceParameterId(Real, 17, false);
		public static readonly DeviceParameterId SetMixRightPanReal
			= new DeviceParameterId(Real, 18, false);
		public static readonly DeviceParameterId SetMixRightWidthReal
			= new DeviceParameterId(Real, 19, false);
		public static readonly DeviceParameterId SetMixRightDistanceReal
			= new DeviceParameterId(Real, 20, false);
		public static readonly DeviceParameterId SetMixRightElevationReal
			= new DeviceParameterId(Real, 21, false);
		public static readonly DeviceParameterId SetMixRightAuxSendReal
			= new DeviceParameterId(Real, 22, false);

		/// <summary>
		/// Selected group IDs, 23 to 28, use fixed /prirora/sgrp addresses with no "*" wildcard.
		/// </summary>
		public static readonly DeviceParameterId SetSelectedGroupRelativePanReal
			= new DeviceParameterId(Real, 23, false);
		public static readonly DeviceParameterId SetSelectedGroupRelativeWidthReal
			= new DeviceParameterId(Real, 24, false);
		public static readonly DeviceParameterId SetSelectedGroupRelativeDistanceReal
			= new DeviceParameterId(Real, 25, false);
		public static readonly DeviceParameterId SetSelectedGroupRelativeElevationReal
			= new DeviceParameterId(Real, 26, false);
		public static readonly DeviceParameterId SetSelectedGroupRelativeSendReal
			= new DeviceParameterId(Real, 27, false);
		public static readonly DeviceParameterId SetSelectedGroupRelativeSpreadReal
			= new DeviceParameterId(Real, 28, false);

		/// <summary>
		/// Each Min and Max pair, 29 to 38, shares one address, for example both pan IDs use
		/// /prirora/sgrp/pmm. AddParameterLinks joins each pair.
		/// </summary>
		public static readonly DeviceParameterId SetSelectionPanMin
			= new DeviceParameterId(Real, 29, false);
		public static readonly DeviceParameterId SetSelectionPanMax
			= new DeviceParameterId(Real, 30, false);
		public static readonly DeviceParameterId SetSelectionWidthMin
			= new DeviceParameterId(Real, 31, false);
		public static readonly DeviceParameterId SetSelectionWidthMax
			= new DeviceParameterId(Real, 32, false);
		public static readonly DeviceParameterId SetSelectionElevationMin
			= new DeviceParameterId(Real, 33, false);
		public static readonly DeviceParameterId SetSelectionElevationMax
			= new DeviceParameterId(Real, 34, false);
		public static readonly DeviceParameterId SetSelectionDistanceMin
			= new DeviceParameterId(Real, 35, false);
		public static readonly DeviceParameterId SetSelectionDistanceMax
			= new DeviceParameterId(Real, 36, false);
		public static readonly DeviceParameterId SetSelectionAuxSendMin
			= new DeviceParameterId(Real, 37, false);
		public static readonly DeviceParameterId SetSelectionAuxSendMax
			= new DeviceParameterId(Real, 38, false);

		/// <summary>
		/// The last two numbers of each entry are the range, read back as Min and Max during
		/// registration. Channel and mix entries use 0 to 1, except pan spread, which uses -1 to 1.
		/// Relative group entries use -1 to 1, and selection bounds use 0 to 1. Colours follow the
		/// control: Green for pan, width, distance and spread, White for elevation and master
		/// level, and Red for aux send. Group and selection entries pass 0 as the colour. The table
		/// holds 39 entries, all of type Real.
		/// </summary>
		private static readonly Dictionary<DeviceParameterId, OscDeviceParameterData> s_realParameterArgs = new Dictionary<DeviceParameterId, OscDeviceParameterData>
		{
			{ MasterVolumeRealParameter, new OscDeviceParameterData("Master Volume", $"{AddressPrefix}/master/level", MasterVolumeRealParameter.ParameterType, FloatData, LedColourType.White, 0, 1) },
			{ SetChanPanReal, new OscDeviceParameterData("Set Chan Pan", $"{AddressPrefix}/src/*/p", SetChanPanReal.ParameterType, FloatData, LedColourType.Green, 0, 1) },
			{ SetChanWidthReal, new OscDeviceParameterData("Set Chan Width", $"{AddressPrefix}/src/*/w", SetChanWidthReal.ParameterType, FloatData, LedColourType.Green, 0, 1) },
			{ SetChanDistanceReal, new OscDeviceParameterData("Set Chan Distance", $"{AddressPrefix}/src/*/d", SetChanDistanceReal.ParameterType, FloatData, LedColourType.Green, 0, 1) },
			{ SetChanElevationReal, new OscDeviceParameterData("Set Chan Elevation", $"{AddressPrefix}/src/*/e", SetChanElevationReal.ParameterType, FloatData, LedColourType.White, 0, 1) },
			{ SetChanAuxSendReal, new OscDeviceParameterData("Set Chan Aux Send", $"{AddressPrefix}/src/*/s", SetChanAuxSendReal.ParameterType, FloatData, LedColourType.Red, 0, 1) },
			{ SetChanPanSpreadReal, new OscDeviceParameterData("Set Chan Pan Spread", $"{AddressPrefix}/src/*/rv", SetChanPanSpreadReal.ParameterType, FloatData, LedColourType.Green, -1, 1) },
			{ SetMixPanReal, new OscDeviceParameterData("Set Mix Pan", $"{AddressPrefix}/mix/*/p", SetMixPanReal.ParameterType, FloatData, LedColourType.Green, 0, 1) },
			{ SetMixWidthReal, new OscDeviceParameterData("Set Mix Width", $"{AddressPrefix}/mix/*/w", SetMixWidthReal.ParameterType, FloatData, LedColourType.Green, 0, 1) },
			{ SetMixDistanceReal, new OscDeviceParameterData("Set Mix Distance", $"{AddressPrefix}/mix/*/d", SetMixDistanceReal.ParameterType, FloatData, LedColourType.Green, 0, 1) },
			{ SetMixElevationReal, new OscDeviceParameterData("Set Mix Elevation", $"{AddressPrefix}/mix/*/e", SetMixElevationReal.ParameterType, FloatData, LedColourType.White, 0, 1) },
			{ SetMixAuxSendReal, new OscDeviceParameterData("Set Mix Aux Send", $"{AddressPrefix}/mix/*/s", SetMixAuxSendReal.ParameterType, FloatData, LedColourType.Red, 0, 1) },
			{ SetMixPanSpreadReal, new OscDeviceParameterData("Set Mix Pan Spread", $"{AddressPrefix}/mix/*/rv", SetMixPanSpreadReal.ParameterType, FloatData, LedColourType.Green, -1, 1) },
			{ SetChanRightPanReal, new OscDeviceParameterData("Set Chan Right Pan", $"{AddressPrefix}/src/*/pr", SetChanRightPanReal.ParameterType, FloatData, LedColourType.Green, 0, 1) },
			{ SetChanRightWidthReal, new OscDeviceParameterData("Set Chan Right Width", $"{AddressPrefix}/src/*/wr", SetChanRightWidthReal.ParameterType, FloatData, LedColourType.Green, 0, 1) },
			{ SetChanRightDistanceReal, new OscDeviceParameterData("Set Chan Right Distance", $"{AddressPrefix}/src/*/dr", SetChanRightDistanceReal.ParameterType, FloatData, LedColourType.Green, 0, 1) },
			{ SetChanRightElevationReal, new OscDeviceParameterData("Set Chan Right Elevation", $"{AddressPrefix}/src/*/er", SetChanRightElevationReal.ParameterType, FloatData, LedColourType.White, 0, 1) },
			{ SetChanRightAuxSendReal, new OscDeviceParameterData("Set Chan Right Aux Send", $"{AddressPrefix}/src/*/sr", SetChanRightAuxSendReal.ParameterType, FloatData, LedColourType.Red, 0, 1) },
			{ SetMixRightPanReal, new OscDeviceParameterData("Set Mix Right Pan", $"{AddressPrefix}/mix/*/pr", SetMixRightPanReal.ParameterType, FloatData, LedColourType.Green, 0, 1) },
			{ SetMixRightWidthReal, new OscDeviceParameterData("Set Mix Right Width", $"{AddressPrefix}/mix/*/wr", SetMixRightWidthReal.ParameterType, FloatData, LedColourType.Green, 0, 1) },
			{ SetMixRightDistanceReal, new OscDeviceParameterData("Set Mix Right Distance", $"{AddressPrefix}/mix/*/dr", SetMixRightDistanceReal.ParameterType, FloatData, LedColourType.Green, 0, 1) },
			{ SetMixRightElevationReal, new OscDeviceParameterData("Set Mix Right Elevation", $"{AddressPrefix}/mix/*/er", SetMixRightElevationReal.ParameterType, FloatData, LedColourType.White, 0, 1) },
			{ SetMixRightAuxSendReal, new OscDeviceParameterData("Set Mix Right Aux Send", $"{AddressPrefix}/mix/*/sr", SetMixRightAuxSendReal.ParameterType, FloatData, LedColourType.Red, 0, 1) },
			{ SetSelectedGroupRelativePanReal, new OscDeviceParameterData("Set Selected Group Relative Pan", $"{AddressPrefix}/sgrp/rp", SetSelectedGroupRelativePanReal.ParameterType, FloatData, 0, -1, 1) },
			{ SetSelectedGroupRelativeWidthReal, new OscDeviceParameterData("Set Selected Group Relative Width", $"{AddressPrefix}/sgrp/rw", SetSelectedGroupRelativeWidthReal.ParameterType, FloatData, 0, -1, 1) },
			{ SetSelectedGroupRelativeDistanceReal, new OscDeviceParameterData("Set Selected Group Relative Distance", $"{AddressPrefix}/sgrp/rd", SetSelectedGroupRelativeDistanceReal.ParameterType, FloatData, 0, -1, 1) },
			{ SetSelectedGroupRelativeElevationReal, new OscDeviceParameterData("Set Selected Group Relative Elevation", $"{AddressPrefix}/sgrp/re", SetSelectedGroupRelativeElevationReal.ParameterType, FloatData, 0, -1, 1) },
			{ SetSelectedGroupRelativeSendReal, new OscDeviceParameterData("Set Selected Group Relative Send", $"{AddressPrefix}/sgrp/rs", SetSelectedGroupRelativeSendReal.ParameterType, FloatData, 0, -1, 1) },
			{ SetSelectedGroupRelativeSpreadReal, new OscDeviceParameterData("Set Selected Group Relative Spread", $"{AddressPrefix}/sgrp/rv", SetSelectedGroupRelativeSpreadReal.ParameterType, FloatData, 0, -1, 1) },
			{ SetSelectionPanMin, new OscDeviceParameterData("Set Selection Pan Min", $"{AddressPrefix}/sgrp/pmm", SetSelectionPanMin.ParameterType, FloatData, 0, 0, 1) },
			{ SetSelectionPanMax, new OscDeviceParameterData("Set Selection Pan Max", $"{AddressPrefix}/sgrp/pmm", SetSelectionPanMax.ParameterType, FloatData, 0, 0, 1) },
			{ SetSelectionWidthMin, new OscDeviceParameterData("Set Selection Width Min", $"{AddressPrefix}/sgrp/wmm", SetSelectionWidthMin.ParameterType, FloatData, 0, 0, 1) },
			{ SetSelectionWidthMax, new OscDeviceParameterData("Set Selection Width Max", $"{AddressPrefix}/sgrp/wmm", SetSelectionWidthMax.ParameterType, FloatData, 0, 0, 1) },
			{ SetSelectionElevationMin, new OscDeviceParameterData("Set Selection Elevation Min", $"{AddressPrefix}/sgrp/emm", SetSelectionElevationMin.ParameterType, FloatData, 0, 0, 1) },
			{ SetSelectionElevationMax, new OscDeviceParameterData("Set Selection Elevation Max", $"{AddressPrefix}/sgrp/emm", SetSelectionElevationMax.ParameterType, FloatData, 0, 0, 1) },
			{ SetSelectionDistanceMin, new OscDeviceParameterData("Set Selection Distance Min", $"{AddressPrefix}/sgrp/dmm", SetSelectionDistanceMin.ParameterType, FloatData, 0, 0, 1) },
			{ SetSelectionDistanceMax, new OscDeviceParameterData("Set Selection Distance Max", $"{AddressPrefix}/sgrp/dmm", SetSelectionDistanceMax.ParameterType, FloatData, 0, 0, 1) },
			{ SetSelectionAuxSendMin, new OscDeviceParameterData("Set Selection Aux Send Min", $"{AddressPrefix}/sgrp/smm", SetSelectionAuxSendMin.ParameterType, FloatData, 0, 0, 1) },
			{ SetSelectionAuxSendMax, new OscDeviceParameterData("Set Selection Aux Send Max", $"{AddressPrefix}/sgrp/smm", SetSelectionAuxSendMax.ParameterType, FloatData, 0, 0, 1) }
		};

		/// <summary>
		/// Only HeartbeatInt is of type IntegerParameter; the other three are of type ToggleSwitch
		/// even though their names end in Int. All four still use IntegerData on the wire, as the
		/// table below shows.
		/// </summary>
		public static readonly DeviceParameterId HeartbeatInt
			= new DeviceParameterId(IntegerParameter, 0, false);
		public static readonly DeviceParameterId SetLisaGroupModeInt
			= new DeviceParameterId(ToggleSwitch, 1, false);
		public static readonly DeviceParameterId SetChanLisaModeInt
			= new DeviceParameterId(ToggleSwitch, 2, false);
		public static readonly DeviceParameterId SetMixLisaModeInt
			= new DeviceParameterId(ToggleSwitch, 3, false);

		/// <summary>
		/// Toggle entries have a range of 0 to 1. HeartbeatInt has a range of 1 to int.MaxValue and
		/// uses the same address as HeartbeatString.
		/// </summary>
		private static readonly Dictionary<DeviceParameterId, OscDeviceParameterData> s_intParameterArgs = new Dictionary<DeviceParameterId, OscDeviceParameterData>
		{
			{ HeartbeatInt, new OscDeviceParameterData("Heartbeat", $"{AddressPrefix}/Console/Session/Filename", HeartbeatInt.ParameterType, OscDataType.IntegerData, 0, 1, int.MaxValue) },
			{ SetLisaGroupModeInt, new OscDeviceParameterData("Set L-ISA Group Mode", $"{AddressPrefix}/flag/grp/*", SetLisaGroupModeInt.ParameterType, OscDataType.IntegerData, 0, 0, 1) },
			{ SetChanLisaModeInt, new OscDeviceParameterData("Set Chan L-ISA Mode", $"{AddressPrefix}/flag/src/*", SetChanLisaModeInt.ParameterType, OscDataType.IntegerData, 0, 0, 1) },
			{ SetMixLisaModeInt, new OscDeviceParameterData("Set Mix L-ISA Mode", $"{AddressPrefix}/flag/mix/*", SetMixLisaModeInt.ParameterType, OscDataType.IntegerData, 0, 0, 1) }
		};

		public static readonly BitfieldDeviceParameterId IsChanStereoBitfield
			= new BitfieldDeviceParameterId(0b00000001, 0);
		public static readonly BitfieldDeviceParameterId IsChanStereoLinkActiveBitfield
			= new BitfieldDeviceParameterId(0b00000010, 1);
		public static readonly BitfieldDeviceParameterId IsMixStereoBitfield
			= new BitfieldDeviceParameterId(0b00000001, 2);
		public static readonly BitfieldDeviceParameterId IsMixStereoLinkActiveBitfield
			= new BitfieldDeviceParameterId(0b00000010, 3);
		public static readonly BitfieldDeviceParameterId SetChanPanLockBitfield
			= new BitfieldDeviceParameterId(0b00000001, 4);
		public static readonly BitfieldDeviceParameterId SetChanWidthLockBitfield
			= new BitfieldDeviceParameterId(0b00000010, 5);
		public static readonly BitfieldDeviceParameterId SetChanDistanceLockBitfield
			= new BitfieldDeviceParameterId(0b00000100, 6);
		public static readonly BitfieldDeviceParameterId SetChanElevationLockBitfield
			= new BitfieldDeviceParameterId(0b00001000, 7);
		public static readonly BitfieldDeviceParameterId SetChanAuxSendLockBitfield
			= new BitfieldDeviceParameterId(0b00010000, 8);
		public static readonly BitfieldDeviceParameterId SetMixPanLockBitfield
			= new BitfieldDeviceParameterId(0b00000001, 9);
		public static readonly BitfieldDeviceParameterId SetMixWidthLockBitfield
			= new BitfieldDeviceParameterId(0b00000010, 10);
		public static readonly BitfieldDeviceParameterId SetMixDistanceLockBitfield
			= new BitfieldDeviceParameterId(0b00000100, 11);
		public static readonly BitfieldDeviceParameterId SetMixElevationLockBitfield
			= new BitfieldDeviceParameterId(0b00001000, 12);
		public static readonly BitfieldDeviceParameterId SetMixAuxSendLockBitfield
			= new BitfieldDeviceParameterId(0b00010000, 13);
		public static readonly BitfieldDeviceParameterId SetChanRightPanLockBitfield
			= new BitfieldDeviceParameterId(0b00000001, 14);
		public static readonly BitfieldDeviceParameterId SetChanRightWidthLockBitfield
			= new BitfieldDeviceParameterId(0b00000010, 15);
		public static readonly BitfieldDeviceParameterId SetChanRightDistanceLockBitfield
			= new BitfieldDeviceParameterId(0b00000100, 16);
		public static readonly BitfieldDeviceParameterId SetChanRightElevationLockBitfield
			= new BitfieldDeviceParameterId(0b00001000, 17);
		public static readonly BitfieldDeviceParameterId SetChanRightAuxSendLockBitfield
			= new BitfieldDeviceParameterId(0b00010000, 18);
		public static readonly BitfieldDeviceParameterId SetMixRightPanLockBitfield
			= new BitfieldDeviceParameterId(0b00000001, 19);
		public static readonly BitfieldDeviceParameterId SetMixRightWidthLockBitfield
			= new BitfieldDeviceParameterId(0b00000010, 20);
		public static readonly BitfieldDeviceParameterId SetMixRightDistanceLockBitfield
			= new BitfieldDeviceParameterId(0b00000100, 21);
		public static readonly BitfieldDeviceParameterId SetMixRightElevationLockBitfield
			= new BitfieldDeviceParameterId(0b00001000, 22);
		public static readonly BitfieldDeviceParameterId SetMixRightAuxSendLockBitfield
			= new BitfieldDeviceParameterId(0b00010000, 23);

		/// <summary>
		/// The cast to DeviceParameterId is what supplies ParameterType here, so these entries are
		/// counted under whatever type that conversion yields. Each entry's Max is its own mask and
		/// its Min is 0. For example, the aux send lock has a range of 0 to 16. On a lock address,
		/// a value of 0b00001001 has the pan and elevation mask bits set and the others clear.
		/// </summary>
		private static readonly Dictionary<DeviceParameterId, OscDeviceParameterData> s_bitFieldParameterArgs = new Dictionary<DeviceParameterId, OscDeviceParameterData>
		{
			{ IsChanStereoBitfield, new OscDeviceParameterData("Is Chan Stereo", $"{AddressPrefix}/stconfig/src/*", ((DeviceParameterId)IsChanStereoBitfield).ParameterType, OscDataType.IntegerData, 0, 0, IsChanStereoBitfield.BitFieldMask) },
			{ IsChanStereoLinkActiveBitfield, new OscDeviceParameterData("Is Chan Stereo Link Active", $"{AddressPrefix}/stconfig/src/*", ((DeviceParameterId)IsChanStereoLinkActiveBitfield).ParameterType, OscDataType.IntegerData, 0, 0, IsChanStereoLinkActiveBitfield.BitFieldMask) },
			{ IsMixStereoBitfield, new OscDeviceParameterData("Is Mix Stereo", $"{AddressPrefix}/stconfig/mix/*", ((DeviceParameterId)IsMixStereoBitfield).ParameterType, OscDataType.IntegerData, 0, 0, IsMixStereoBitfield.BitFieldMask) },
			{ IsMixStereoLinkActiveBitfield, new OscDeviceParameterData("Is Mix Stereo Link Active", $"{AddressPrefix}/stconfig/mix/*", ((DeviceParameterId)IsMixStereoLinkActiveBitfield).ParameterType, OscDataType.IntegerData, 0, 0, IsMixStereoLinkActiveBitfield.BitFieldMask) },
			{ SetChanPanLockBitfield, new OscDeviceParameterData("Set Chan Pan Lock", $"{AddressPrefix}/lock/src/*", ((DeviceParameterId)SetChanPanLockBitfield).ParameterType, OscDataType.IntegerData, 0, 0, SetChanPanLockBitfield.BitFieldMask) },
			{ SetChanWidthLockBitfield, new OscDeviceParameterData("Set Chan Width Lock", $"{AddressPrefix}/lock/src/*", ((DeviceParameterId)SetChanWidthLockBitfield).ParameterType, OscDataType.IntegerData, 0, 0, SetChanWidthLockBitfield.BitFieldMask) },
			{ SetChanDistanceLockBitfield, new OscDeviceParameterData("Set Chan Distance Lock", $"{AddressPrefix}/lock/src/*", ((DeviceParameterId)SetChanDistanceLockBitfield).ParameterType, OscDataType.IntegerData, 0, 0, SetChanDistanceLockBitfield.BitFieldMask) },
			{ SetChanElevationLockBitfield, new OscDeviceParameterData("Set Chan Elevation Lock", $"{AddressPrefix}/lock/src/*", ((DeviceParameterId)SetChanElevationLockBitfield).ParameterType, OscDataType.IntegerData, 0, 0, SetChanElevationLockBitfield.BitFieldMask) },
			{ SetChanAuxSendLockBitfield, new OscDeviceParameterData("Set Chan Aux Send Lock", $"{AddressPrefix}/lock/src/*", ((DeviceParameterId)SetChanAuxSendLockBitfield).ParameterType, OscDataType.IntegerData, 0, 0, SetChanAuxSendLockBitfield.BitFieldMask) },
			{ SetMixPanLockBitfield, new OscDeviceParameterData("Set Mix Pan Lock", $"{AddressPrefix}/lock/mix/*", ((DeviceParameterId)SetMixPanLockBitfield).ParameterType, OscDataType.IntegerData, 0, 0, SetMixPanLockBitfield.BitFieldMask) },
			{ SetMixWidthLockBitfield, new OscDeviceParameterData("Set Mix Width Lock", $"{AddressPrefix}/lock/mix/*", ((DeviceParameterId)SetMixWidthLockBitfield).ParameterType, OscDataType.IntegerData, 0, 0, SetMixWidthLockBitfield.BitFieldMask) },
			{ SetMixDistanceLockBitfield, new OscDeviceParameterData("Set Mix Distance Lock", $"{AddressPrefix}/lock/mix/*", ((DeviceParameterId)SetMixDistanceLockBitfield).ParameterType, OscDataType.IntegerData, 0, 0, SetMixDistanceLockBitfield.BitFieldMask) },
			{ SetMixElevationLockBitfield, new OscDeviceParameterData("Set Mix Elevation Lock", $"{AddressPrefix}/lock/mix/*", ((DeviceParameterId)SetMixElevationLockBitfield).ParameterType, OscDataType.IntegerData, 0, 0, SetMixElevationLockBitfield.BitFieldMask) },
			{ SetMixAuxSendLockBitfield, new OscDeviceParameterData("Set Mix Aux Send Lock", $"{AddressPrefix}/lock/mix/*", ((DeviceParameterId)SetMixAuxSendLockBitfield).ParameterType, OscDataType.IntegerData, 0, 0, SetMixAuxSendLockBitfield.BitFieldMask) },
			{ SetChanRightPanLockBitfield, new OscDeviceParameterData("Set Chan Right Pan Lock", $"{AddressPrefix}/lockr/src/*", ((DeviceParameterId)SetChanRightPanLockBitfield).ParameterType, OscDataType.IntegerData, 0, 0, SetChanRightPanLockBitfield.BitFieldMask) },
			{ SetChanRightWidthLockBitfield, new OscDeviceParameterData("Set Chan Right Width Lock", $"{AddressPrefix}/lockr/src/*", ((DeviceParameterId)SetChanRightWidthLockBitfield).ParameterType, OscDataType.IntegerData, 0, 0, SetChanRightWidthLockBitfield.BitFieldMask) },
			{ SetChanRightDistanceLockBitfield, new OscDeviceParameterData("Set Chan Right Distance Lock", $"{AddressPrefix}/lockr/src/*", ((DeviceParameterId)SetChanRightDistanceLockBitfield).ParameterType, OscDataType.IntegerData, 0, 0, SetChanRightDistanceLockBitfield.BitFieldMask) },
			{ SetChanRightElevationLockBitfield, new OscDeviceParameterData("Set Chan Right Elevation Lock", $"{AddressPrefix}/lockr/src/*", ((DeviceParameterId)SetChanRightElevationLockBitfield).ParameterType, OscDataType.IntegerData, 0, 0, SetChanRightElevationLockBitfield.BitFieldMask) },
			{ SetChanRightAuxSendLockBitfield, new OscDeviceParameterData("Set Chan Right Aux Send Lock", $"{AddressPrefix}/lockr/src/*", ((DeviceParameterId)SetChanRightAuxSendLockBitfield).ParameterType, OscDataType.IntegerData, 0, 0, SetChanRightAuxSendLockBitfield.BitFieldMask) },
			{ SetMixRightPanLockBitfield, new OscDeviceParameterData("Set Mix Right Pan Lock", $"{AddressPrefix}/lockr/mix/*", ((DeviceParameterId)SetMixRightPanLockBitfield).ParameterType, OscDataType.IntegerData, 0, 0, SetMixRightPanLockBitfield.BitFieldMask) },
			{ SetMixRightWidthLockBitfield, new OscDeviceParameterData("Set Mix Right Width Lock", $"{AddressPrefix}/lockr/mix/*", ((DeviceParameterId)SetMixRightWidthLockBitfield).ParameterType, OscDataType.IntegerData, 0, 0, SetMixRightWidthLockBitfield.BitFieldMask) },
			{ SetMixRightDistanceLockBitfield, new OscDeviceParameterData("Set Mix Right Distance Lock", $"{AddressPrefix}/lockr/mix/*", ((DeviceParameterId)SetMixRightDistanceLockBitfield).ParameterType, OscDataType.IntegerData, 0, 0, SetMixRightDistanceLockBitfield.BitFieldMask) },
			{ SetMixRightElevationLockBitfield, new OscDeviceParameterData("Set Mix Right Elevation Lock", $"{AddressPrefix}/lockr/mix/*", ((DeviceParameterId)SetMixRightElevationLockBitfield).ParameterType, OscDataType.IntegerData, 0, 0, SetMixRightElevationLockBitfield.BitFieldMask) },
			{ SetMixRightAuxSendLockBitfield, new OscDeviceParameterData("Set Mix Right Aux Send Lock", $"{AddressPrefix}/lockr/mix/*", ((DeviceParameterId)SetMixRightAuxSendLockBitfield).ParameterType, OscDataType.IntegerData, 0, 0, SetMixRightAuxSendLockBitfield.BitFieldMask) }
		};

		/// <summary>
		/// No-argument IDs take numbers 0 to 5 under ParameterType.None.
		/// </summary>
		public static readonly DeviceParameterId SessionChangedNoArgument
			= new DeviceParameterId(ParameterType.None, 0, false);
		public static readonly DeviceParameterId SetSelectionToChanNoArgument
			= new DeviceParameterId(ParameterType.None, 1, false);
		public static readonly DeviceParameterId SetSelectionToMixNoArgument
			= new DeviceParameterId(ParameterType.None, 2, false);
		public static readonly DeviceParameterId SetSelectionToSelectionGroupNoArgument
			= new DeviceParameterId(ParameterType.None, 3, false);
		public static readonly DeviceParameterId SetSelectionToMultipleNoArgument
			= new DeviceParameterId(ParameterType.None, 4, false);
		public static readonly DeviceParameterId SetSelectionToNoneNoArgument
			= new DeviceParameterId(ParameterType.None, 5, false);

		/// <summary>
		/// These entries use OscDataType.None with colour 0 and a range of 0 to 0. Their type,
		/// None, has no case in GetTotalParameterCounts, so they add to none of the totals.
		/// </summary>
		private static readonly Dictionary<DeviceParameterId, OscDeviceParameterData> s_noArgumentParameterArgs = new Dictionary<DeviceParameterId, OscDeviceParameterData>
		{
			{ SessionChangedNoArgument, new OscDeviceParameterData("Session Changed", $"{AddressPrefix}/Console/Session/!", SessionChangedNoArgument.ParameterType, OscDataType.None, 0, 0, 0) },
			{ SetSelectionToChanNoArgument, new OscDeviceParameterData("Set Selection to Source", $"{AddressPrefix}/sel/src/*", SetSelectionToChanNoArgument.ParameterType, OscDataType.None, 0, 0, 0) },
			{ SetSelectionToMixNoArgument, new OscDeviceParameterData("Set Selection to Source", $"{AddressPrefix}/sel/mix/*", SetSelectionToMixNoArgument.ParameterType, OscDataType.None, 0, 0, 0) },
			{ SetSelectionToSelectionGroupNoArgument, new OscDeviceParameterData("Set Selection to Selection Group", $"{AddressPrefix}/sel/grp/*", SetSelectionToSelectionGroupNoArgument.ParameterType, OscDataType.None, 0, 0, 0) },
			{ SetSelectionToMultipleNoArgument, new OscDeviceParameterData("Set Selection to Multiple", $"{AddressPrefix}/sel/multiple", SetSelectionToMultipleNoArgument.ParameterType, OscDataType.None, 0, 0, 0) },
			{ SetSelectionToNoneNoArgument, new OscDeviceParameterData("Set Selection to None", $"{AddressPrefix}/sel/none", SetSelectionToNoneNoArgument.ParameterType, OscDataType.None, 0, 0, 0) }
		};

		/// <summary>
		/// Runs once, before the first use of any static member or the first instance is created.
		/// By then all static field initializers have run in the order they appear, so each table
		/// already exists and holds the IDs declared above it. Moving a table above the IDs it uses
		/// would make it read those IDs before they are assigned.
		/// </summary>
		static LisaOscProtocol()
		{
			s_allDictionaries = new List<Dictionary<DeviceParameterId, OscDeviceParameterData>>
			{
				s_stringParameterArgs,
				s_realParameterArgs,
				s_intParameterArgs,
				s_bitFieldParameterArgs,
				s_noArgumentParameterArgs
			};

			// Must run after s_allDictionaries is assigned, because GetTotalParameterCounts reads
			// the list. Without the bitfield entries, whose type comes from the conversion, the
			// totals are 39 real, 3 toggle switch, 1 integer and 4 string. Each bitfield entry
			// adds to whichever of those totals its type matches.
			GetTotalParameterCounts(out var realParams, out var toggleSwitchParams, out var integerParams, out var stringParams);
			TotalRealParameters = realParams;
			TotalToggleSwitchParameters = toggleSwitchParams;
			TotalIntParameters = integerParams;
			TotalStringParameters = stringParams;
		}

		/// <summary>
		/// Passed on as given; the port numbers are not derived from anything in this class.
		/// </summary>
		public int? DefaultIncomingPort { get; } = 8811;

		public int? DefaultHostRxPort { get; } = 8880;

		/// <summary>
		/// True here, like DeviceNameIsReadonly, while IncomingPortIsReadonly and
		/// CustomAddressesAllowed have no initializer and so are always false.
		/// </summary>
		public bool HostRxPortIsReadonly { get; } = true;

		public bool DeviceNameIsReadonly { get; } = true;

		public string DefaultName { get; } = "L-ISA";

		/// <summary>
		/// Internal, so only code in this assembly can create instances. All instances share the
		/// same static tables and totals.
		/// </summary>
		internal LisaOscProtocol() { }

		public OscDeviceType DeviceType => OscDeviceType.Lisa;

		public ParameterEchoBehaviour ParameterEchoBehaviour => ParameterEchoBehaviour.Never;

		/// <summary>
		/// The four totals are get-only static properties, so the static constructor is the only
		/// place that sets them.
		/// </summary>
		public static int TotalStringParameters { get; }

		public static int TotalRealParameters { get; }

		public static int TotalIntParameters { get; }

		public static int TotalToggleSwitchParameters { get; }

		public bool IncomingPortIsReadonly { get; }

		public bool CustomAddressesAllowed { get; }

		/// <summary>
		/// Registers every entry of every table with the given settings, passing only data type,
		/// address, Min and Max; the display name and LED colour are not passed. Parameter links
		/// are added only after every parameter has been registered. A null argument fails with a
		/// NullReferenceException at the first AddParameterSettings call.
		/// </summary>
		public void PreconfigureOscAddressSettings(OscDeviceSettings oscDeviceSettings)
		{
			// Two nested foreach loops share one body; the inner loop visits each key and value
			// pair of the current table.
			foreach (var dictionary in s_allDictionaries)
			foreach (var kvp in dictionary)
			{
				var paramData = kvp.Value;
				var param = kvp.Key;
				oscDeviceSettings.AddParameterSettings(param, paramData.DataType, paramData.Address, paramData.Min, paramData.Max);
			}

			// The links go onto the device that the settings object exposes, not onto the settings
			// themselves.
			AddParameterLinks(oscDeviceSettings.Device);
		}

		/// <summary>
		/// Each link here joins exactly the IDs whose table entries share one address, and every
		/// address used by more than one entry has a link. A new parameter that reuses an existing
		/// address needs a matching link here to keep that rule.
		/// </summary>
		private void AddParameterLinks(TranslatingOscDevice device)
		{
			// Joins the string and integer heartbeat IDs, which have different parameter types but
			// share the session filename address.
			device.AddParameterLink(new ParameterLink(HeartbeatString, HeartbeatInt));

			// ReSharper disable InconsistentNaming
			device.AddParameterLink(new ParameterLink(SetSelectionPanMin, SetSelectionPanMax));
			device.AddParameterLink(new ParameterLink(SetSelectionWidthMin, SetSelectionWidthMax));
			device.AddParameterLink(new ParameterLink(SetSelectionDistanceMin, SetSelectionDistanceMax));
			device.AddParameterLink(new ParameterLink(SetSelectionElevationMin, SetSelectionElevationMax));
			device.AddParameterLink(new ParameterLink(SetSelectionAuxSendMin, SetSelectionAuxSendMax));
			// The stereo links pair mask 0b01 with mask 0b10 on the same channel or mix
			// configuration address.
			device.AddParameterLink(new ParameterLink(IsChanStereoBitfield, IsChanStereoLinkActiveBitfield));
			device.AddParameterLink(new ParameterLink(IsMixStereoBitfield, IsMixStereoLinkActiveBitfield));

			// Each of the four lock links groups five IDs whose masks, 0b00001 to 0b10000, fill
			// the low five bits of one shared address.
			device.AddParameterLink(new ParameterLink(
				SetChanPanLockBitfield, 
				SetChanWidthLockBitfield, 
				SetChanDistanceLockBitfield, 
				SetChanElevationLockBitfield, 
				SetChanAuxSendLockBitfield));

			device.AddParameterLink(new ParameterLink(
				SetMixPanLockBitfield,
				SetMixWidthLockBitfield,
				SetMixDistanceLockBitfield,
				SetMixElevationLockBitfield,
				SetMixAuxSendLockBitfield));

			device.AddParameterLink(new ParameterLink(
				SetChanRightPanLockBitfield,
				SetChanRightWidthLockBitfield,
				SetChanRightDistanceLockBitfield,
				SetChanRightElevationLockBitfield,
				SetChanRightAuxSendLockBitfield));

			device.AddParameterLink(new ParameterLink(
				SetMixRightPanLockBitfield,
				SetMixRightWidthLockBitfield,
				SetMixRightDistanceLockBitfield,
				SetMixRightElevationLockBitfield,
				SetMixRightAuxSendLockBitfield));
			// ReSharper restore InconsistentNaming
		}

		/// <summary>
		/// Counts the entries in every table by the ParameterType stored in the entry's value, not
		/// in its key. The switch has no default case, so entries of type None or of any other type
		/// are skipped without error.
		/// </summary>
		private static void GetTotalParameterCounts(out int realParams, out int toggleSwitchParams, out int integerParams, out int stringParams)
		{
			// The chained assignment starts all four counters at zero, which also meets the rule
			// that out parameters are assigned before the method returns.
			realParams = 
				toggleSwitchParams = 
					integerParams = 
						stringParams = 0;

			foreach (var dictionary in s_allDictionaries)
			foreach (var kvp in dictionary)
			{
				switch (kvp.Value.ParameterType)
				{
					case ParameterType.Real:				realParams++;			break;
					case ParameterType.ToggleSwitch:		toggleSwitchParams++;	break;
					case ParameterType.IntegerParameter:	integerParams++;		break;
					case ParameterType.StringParameter:	stringParams++;			break;
				}
			}
		}

		public string GetGetterAddress(string regularAddress) => GetterAddressModifier.Invoke(regularAddress);
	}
}
