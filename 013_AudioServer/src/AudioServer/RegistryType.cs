/*
 * Answers the automation system's questions about what is automated by default. A static
 * constructor builds two lookup sets once: the qualifying regularities and every section of every
 * automation block. Both default checks are plain set lookups. The playback thread id comes from
 * the attached player, or is null when none is set. BuildAutomatedEntity wraps a storage in a new
 * AutomatedEntity.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.Automation;
using PRIRORA.AssignerLib;

namespace AudioServer
{
	/// <summary>
	/// Implementation of IGenericStorageAutomator for the TTM
	/// </summary>
	internal class RegistryType : IGenericStorageAutomator
	{
		private static readonly HashSet<AutoSection> nameToken;

		private static readonly HashSet<AssignerRegularity> reasonCount;

		private StubStream syncObjectLength;

		static RegistryType()
		{
			// The filter keeps master regularities other than NotSet, and Concat then appends
			// NotSet. The set therefore holds NotSet whatever IsMasterRegularity returns for it.
			reasonCount = new HashSet<AssignerRegularity>(
				((AssignerRegularity[])System.Enum.GetValues(typeof(AssignerRegularity)))
				.Where(nameToken => nameToken.IsMasterRegularity() &&
					!(nameToken == AssignerRegularity.NotSet ||
					nameToken == AssignerRegularity.NotSet ||
					nameToken == AssignerRegularity.NotSet ||
					nameToken == AssignerRegularity.NotSet ||
					nameToken == AssignerRegularity.NotSet ||
					nameToken == AssignerRegularity.NotSet))
				.Concat(new[] { AssignerRegularity.NotSet }));

			// Sections are gathered from all blocks, and a section reached through more than one
			// block is stored once by the HashSet.
			nameToken = new HashSet<AutoSection>();
			foreach (AutoBlock block in AutoSectionAutoBlockMap.Blocks)
			{
				foreach (AutoSection section in block.GetAutoSections())
				{
					nameToken.Add(section);
				}
			}
		}

		/// <summary>
		/// Gets the automated functions.
		/// </summary>
		public static IReadOnlyList<AssignerRegularity> DisposeStream => reasonCount.ToArray();

		/// <summary>
		/// Gets or sets the automation player.
		/// </summary>
		internal StubStream AutomationPlayer
		{
			get => syncObjectLength;
			set => syncObjectLength = value;
		}

		/// <inheritdoc/>
		int? IGenericStorageAutomator.PlaybackThreadId => AutomationPlayer?.PlaybackThreadId;

		/// <inheritdoc/>
		bool IGenericStorageAutomator.RegularityShouldBeAutomatedByDefault(AssignerRegularity regularity)
		{
			// Membership in the static set decides the default, so the answer is the same for
			// every instance.
			return reasonCount.Contains(regularity);
		}

		/// <inheritdoc/>
		bool IGenericStorageAutomator.AutoSectionShouldBeAutomatedByDefault(AutoSection section)
		{
			// A section counts as automated by default only when some block in
			// AutoSectionAutoBlockMap lists it.
			return nameToken.Contains(section);
		}

		/// <inheritdoc/>
		IAutomatedEntity IGenericStorageAutomator.BuildAutomatedEntity(SnapshotStorageGenericStorage reference)
		{
			return new PRIRORA.AudioServer.Automation.AutomatedEntity(reference);
		}
	}
}
