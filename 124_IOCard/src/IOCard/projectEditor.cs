/*
 * Holds a fixed table of five entries, each pairing a BitmapHelper value with an IconDesigner key
 * and a flag, all false here. SearchComponent turns the table into a dictionary keyed by
 * IconDesigner. Its symbols are created by the given card through HideClient and named after the
 * key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.IOCard
{
	internal struct ProjectEditor
	{
		private static readonly ProjectEditor[] uriHandle;
		private readonly BitmapHelper queryID;
		private readonly IconDesigner activeFont;
		private readonly bool sessionCache;

		private static Func<ProjectEditor, IconDesigner> pathCache;

		public BitmapHelper SortPlugin
		{
			get
			{
				return queryID;
			}
		}

		public IconDesigner UncheckAction
		{
			get
			{
				return activeFont;
			}
		}

		public bool ExitXmlFile
		{
			get
			{
				return sessionCache;
			}
		}

		private ProjectEditor(BitmapHelper queryID, IconDesigner activeFont, bool sessionCache)
		{
			this = new ProjectEditor();
			this.queryID = queryID;
			this.activeFont = activeFont;
			this.sessionCache = sessionCache;
		}

		public static Dictionary<IconDesigner, IODevice.Memory.SymbolToken> SearchComponent(FileType queryID)
		{
			var settings = new OutlineSettings();
			settings.queryID = queryID;
			var projects = uriHandle;
			if (pathCache == null)
			{
				pathCache = UncheckRegistry;
			}
			// ToDictionary throws on a repeated key, so each IconDesigner may appear only once in
			// the table; the key selector is cached in pathCache after the first call.
			return projects.ToDictionary(pathCache, settings.AttachFile);
		}

		private static IconDesigner UncheckRegistry(ProjectEditor queryID)
		{
			return queryID.UncheckAction;
		}

		static ProjectEditor()
		{
			uriHandle = new[]
			{
				new ProjectEditor(BitmapHelper.uriHandle, IconDesigner.PhantomPower, false),
				new ProjectEditor(BitmapHelper.pathCache, IconDesigner.Attention, false),
				new ProjectEditor(BitmapHelper.uriCache, IconDesigner.Pad, false),
				new ProjectEditor(BitmapHelper.previousHandler, IconDesigner.HpfIn, false),
				new ProjectEditor(BitmapHelper.activePropStore, IconDesigner.Limiter, false)
			};
		}

		private sealed class OutlineSettings
		{
			public FileType queryID;

			public IODevice.Memory.SymbolToken AttachFile(ProjectEditor queryID)
			{
				// Passes the entry's flag as the third argument and always false as the fourth.
				return this.queryID.HideClient(queryID.UncheckAction.ToString(), queryID.SortPlugin, queryID.ExitXmlFile, false);
			}
		}
	}
}
