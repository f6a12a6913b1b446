/*
 * A lazily created singleton, reached through AddCommand, that forwards naming changes to
 * BitmapConverter. The static constructor runs on first use of the type and subscribes to the path
 * number map viewer, so a map change for a sub-host regularity renames all of that regularity's
 * domains. CheckComponent subscribes to a path's name block, so each name change renames that
 * block's domain.
 */
using System;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.ConsoleIO;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UtilsLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.PatchRouting;
 
namespace AudioServer
{
	class ToolbarAttribute
	{
		static readonly Lazy<ToolbarAttribute> instance;
 
		static ToolbarAttribute()
		{
			instance = new Lazy<ToolbarAttribute>();
			PathNumMapViewer.TheViewer.MapChanged += OnMapChanged;
		}
	 
		public ToolbarAttribute()
		{
			
		}
 
		public static ToolbarAttribute AddCommand
		{
			get
			{
				return instance.Value;
			}
		}
 
		public void CheckComponent(Path path)
		{
			PriroraAssert.Assert(path != null, "path != null");
 
			NameBlock block = BitmapConverter.QuoteActivity(path);
			// Paths without a name block are ignored.
			if (block == null)
			{
				return;
			}
 
			block.NameChanged += OnBlockChanged;
		}
 
		static void OnMapChanged(object sender, AssignerRegularityEventArgs e)
		{
			var regularity = e.Regularity;
			if (regularity.MapsToSubHostId())
			{
				BitmapConverter.CleanAspect(regularity);
			}
		}
 
		static void OnBlockChanged(object sender, EventArgs e)
		{
			NameBlock block = sender as NameBlock;
			PriroraAssert.Assert(block != null, "nameProcessingBlock != null");
 
			BitmapConverter.CheckComponent(block);
		}
	}
}
