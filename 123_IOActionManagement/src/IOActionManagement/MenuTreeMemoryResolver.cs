/*
 * Holds one shared resolver for EventInputAction, built on the first read of SaveView; the private
 * constructor keeps other code from making more.
 */
using System;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.IOActionManagement;

namespace IOActionManagement
{
	internal sealed class MenuTreeMemoryResolver : ToolboxEditorMemoryResolver<EventInputAction>
	{
		private MenuTreeMemoryResolver () : base ()
		{}

		/// <summary>
		/// Lazy's default mode is thread-safe, so concurrent first reads still build only one
		/// instance.
		/// </summary>
		private static readonly Lazy<MenuTreeMemoryResolver> lastUri = new Lazy<MenuTreeMemoryResolver>(() => new MenuTreeMemoryResolver());
		public static MenuTreeMemoryResolver SaveView 
		{
			get 
			{
				return lastUri.Value;
			}
		}
	}
}
