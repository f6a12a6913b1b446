/*
 * Validates commands and payload lengths against static tables built once in the static
 * constructor. validCommands lists the accepted command bytes, and maxLengths and minLengths give
 * each command's inclusive length range. UpdateStream tests membership and SelectAction tests the
 * range. SelectAction indexes both dictionaries directly, so it must only be called for a command
 * that UpdateStream accepts, because any other byte throws KeyNotFoundException.
 */
namespace SyncCard
{
	using System;
	using System.Collections.Generic;

	public class PackageProviderRegistryTree
	{
		public const int urlList = 3;

		public const int cancelInitialized = 256;

		public const byte parentVersion = 252;

		public const int childUrl = 0;

		public const int userDataID = 1;

		public const int categoryID = 2;

		public const byte keywordsCount = 0;

		public const byte queryCache = 1;

		public const byte containerCollection = 2;

		public const byte categoryEnabled = 3;

		public const byte lineList = 4;

		public const byte namesLength = 5;

		public const byte userDataInitialized = 6;

		public const byte variableCollection = 7;

		public const byte userDataCollection = 8;

		public const byte rootValues = 9;

		public const byte keywordsPosition = 32;

		public const byte rootWindow = 33;

		public const byte filterInitialized = 34;

		public const byte uriToken = 35;

		public const byte handlerCollection = 36;

		public const byte wrapperLength = 37;

		public const byte nodePosition = 38;

		public const byte userData = 39;

		public const byte colorList = 40;

		public const byte nextFont = 41;

		public const byte syncObjectInitialized = 42;

		public const byte lockSet = 43;

		public const byte lastOptions = 112;

		public const byte outputList = 113;

		public const byte nextWrapper = 114;

		public const byte rootWrapper = 115;

		public const byte childId = 116;

		public const byte outputInstance = 117;

		public const byte activeVariable = 128;

		public const byte nextUri = 129;

		public const byte captionDisposed = 130;

		public const byte categoryAvailable = 131;

		public const byte timerPosition = 132;

		public const byte childCategory = 133;

		public const byte urlInitialized = 134;

		public const byte variableAvailable = 135;

		public const byte queryCollection = 136;

		public const byte previousId = 137;

		public const byte managerSet = 138;

		public const byte propStoreID = 139;

		public const byte firstLine = 140;

		public const byte dataInstance = 141;

		public const byte propStoreDisposed = 144;

		public const byte valuesID = 145;

		public const byte filterHandle = 146;

		public const byte valuesInstance = 147;

		public const byte userDataToken = 240;

		public const byte rootVariable = 255;

		/// <summary>
		/// Has the same value as lineList.
		/// </summary>
		public const byte fontSet = 4;

		private readonly static HashSet<byte> validCommands;

		private readonly static Dictionary<byte, byte> maxLengths;

		private readonly static Dictionary<byte, byte> minLengths;

		public PackageProviderRegistryTree()
		{
		}

		/// <summary>
		/// Both bounds are inclusive: for command 135, lengths 1 through 252 pass while 0 and 253
		/// fail. Every minimum is at least 1, so length 0 never passes.
		/// </summary>
		public static bool SelectAction(byte command, byte length)
		{
			if (length > PackageProviderRegistryTree.maxLengths[command])
			{
				return false;
			}
			if (length < PackageProviderRegistryTree.minLengths[command])
			{
				return false;
			}
			return true;
		}

		static PackageProviderRegistryTree()
		{
			// These are exactly the constants from activeVariable through valuesInstance plus
			// userDataToken and rootVariable. No other constant value is listed, so UpdateStream
			// returns false for those values, 252 included.
			byte[] commands = new byte[] { 128, 129, 130, 131, 132, 133, 134, 135, 136, 137, 138, 139, 140, 141, 144, 145, 146, 147, 240, 255 };
			PackageProviderRegistryTree.validCommands = new HashSet<byte>(commands);
			// Every command in validCommands must also get an entry here and in minimums, or
			// SelectAction throws for it.
			Dictionary<byte, byte> maximums = new Dictionary<byte, byte>();
			maximums.Add(128, 5);
			maximums.Add(129, 9);
			maximums.Add(130, 4);
			maximums.Add(131, 4);
			maximums.Add(132, 4);
			maximums.Add(133, 4);
			maximums.Add(134, 8);
			maximums.Add(135, 252);
			maximums.Add(136, 252);
			maximums.Add(137, 252);
			maximums.Add(138, 252);
			maximums.Add(139, 1);
			maximums.Add(140, 6);
			maximums.Add(141, 252);
			maximums.Add(144, 8);
			maximums.Add(145, 252);
			maximums.Add(146, 252);
			maximums.Add(147, 1);
			maximums.Add(240, 5);
			maximums.Add(255, 1);
			PackageProviderRegistryTree.maxLengths = maximums;
			// Commands whose maximum is 252 accept any length from 1 up. Every other command has
			// its minimum equal to its maximum, as with 5 for 128 and 9 for 129, so only that
			// exact length passes.
			Dictionary<byte, byte> minimums = new Dictionary<byte, byte>();
			minimums.Add(128, 5);
			minimums.Add(129, 9);
			minimums.Add(130, 4);
			minimums.Add(131, 4);
			minimums.Add(132, 4);
			minimums.Add(133, 4);
			minimums.Add(134, 8);
			minimums.Add(135, 1);
			minimums.Add(136, 1);
			minimums.Add(137, 1);
			minimums.Add(138, 1);
			minimums.Add(139, 1);
			minimums.Add(140, 6);
			minimums.Add(141, 1);
			minimums.Add(144, 8);
			minimums.Add(145, 1);
			minimums.Add(146, 1);
			minimums.Add(147, 1);
			minimums.Add(240, 5);
			minimums.Add(255, 1);
			PackageProviderRegistryTree.minLengths = minimums;
		}

		/// <summary>
		/// Returns false rather than throwing for unknown bytes, which makes it the check to run
		/// before SelectAction.
		/// </summary>
		public static bool UpdateStream(byte command)
		{
			return PackageProviderRegistryTree.validCommands.Contains(command);
		}
	}
}
