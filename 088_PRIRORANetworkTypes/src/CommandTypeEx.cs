/*
 * Groups CommandType values into fixed sets (local and remote user file commands, loads, saves,
 * templates, modal-dialog and status-bar commands) and answers membership questions through
 * extension methods. The sets are private HashSets built once in the static initialiser; the
 * public properties hand out fresh list copies so callers cannot alter them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.NetworkTypes {
	/// <summary>
	/// Where CommandType is a simple way to quickly express one of the globally agreed upon command type captions
	/// contained in the client and server, this class collects these and extends them as much as is possible 
	/// using extension methods. The class can then be used to determine command types and quickly dispatch or route 
	/// them appropriately.
	/// </summary>
	public static class CommandTypeEx {
		#region Public Properties

		/// <summary>
		/// Each property access builds a new List from its set, so the caller owns the result; its
		/// order follows HashSet enumeration and is not defined.
		/// </summary>
		public static IReadOnlyList<CommandType> AllValidCommandTypes => s_allCommandTypes.Except(new[] { CommandType.Unknown }).ToList();

		public static IReadOnlyList<CommandType> AllUserCommandTypes => s_allUserCommandTypes.ToList();

		public static IReadOnlyList<CommandType> AllUserLocalFileCommandTypes => s_allUserLocalFileCommandTypes.ToList();

		public static IReadOnlyList<CommandType> AllUserRemoteCommandTypes => s_allUserRemoteFileCommandTypes.ToList();

		public static IReadOnlyList<CommandType> AllLoadCommandTypes => s_allLoadCommandTypes.ToList();

		public static IReadOnlyList<CommandType> AllSaveCommandTypes => s_allSaveCommandTypes.ToList();

		public static IReadOnlyList<CommandType> AllLoadSaveCommandTypes => s_allLoadSaveCommandTypes.ToList();

		public static IReadOnlyList<CommandType> AllModalDialogCommandTypes => s_allModalDialogCommandTypes.ToList();

		public static IReadOnlyList<CommandType> AllStatusNotificationCommandTypes => s_allStatusNotificationCommandTypes.ToList();

		#endregion

		#region Public Functions

		/// <summary>
		/// True for the two local commands (UserSave, UserLoad) and the four remote ones, six
		/// values in all.
		/// </summary>
		public static bool IsUserLoadSaveCmd(this CommandType cmdType) {
			return cmdType.IsLocalUserFileCmd() || cmdType.IsRemoteUserFileCmd();
		}

		public static bool IsLocalUserFileCmd(this CommandType cmdType) {
			return s_allUserLocalFileCommandTypes.Contains(cmdType);
		}

		public static bool IsRemoteUserFileCmd(this CommandType cmdType) {
			return s_allUserRemoteFileCommandTypes.Contains(cmdType);
		}

		/// <summary>
		/// The load and save sets together hold the same six values as the user command sets.
		/// </summary>
		public static bool IsLoadOrSaveCmd(this CommandType cmdType) {
			return s_allLoadSaveCommandTypes.Contains(cmdType);
		}

		/// <summary>
		/// Goes through AllModalDialogCommandTypes, so each call copies the set to a list before
		/// searching it; the answer is the same as membership in s_allModalDialogCommandTypes.
		/// </summary>
		public static bool NeedsModalDialog(this CommandType cmdType) {
			return AllModalDialogCommandTypes.Contains(cmdType);
		}

		/// <summary>
		/// True for every CommandType except Unknown and CheckUnsaved; for example, Clear gives
		/// true.
		/// </summary>
		public static bool NeedsStatusBarIndicator(this CommandType cmdType) {
			return s_allStatusNotificationCommandTypes.Contains(cmdType);
		}

		public static bool IsTemplateCommand(this CommandType cmdType) {
			return s_allTemplateCommandTypes.Contains(cmdType);
		}

		#endregion

		#region Data

		/// <summary>
		/// Every declared enum value; the HashSet collapses any members that share a number.
		/// </summary>
		static readonly HashSet<CommandType> s_allCommandTypes = Enum.GetValues(typeof(CommandType)).Cast<CommandType>().ToHashSet();
		static readonly HashSet<CommandType> s_allUserLocalFileCommandTypes = new HashSet<CommandType> {
			CommandType.UserSave,
			CommandType.UserLoad
		};

		static readonly HashSet<CommandType> s_allUserRemoteFileCommandTypes = new HashSet<CommandType> {
			CommandType.UserRemoteLoad,
			CommandType.UserRemoteSave,
			CommandType.UserRemoteLoadTemplate,
			CommandType.UserRemoteSaveTemplate
		};
		static readonly HashSet<CommandType> s_allLoadCommandTypes = new HashSet<CommandType> {
			CommandType.UserRemoteLoad,
			CommandType.UserLoad,
			CommandType.UserRemoteLoadTemplate
		};

		static readonly HashSet<CommandType> s_allSaveCommandTypes = new HashSet<CommandType> {
			CommandType.UserRemoteSave,
			CommandType.UserSave,
			CommandType.UserRemoteSaveTemplate
		};

		/// <summary>
		/// Static initialisers run in textual order, so these derived sets must stay below the sets
		/// they read. Otherwise the type initialiser would meet a null set and fail.
		/// </summary>
		static readonly HashSet<CommandType> s_allLoadSaveCommandTypes = new HashSet<CommandType>(s_allLoadCommandTypes.Concat(s_allSaveCommandTypes));
		static readonly HashSet<CommandType> s_allUserCommandTypes = s_allUserLocalFileCommandTypes.Concat(s_allUserRemoteFileCommandTypes).ToHashSet();

		static readonly HashSet<CommandType> s_allModalDialogCommandTypes = new HashSet<CommandType> {
			CommandType.UserLoad,
			CommandType.UserSave,
			CommandType.UserRemoteLoad,
			CommandType.UserRemoteSave,
			CommandType.UserRemoteLoadTemplate,
			CommandType.UserRemoteSaveTemplate,
			CommandType.Clear,
			CommandType.ClientRestore,
			CommandType.ClientCopy,
			CommandType.SafeShutdown,
			CommandType.UserRemoteNotesUpdate
		};
		/// <summary>
		/// Both template commands are also in the remote file, load or save, and modal-dialog sets.
		/// </summary>
		static readonly HashSet<CommandType> s_allTemplateCommandTypes = new HashSet<CommandType> {
			CommandType.UserRemoteLoadTemplate,
			CommandType.UserRemoteSaveTemplate
		};

		/// <summary>
		/// Derived from s_allCommandTypes, so new enum members get a status-bar indicator unless
		/// they are added to the exclusion array.
		/// </summary>
		static readonly HashSet<CommandType> s_allStatusNotificationCommandTypes = s_allCommandTypes.Except(new[] { CommandType.Unknown, CommandType.CheckUnsaved }).ToHashSet();

		#endregion
	}
}
