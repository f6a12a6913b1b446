/*
 * Gathers the DSP sources and destinations that a primary Blacklight port driver exposes through
 * its MADI connectors. Both properties pick a selector for each connector, flatten all connectors'
 * entries in driver order and keep at most the Blacklight channel count of the port driver's own
 * sample rate. In the live family each connector's share is first cut to the MADI channel count of
 * the environment's current sample rate, so two separate sample rates can bound the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.DspIO;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.IODevice;

namespace PRIRORA.Blacklight
{
	internal sealed class DriveLayout
	: DisposableObject
	{
		private SampleRate CurrentSampleRate()
		{
			// A missing sample rate yields default(SampleRate) instead of throwing.
			return this. environment.SampleRateStatus.SampleRate.GetValueOrDefault();
		}
	
		private
	readonly
	IBlacklightEnvironment environment;
	
		private
	readonly
	PrimaryBlacklightPortDriver portDriver;
	
		public
		DriveLayout (
	PrimaryBlacklightPortDriver
	portDriver, 
	IBlacklightEnvironment
	environment)
		{
			PriroraAssert. Assert(portDriver != null);
			this. portDriver =
	portDriver;
			this. environment =
	environment;
		}
	
		private
	static
	IEnumerable<T>
		CollectFromConnectors<T> (
	PrimaryBlacklightPortDriver
	portDriver, 
	Func<MadiConnector, IEnumerable<T>>
	selector)
		{
			// ToArray runs every selector once, and Take returns all items when the cap exceeds
			// the total. For example, four connectors of 64 entries with a cap of 128 keep only
			// the first two connectors' entries.
			System.Collections.Generic.IEnumerable<T> result = portDriver.MadiOnBlacklight.PrimaryMadiPortDrivers.SelectMany(
				madiPortDriver => selector(madiPortDriver.MadiConnector)).ToArray().Take(
				(int)portDriver.SampleRate.BlacklightConnectionChannelCount())
; 
			return result;
		}
	
		public
	IEnumerable<IDspSource>
		DspSources {
		get {
			Func<MadiConnector, IEnumerable<IDspSource>> selector;
			if (Options.Options.IsLiveFamily)
	{
				selector = TakeMadiInputs;
			}
			else
	{
				selector = connector => connector.AllRoutableInputs;
			}
			IEnumerable<IDspSource> result = CollectFromConnectors(this. portDriver, selector);
			PriroraAssert. Assert(result != null);
			return result;
		}
	}
	
	public
	IEnumerable<IDspDest>
		DspDests {
		get {
			Func<MadiConnector, IEnumerable<IDspDest>> selector;
			if (Options.Options.IsLiveFamily)
	{
				selector = TakeMadiOutputs;
			}
			else
	{
				selector = connector => connector.AllRoutableOutputs;
			}
			IEnumerable<IDspDest> result = CollectFromConnectors(this. portDriver, selector);
			PriroraAssert. Assert(result != null);
			return result;
		}
	}
	
		private
	IEnumerable<IDspSource>
		TakeMadiInputs (
	MadiConnector
	connector)
		{
			System.Collections.Generic.IEnumerable<IDspSource> result = connector.AllRoutableInputs.Take(
				(int)this. CurrentSampleRate().MadiConnectionChannelCount());
			return result;
		}
	
		private
	IEnumerable<IDspDest>
		TakeMadiOutputs (
	MadiConnector
	connector)
		{
			System.Collections.Generic.IEnumerable<IDspDest> result = connector.AllRoutableOutputs.Take(
				(int)this. CurrentSampleRate().MadiConnectionChannelCount());
			return result;
		}
		
	}
		
}
