/*
 * Keeps a selection of active layer, layer type, bank and tile, and mirrors the layer metadata
 * fetched from the loader onto a set of named assigner functions so displays show colours, names
 * and selection state. The constructor creates one colour, name and select function per User
 * regularity and per Bank regularity, plus single functions for layer type, layer number,
 * send-to-screen and the copy, swap and delete edits. Display input arrives in the nested classes,
 * which call back into the private Update, Set and edit methods; these change the cached layersMd
 * objects and forward changes to the loader. The loader calls the internal LayerDataChanged and
 * BankDataChanged methods to echo changes to displays, and those echoes are dropped unless they
 * concern the active selection. Every Set method ends in PopulateLayersAndBanks, which redraws
 * from layersMd and, when passed true, first reloads layersMd from the loader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.Utils;


namespace GraphicsAssigner
{
	public class MenuItemHelper
	{
		/// <summary>
		/// Source of layer metadata and target of every edit; each forwarded edit carries
		/// activeLayer and activeLayerType.
		/// </summary>
		private readonly ActivatorLoader loader;

		/// <summary>
		/// Prefix prepended to every IO and function name created by this helper and its nested
		/// classes.
		/// </summary>
		private readonly string baseIOName;

		/// <summary>
		/// Given the result of HideDevice or RegisterPackage on each full reload, chosen by the
		/// active layer type.
		/// </summary>
		private readonly BookmarkSerializer idmap;

		/// <summary>
		/// Cached metadata for the active layer, replaced on each PopulateLayersAndBanks(true);
		/// edit methods change these objects in place and then report them to the loader.
		/// </summary>
		private List<LayerMetadata> layersMd;

		/// <summary>
		/// Carries the active layer number out to displays and turns integer input back into
		/// SetActiveLayerNumber.
		/// </summary>
		private readonly EditorQueue idMap;
		/// <summary>
		/// dataMap, layerNameMap and layerSelectMap hold one entry per User regularity, indexed by
		/// regularity minus AssignerRegularityHelper.Min(AssignerRegularity.User), so the minimum
		/// regularity maps to index 0.
		/// </summary>
		private readonly BitmapCollection[] dataMap;
		private readonly TextFileManager[] layerNameMap;
		private readonly ConditionProvider[] layerSelectMap;

		/// <summary>
		/// Reports which layer select button is listed; it subscribes to every entry of
		/// layerSelectMap.
		/// </summary>
		private readonly ViewSet selectedLayerMap;

		private readonly ToolbarCollection[] bankNameMap;

		/// <summary>
		/// Lights when the active bank and tile match the position last reported by the
		/// bank-to-screen control; refreshed at the end of every populate.
		/// </summary>
		private readonly ConnectionService bankToScreenMap;

		/// <summary>
		/// Two layer-type buttons; each full populate lists the one for the active type and unlists
		/// the other.
		/// </summary>
		private readonly MemoryEventArgs[] layerTypeMap = new MemoryEventArgs[2];

		/// <summary>
		/// bankColourMap, bankNameMap and bankSelectMap hold one entry per Bank regularity, indexed
		/// by bank minus the Bank minimum.
		/// </summary>
		private readonly TemplateService[] bankColourMap;
		/// <summary>
		/// Reports which bank select button is listed; it subscribes to every entry of
		/// bankSelectMap.
		/// </summary>
		private readonly ViewSet selectedBank;

		private readonly ServerAttribute[] bankSelectMap;

		/// <summary>
		/// Holds the regulars of the active tile; refilled from bank.Regulars during populate, read
		/// by ResolveConfig and changed by tile edits.
		/// </summary>
		private readonly OptionsProvider regularsService = new OptionsProvider();

		/// <summary>
		/// Number of the active layer; 0 means unset and makes the next full populate ask the
		/// loader for one according to activeLayerType.
		/// </summary>
		private int activeLayer;
		private LayerType activeLayerType;
		/// <summary>
		/// Last number chosen while the type was User, and below it while it was System, so
		/// switching type restores the number last used for that type; both start at 0.
		/// </summary>
		private int activeLayerNum;
		private int activeLayerNumSys;
		/// <summary>
		/// activeBank is matched against LayerNumber and activeTile against BankNumber; both are
		/// 1-based and start at 1.
		/// </summary>
		private int activeBank;
		private int activeTile;

		/// <summary>
		/// Builds every assigner function before setting the selection, then fills the displays
		/// with a full populate, which reads all the map arrays and so must come last.
		/// </summary>
		public MenuItemHelper(string baseIOName, LayerType initialLayerType, ActivatorLoader loader)
		{
			this.baseIOName = baseIOName;
			this.loader = loader;

			idmap = new BookmarkSerializer(baseIOName + "ChannelTileIDsAndNames");

			idMap = new EditorQueue(this);

			// Inclusive range size: for example Min 1 and Max 8 give 8 slots.
			int numRegularities = AssignerRegularityHelper.Max(AssignerRegularity.User) - AssignerRegularityHelper.Min(AssignerRegularity.User) + 1;

			dataMap = new BitmapCollection[numRegularities];
			layerNameMap = new TextFileManager[numRegularities];
			layerSelectMap = new ConditionProvider[numRegularities];
			for (int regularity = AssignerRegularityHelper.Min(AssignerRegularity.User); regularity <= AssignerRegularityHelper.Max(AssignerRegularity.User); ++regularity)
			{
				int index = regularity - AssignerRegularityHelper.Min(AssignerRegularity.User);
				dataMap[index] = new BitmapCollection(this, regularity);
				layerNameMap[index] = new TextFileManager(this, regularity);
				layerSelectMap[index] = new ConditionProvider(this, regularity);
			}

			// Created after the loop because ViewSet subscribes to every button it is given, so
			// layerSelectMap must already be filled.
			selectedLayerMap = new ViewSet(baseIOName + "SelectedLayer", AssignerRegularity.Setup, 0, 0, layerSelectMap);

			// Index 1 and 2 match the switch in MemoryEventArgs.DisposeVector: 1 selects System, 2
			// selects User.
			layerTypeMap[0] = new MemoryEventArgs(this, 1);
			layerTypeMap[1] = new MemoryEventArgs(this, 2);

			int numBanks = AssignerRegularityHelper.Max(AssignerRegularity.Bank) - AssignerRegularityHelper.Min(AssignerRegularity.Bank) + 1;

			bankColourMap = new TemplateService[numBanks];
			bankNameMap = new ToolbarCollection[numBanks];
			bankSelectMap = new ServerAttribute[numBanks];
			for (int bank = AssignerRegularityHelper.Min(AssignerRegularity.Bank); bank <= AssignerRegularityHelper.Max(AssignerRegularity.Bank); ++bank)
			{
				int index = bank - AssignerRegularityHelper.Min(AssignerRegularity.Bank);
				bankColourMap[index] = new TemplateService(this, bank);
				bankNameMap[index] = new ToolbarCollection(this, bank);
				bankSelectMap[index] = new ServerAttribute(this, bank);
			}

			// Created after the bank loop for the same reason as selectedLayerMap.
			selectedBank = new ViewSet(baseIOName + "SelectedBank", AssignerRegularity.Setup, 0, 0, bankSelectMap);

			bankToScreenMap = new ConnectionService(this);

			// These functions are constructed and not kept in fields; each holds a reference to
			// this helper and handles one edit input.
			new CommandProvider(this);
			new XmlFileEditor(this);
			new TreeNodeToken(this);
			new SelectionTable(this);
			new DeploymentProvider(this);
			new XmlFileAttribute(this);
			new SelectionResolver(this);

			// Hands regularsService to the loader under the Regulars suffix of this helper's
			// prefix.
			loader.UnregisterCondition(baseIOName + "Regulars", regularsService);

			// activeLayer 0 makes the first populate take a layer number from the loader; bank and
			// tile start at the first slot.
			activeLayer = 0;
			activeLayerType = initialLayerType;
			activeBank = 1;
			activeTile = 1;

			PopulateLayersAndBanks(true);
		}

		/// <summary>
		/// With layoutChanged true it resolves and reloads layer metadata for activeLayer and
		/// activeLayerType and redraws every layer colour and name; on every call it redraws layer
		/// selection, the banks of the selected layer and the active tile's regulars. Callers that
		/// change only bank or tile pass false and reuse the cached layersMd.
		/// </summary>
		public void PopulateLayersAndBanks(bool layoutChanged)
		{
			if (layoutChanged)
			{
				// A zero layer is resolved here: ConnectCommand for User, InsertSelection for
				// System; for any other type it stays 0.
				if (activeLayer == 0)
				{
					if (activeLayerType == LayerType.User)
					{
						activeLayer = loader.ConnectCommand();
					}
					else if (activeLayerType == LayerType.System)
					{
						activeLayer = loader.InsertSelection();
					}
				}

				idMap.SendToDisplays(new IntValueEventArgs(activeLayer));

				// For User, layerTypeMap[1] (index 2, User) is listed; for System, layerTypeMap[0]
				// (index 1, System) is listed, so the active type's button is always the lit one
				// for these two types.
				switch (activeLayerType)
				{
					case LayerType.User:
						idmap.ShowBookmark(loader.HideDevice());
						layerTypeMap[0].ListDialog = false;
						layerTypeMap[1].ListDialog = true;
						break;
					case LayerType.System:
						idmap.ShowBookmark(loader.RegisterPackage());
						layerTypeMap[0].ListDialog = true;
						layerTypeMap[1].ListDialog = false;
						break;
				}

				// Replaces the cache that the loop below and all edit methods read.
				layersMd = loader.CloseTemplate(activeLayer, activeLayerType);

				foreach(LayerMetadata layer in layersMd)
				{
					// LayerNumber is a User regularity; for example with a minimum of 1, layer 3
					// writes slot 2.
					int index = layer.LayerNumber - AssignerRegularityHelper.Min(AssignerRegularity.User);
					dataMap[index].SendToDisplays(new LedValueEventArgs(LedStatus.On, layer.LayerColour, LedColourType.OFF));
					layerNameMap[index].SendToDisplays(new TextValueEventArgs(layer.LayerName));
				}
			}

			// Runs on every call: only the layer whose LayerNumber equals activeBank is marked
			// selected, and only its banks are drawn. For example activeBank 2 and activeTile 3
			// list layer 2's select button and its bank 3, and load bank 3's regulars into
			// regularsService.
			foreach(LayerMetadata layer in layersMd)
			{
				int index = layer.LayerNumber - AssignerRegularityHelper.Min(AssignerRegularity.User);
				if (layer.LayerNumber == activeBank)
				{
					layerSelectMap[index].ListDialog = true;

					foreach (BankMetadata bank in layer.Banks)
					{
						int index2 = bank.BankNumber - AssignerRegularityHelper.Min(AssignerRegularity.Bank);
						bankColourMap[index2].SendToDisplays(new LedValueEventArgs(LedStatus.On, bank.BankColour, LedColourType.OFF));
						bankNameMap[index2].SendToDisplays(new TextValueEventArgs(bank.BankName));

						if (bank.BankNumber == activeTile)
						{
							bankSelectMap[index2].ListDialog = true;
							regularsService.RebuildServer(bank.Regulars);
						}
						else
						{
							bankSelectMap[index2].ListDialog = false;
						}
					}
				}
				else
				{
					layerSelectMap[index].ListDialog = false;
				}
			}

			// Bank or tile may have changed, so the send-to-screen LED is re-evaluated.
			bankToScreenMap.ProcessImage();
		}

		/// <summary>
		/// Called by a bank colour button: finds bank layerNumber in the layer selected by
		/// activeBank and returns after the first match; nothing happens if no layer or bank
		/// matches.
		/// </summary>
		private void UpdateLayerColour(int layerNumber, LedColourType newColor)
		{
			foreach(LayerMetadata layer in layersMd)
			{
				if (layer.LayerNumber == activeBank)
				{
					foreach (BankMetadata bank in layer.Banks)
					{
						if (bank.BankNumber == layerNumber)
						{
							// The equality check skips the loader call for an unchanged colour.
							if (bank.BankColour != newColor)
							{
								bank.BankColour = newColor;
								loader.RebuildBookmark(activeLayer, activeLayerType, activeBank, layerNumber, newColor);
							}
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Loader echo for a bank colour; layerNumber is used as a Bank regularity here. Changes
		/// for any layer, type or bank other than the active ones are ignored because those banks
		/// are not on the displays.
		/// </summary>
		internal void LayerDataChanged(int layer, LayerType layerType, int bank, int layerNumber, LedColourType ledColour)
		{
			if (layer != activeLayer || layerType != activeLayerType || bank != activeBank)
			{
				return;
			}

			bankColourMap[layerNumber - AssignerRegularityHelper.Min(AssignerRegularity.Bank)].SendToDisplays(new LedValueEventArgs(LedStatus.On, ledColour, LedColourType.OFF));
		}

		/// <summary>
		/// Unlike the colour update, the name is stored and sent to loader.InsertFile even when it
		/// is unchanged.
		/// </summary>
		private void UpdateLayerBankName(int layerNumber, string lyrName)
		{
			foreach(LayerMetadata layer in layersMd)
			{
				if (layer.LayerNumber == activeBank)
				{
					foreach (BankMetadata bank in layer.Banks)
					{
						if (bank.BankNumber == layerNumber)
						{
							bank.BankName = lyrName;
							loader.InsertFile(activeLayer, activeLayerType, activeBank, layerNumber, lyrName);
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Loader echo for a bank name, filtered by active layer, type and bank like the colour
		/// echo.
		/// </summary>
		internal void LayerDataChanged(int layer, LayerType layerType, int bank, int layerNumber, string lyrName)
		{
			if (layer != activeLayer || layerType != activeLayerType || bank != activeBank)
			{
				return;
			}

			bankNameMap[layerNumber - AssignerRegularityHelper.Min(AssignerRegularity.Bank)].SendToDisplays(new TextValueEventArgs(lyrName));
		}

		/// <summary>
		/// Called by a layer colour button; matches layerNumber against LayerNumber across all
		/// cached layers, not only the selected one, and calls the loader only when the colour
		/// differs.
		/// </summary>
		private void UpdateBankLayerColour(int layerNumber, LedColourType newColor)
		{
			foreach(LayerMetadata layer in layersMd)
			{
				if (layer.LayerNumber == layerNumber)
				{
					if (layer.LayerColour != newColor)
					{
						layer.LayerColour = newColor;
						loader.OrderStub(activeLayer, activeLayerType, layerNumber, newColor);
					}
					return;
				}
			}
		}

		/// <summary>
		/// Loader echo for a layer colour; only layer and type are checked since all layers of the
		/// active layer are displayed.
		/// </summary>
		internal void BankDataChanged(int layer, LayerType layerType, int layerNumber, LedColourType ledColour)
		{
			if (layer != activeLayer || layerType != activeLayerType)
			{
				return;
			}

			dataMap[layerNumber - AssignerRegularityHelper.Min(AssignerRegularity.User)].SendToDisplays(new LedValueEventArgs(LedStatus.On, ledColour, LedColourType.OFF));
		}

		/// <summary>
		/// Stores the name unconditionally and forwards it to the loader, stopping at the first
		/// matching layer.
		/// </summary>
		private void UpdateBankLayerName(int layerNumber, string lyrName)
		{
			foreach(LayerMetadata layer in layersMd)
			{
				if (layer.LayerNumber == layerNumber)
				{
					layer.LayerName = lyrName;
					loader.EditEmulator(activeLayer, activeLayerType, layerNumber, lyrName);
					return;
				}
			}
		}

		/// <summary>
		/// Loader echo for a layer name, filtered by active layer and type.
		/// </summary>
		internal void BankDataChanged(int layer, LayerType layerType, int layerNumber, string lyrName)
		{
			if (layer != activeLayer || layerType != activeLayerType)
			{
				return;
			}

			layerNameMap[layerNumber - AssignerRegularityHelper.Min(AssignerRegularity.User)].SendToDisplays(new TextValueEventArgs(lyrName));
		}

		/// <summary>
		/// Compares only the four selection fields; cached metadata and the remembered per-type
		/// numbers are not compared.
		/// </summary>
		internal bool CompareConfig(MenuItemHelper item)
		{
			return item.activeLayer == activeLayer && item.activeLayerType == activeLayerType && item.activeBank == activeBank && item.activeTile == activeTile;
		}

		/// <summary>
		/// Passes false because the layer list does not change, only which layer is drawn as
		/// selected.
		/// </summary>
		private void SetActiveBank(int newBank)
		{
			activeBank = newBank;
			PopulateLayersAndBanks(false);
		}

		private void SetActiveTile(int newTile)
		{
			activeTile = newTile;
			PopulateLayersAndBanks(false);
		}

		/// <summary>
		/// Switching type restores the number last used for that type, which is 0 if that type was
		/// never chosen, so populate then asks the loader for one.
		/// </summary>
		private void SetActiveLayerType(LayerType newType)
		{
			activeLayerType = newType;

			switch (activeLayerType)
			{
				case LayerType.User:
					SetActiveLayerNumber(activeLayerNum);
					break;
				case LayerType.System:
					SetActiveLayerNumber(activeLayerNumSys);
					break;
				// Any other type keeps activeLayer and only reloads.
				default:
					PopulateLayersAndBanks(true);
					break;
			}
		}

		/// <summary>
		/// Records the number under the current type before the full reload; for a type other than
		/// User or System it is not remembered.
		/// </summary>
		private void SetActiveLayerNumber(int newNum)
		{
			activeLayer = newNum;
			switch (activeLayerType)
			{
				case LayerType.User:
					activeLayerNum = activeLayer;
					break;
				case LayerType.System:
					activeLayerNumSys = activeLayer;
					break;
			}
			PopulateLayersAndBanks(true);
		}

		/// <summary>
		/// Turns 1-based source tile indexes into pairs read from regularsService; indexes where
		/// HideMemory returns false are skipped, so the result can be shorter than SourceIndexes.
		/// For example SourceIndexes 1 and 3 query slots 0 and 2.
		/// </summary>
		private List<RegularAndRegularity> ResolveConfig(BankCopyContainer container)
		{
			List<RegularAndRegularity> result = new List<RegularAndRegularity>();
			foreach(int bank in container.SourceIndexes)
			{
				AssignerRegularity bankRegularity;
				int bankRegular;
				if (regularsService.HideMemory(bank - 1, out bankRegular, out bankRegularity))
				{
					result.Add(new RegularAndRegularity(bankRegularity, bankRegular));
				}
			}
			return result;
		}

		/// <summary>
		/// Destination is made 0-based; the loader's bool becomes the LED state in CommandProvider.
		/// </summary>
		private bool LayerUpDown(BankCopyContainer container)
		{
			return loader.ShowPlugin(this, container.DestinationIndex - 1, ResolveConfig(container));
		}

		/// <summary>
		/// Source indexes are 1-based positions in layersMd; with an empty cache an empty list is
		/// passed on.
		/// </summary>
		private bool LayerSingleLeftRight(BankCopyContainer container)
		{
			List<LayerMetadata> lyrs = new List<LayerMetadata>();
			if (layersMd.Count > 0)
			{
				foreach(int bnk in container.SourceIndexes)
				{
					lyrs.Add(layersMd[bnk - 1]);
				}
			}
			return loader.SplitServer(this, lyrs, container.DestinationIndex - 1);
		}

		/// <summary>
		/// Collects banks by 1-based position from the selected layer together with its LayerId; if
		/// no layer matches activeBank, lyrId stays null and the list is empty.
		/// </summary>
		private bool BankLeftRight(BankCopyContainer container)
		{
			List<BankMetadata> banks = new List<BankMetadata>();
			string lyrId = null;
			foreach (LayerMetadata layer in layersMd)
			{
				if (layer.LayerNumber == activeBank)
				{
					foreach (int index in container.SourceIndexes)
					{
						banks.Add(layer.Banks[index - 1]);
					}
					lyrId = layer.LayerId;
					break;
				}
			}
			return loader.IncreaseMenu(this, lyrId, banks, container.DestinationIndex - 1);
		}

		/// <summary>
		/// Copies name, colour and each bank's name, colour and regulars from each source layer
		/// onto consecutive cached layers starting at 0-based destination; sources that would land
		/// past the end of layersMd are dropped. A target with the same LayerId as its source is
		/// left alone. Target banks beyond the source's bank count keep their data. It returns true
		/// in every path.
		/// </summary>
		internal bool ButtonLeftRight(List<LayerMetadata> layers, int destination)
		{
			for (int i = 0; i < layers.Count; ++i)
			{
				LayerMetadata src = layers[i];

				if (destination + i < layersMd.Count)
				{
					LayerMetadata dest = layersMd[destination + i];

					if (src.LayerId != dest.LayerId)
					{
						dest.LayerName = src.LayerName;
						dest.LayerColour = src.LayerColour;

						for (int j = 0; j < dest.Banks.Count; ++j)
						{
							if (j < src.Banks.Count)
							{
								BankMetadata srcBank = src.Banks[j];
								BankMetadata destBank = dest.Banks[j];

								destBank.BankName = srcBank.BankName;
								destBank.BankColour = srcBank.BankColour;
								// A new list of new pairs, so later changes to one bank's regulars
								// do not reach the other.
								destBank.Regulars = new List<RegularAndRegularity>();
								foreach (RegularAndRegularity rp in srcBank.Regulars)
								{
									destBank.Regulars.Add(new RegularAndRegularity(rp.Regularity, rp.Regular));
								}

								// Each changed bank is reported to the loader on its own.
								loader.NavigateDockingPane(activeLayer, dest.LayerId, destBank);
							}
						}
					}
				}
			}

			return true;
		}


		/// <summary>
		/// Copies the given banks into the selected layer from 0-based destination on, dropping
		/// those past its last bank. Returns false only when the banks come from the selected layer
		/// itself, checked by LayerId; otherwise true, including when no layer matches.
		/// </summary>
		internal bool ButtonLeftRight(string layerId, List<BankMetadata> banks, int destination)
		{
			foreach(LayerMetadata layer in layersMd)
			{
				if (layer.LayerNumber == activeBank)
				{
					if (layer.LayerId == layerId)
					{
						return false;
					}

					for (int i = 0; i < banks.Count; ++i)
					{
						BankMetadata src = banks[i];
						if (i + destination < layer.Banks.Count)
						{
							BankMetadata dest = layer.Banks[i + destination];
							dest.BankName = src.BankName;
							dest.BankColour = src.BankColour;
							dest.Regulars = new List<RegularAndRegularity>();
							foreach(RegularAndRegularity rp in src.Regulars)
							{
								dest.Regulars.Add(new RegularAndRegularity(rp.Regularity, rp.Regular));
							}
							loader.NavigateDockingPane(activeLayer, layer.LayerId, dest);
						}
					}
					break;
				}
			}

			return true;
		}


		/// <summary>
		/// Applies the same ReplacePlugin(dest, src) to the live regularsService and, through the
		/// static overload, to the active tile's stored regulars, then reports that bank. Only the
		/// first source index is used; for example source 4 and destination 1 give ReplacePlugin(0,
		/// 3). Returns false when no active tile bank is found.
		/// </summary>
		private bool BankReverseTile(BankCopyContainer container)
		{
			int src = container.SourceIndexes[0] - 1;
			int dest = container.DestinationIndex - 1;
			regularsService.ReplacePlugin(dest, src);
			foreach(LayerMetadata layer in layersMd)
			{
				if (layer.LayerNumber == activeBank)
				{
					foreach (BankMetadata bank in layer.Banks)
					{
						if (bank.BankNumber == activeTile)
						{
							OptionsProvider.ReplacePlugin(bank.Regulars, dest, src);
							loader.NavigateDockingPane(activeLayer, layer.LayerId, bank);
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Swaps on-tile flag, colour, name and regulars between two banks of the selected layer by
		/// 0-based position, not BankNumber; regulars lists are exchanged by reference.
		/// Out-of-range positions end the search with no change.
		/// </summary>
		private bool BankSwapTile(BankCopyContainer container)
		{
			int src = container.SourceIndexes[0] - 1;
			int dest = container.DestinationIndex - 1;
			foreach(LayerMetadata layer in layersMd)
			{
				if (layer.LayerNumber == activeBank)
				{
					if (src < 0 || src >= layer.Banks.Count || dest < 0 || dest >= layer.Banks.Count)
						break;

					bool tmpCts = layer.Banks[src].BankOnTile;
					LedColourType tmpLyrClr = layer.Banks[src].BankColour;
					string tmpLyrNme = layer.Banks[src].BankName;
					List<RegularAndRegularity> tmpLyrRP = layer.Banks[src].Regulars;

					layer.Banks[src].BankOnTile = layer.Banks[dest].BankOnTile;
					layer.Banks[src].BankColour = layer.Banks[dest].BankColour;
					layer.Banks[src].BankName = layer.Banks[dest].BankName;
					layer.Banks[src].Regulars = layer.Banks[dest].Regulars;

					layer.Banks[dest].BankOnTile = tmpCts;
					layer.Banks[dest].BankColour = tmpLyrClr;
					layer.Banks[dest].BankName = tmpLyrNme;
					layer.Banks[dest].Regulars = tmpLyrRP;

					loader.NavigateDockingPane(activeLayer, layer.LayerId, layer.Banks[src]);
					loader.NavigateDockingPane(activeLayer, layer.LayerId, layer.Banks[dest]);
					// Called once after both banks are reported.
					loader.UnregisterFunction(false, true);
					break;
				}
			}

			return true;
		}

		/// <summary>
		/// Swaps colour, name and the whole bank list between two cached layers at 0-based
		/// positions; LayerId and LayerNumber stay with their slots. No per-item report is made;
		/// UnregisterFunction(true, true) is the only loader call.
		/// </summary>
		private bool BankSwapBank(BankCopyContainer container)
		{
			int src = container.SourceIndexes[0] - 1;
			int dest = container.DestinationIndex - 1;
			if (src >= 0 && src < layersMd.Count && dest >= 0 && dest < layersMd.Count)
			{
				LedColourType tmpLyrClr = layersMd[src].LayerColour;
				string tmpLyrNme = layersMd[src].LayerName;
				List<BankMetadata> tmpBnks = layersMd[src].Banks;

				layersMd[src].LayerColour = layersMd[dest].LayerColour;
				layersMd[src].LayerName = layersMd[dest].LayerName;
				layersMd[src].Banks = layersMd[dest].Banks;

				layersMd[dest].LayerColour = tmpLyrClr;
				layersMd[dest].LayerName = tmpLyrNme;
				layersMd[dest].Banks = tmpBnks;
				loader.UnregisterFunction(true, true);
			}
			return true;
		}

		/// <summary>
		/// First shifts BarIndexes to 0-based in place, so the container passed in is changed.
		/// Layers whose LayerNumber is in LayerIndexes have every bank cleared and are reset to
		/// INTENSEYELLOW and "User " plus the number. In the selected layer, banks whose BankNumber
		/// is in BankIndexes are cleared, and otherwise the active tile loses only the listed bars.
		/// change is true only when a whole layer was reset.
		/// </summary>
		private void BankDeleteLayer(TileDeleteContainer container)
		{
			for(int i = 0; i < container.BarIndexes.Count; ++i)
			{
				container.BarIndexes[i] = container.BarIndexes[i] - 1;
			}

			bool change = false;
			foreach (LayerMetadata layer in layersMd)
			{
				if (container.LayerIndexes.IndexOf(layer.LayerNumber) >= 0)
				{
					change = true;
					foreach (BankMetadata bank in layer.Banks)
					{
						// Positions 0 to 11 cover every tile slot of the bank.
						PopulatePicture(layer.LayerId, bank, Enumerable.ToList(Enumerable.Range(0, 12)));

						bank.BankColour = LedColourType.INTENSEYELLOW;
						bank.BankName = string.Empty;
					}
					layer.LayerColour = LedColourType.INTENSEYELLOW;
					layer.LayerName = "User " + layer.LayerNumber;
				}
				else if(layer.LayerNumber == activeBank)
				{
					foreach(BankMetadata bank in layer.Banks)
					{
						if (container.BankIndexes.IndexOf(bank.BankNumber) >= 0)
						{
							PopulatePicture(layer.LayerId, bank, Enumerable.ToList(Enumerable.Range(0, 12)));

							bank.BankColour = LedColourType.INTENSEYELLOW;
							bank.BankName = string.Empty;
						}
						else if (bank.BankNumber == activeTile && Enumerable.Any(container.BarIndexes))
						{
							PopulatePicture(layer.LayerId, bank, container.BarIndexes);
						}
					}
				}
			}
			loader.UnregisterFunction(change, true);
		}

		/// <summary>
		/// Applies ToggleAssistant to the listed positions of the bank's regulars, then reports the
		/// bank to the loader.
		/// </summary>
		private void PopulatePicture(string layerId, BankMetadata bank, List<int> tiles)
		{
			OptionsProvider.ToggleAssistant(bank.Regulars, tiles);
			loader.NavigateDockingPane(activeLayer, layerId, bank);
		}

		/// <summary>
		/// Updates the live regularsService first and then the stored regulars of the active tile
		/// so both match, then reports the bank; if no active tile bank exists only the live copy
		/// changes.
		/// </summary>
		internal void SearchPaneChange(int regularity, List<RegularAndRegularity> newRegularAndRegularity)
		{
			regularsService.RebuildServer(regularity, newRegularAndRegularity);

			foreach(LayerMetadata layer in layersMd)
			{
				if (layer.LayerNumber == activeBank)
				{
					foreach (BankMetadata bank in layer.Banks)
					{
						if (bank.BankNumber == activeTile)
						{
							OptionsProvider.RebuildServer(bank.Regulars, regularity, newRegularAndRegularity);

							loader.NavigateDockingPane(activeLayer, layer.LayerId, bank);
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Layer colour slot for one User regularity; colour input goes to UpdateBankLayerColour
		/// with this slot's Regular, other value types are ignored.
		/// </summary>
		private class BitmapCollection : AssignerFunction
		{
			private readonly MenuItemHelper parent;

			public BitmapCollection(MenuItemHelper parent, int inRegular) : base(parent.baseIOName + "LayerColour", AssignerRegularity.User, inRegular, 0, DisplayAs.COLOURINDEXEDIRONLY)
            {
                this.parent = parent;
            }

			protected override void Input(ValueEventArgs value)
			{
				EnumValueEventArgs<LedColourType> ledValueEvent = value as EnumValueEventArgs<LedColourType>;
				if (ledValueEvent != null)
				{
					parent.UpdateBankLayerColour(Regular, ledValueEvent.EnumValue);
				}
			}
		}

		/// <summary>
		/// Bank colour slot for one Bank regularity; colour input goes to UpdateLayerColour with
		/// this slot's Regular.
		/// </summary>
		private class TemplateService : AssignerFunction
		{
			private readonly MenuItemHelper parent;

			public TemplateService(MenuItemHelper parent, int inRegular) : base(parent.baseIOName + "BankColour", AssignerRegularity.Bank, inRegular, 0, DisplayAs.COLOURINDEXEDIRONLY)
            {
                this.parent = parent;
            }

			protected override void Input(ValueEventArgs value)
			{
				EnumValueEventArgs<LedColourType> ledValueEvent = value as EnumValueEventArgs<LedColourType>;
				if (ledValueEvent != null)
				{
					parent.UpdateLayerColour(Regular, ledValueEvent.EnumValue);
				}
			}
		}

		/// <summary>
		/// Layer name slot; text input goes to UpdateBankLayerName with this slot's Regular.
		/// </summary>
		private class TextFileManager : AssignerFunction
		{
			private readonly MenuItemHelper parent;

			public TextFileManager(MenuItemHelper parent, int inRegular) : base(parent.baseIOName + "LayerName", AssignerRegularity.User, inRegular, 0, DisplayAs.Label)
            {
                this.parent = parent;
            }

			protected override void Input(ValueEventArgs value)
			{
				TextValueEventArgs txt = value as TextValueEventArgs;
				if (txt != null)
				{
					parent.UpdateBankLayerName(Regular, txt.TxtValue);
				}
			}
		}

		/// <summary>
		/// Bank name slot; text input goes to UpdateLayerBankName with this slot's Regular.
		/// </summary>
		private class ToolbarCollection : AssignerFunction
		{
			private readonly MenuItemHelper parent;

			public ToolbarCollection(MenuItemHelper parent, int inRegular) : base(parent.baseIOName + "BankName", AssignerRegularity.Bank, inRegular, 0, DisplayAs.Label)
            {
                this.parent = parent;
            }

			protected override void Input(ValueEventArgs value)
			{
				TextValueEventArgs txt = value as TextValueEventArgs;
				if (txt != null)
				{
					parent.UpdateLayerBankName(Regular, txt.TxtValue);
				}
			}
		}

		/// <summary>
		/// Layer select button: listing it makes its Regular the activeBank; unlisting is ignored,
		/// so selection changes only when another button is listed.
		/// </summary>
		private class ConditionProvider : ImageEditor
		{
			private readonly MenuItemHelper parent;

			public ConditionProvider(MenuItemHelper parent, int inRegular) : base(parent.baseIOName + "SelectLayer", inRegular, AssignerRegularity.User, 0, false, false)
            {
                this.parent = parent;
            }

			protected override void DisposeVector(bool isListed)
			{
				if (isListed)
				{
					parent.SetActiveBank(Regular);
				}
			}
		}

		/// <summary>
		/// Screen function that reports the regularity and regular of whichever subscribed button
		/// becomes listed; it ignores its own input.
		/// </summary>
		private class ViewSet : AssignerFunction
		{
			private readonly IEnumerable<ImageEditor> images;

			public ViewSet(string ioName, AssignerRegularity inRegularity, int inRegular, int inIndex, IEnumerable<ImageEditor> images)
				: base(ioName, inRegularity, inRegular, inIndex, DisplayAs.Screen)
            {
                this.images = images;

				foreach (ImageEditor image in this.images)
				{
					image.logToken += SelectImage;
				}
			}

			/// <summary>
			/// Handler for logToken; reports only when the button is listed and returns true in
			/// every case.
			/// </summary>
			private bool SelectImage(ImageEditor aer, bool value)
			{
				if (aer.ListDialog)
				{
					SendToDisplays(new RegularityRegularValueEventArgs(aer.Regularity, aer.Regular));
				}
				return true;
			}


			protected override void Input(ValueEventArgs value)
			{
			}
		}

		/// <summary>
		/// Bank select button: listing it makes its Regular the activeTile through SetActiveTile.
		/// </summary>
		private class ServerAttribute : ImageEditor
		{
			private readonly MenuItemHelper parent;

			public ServerAttribute(MenuItemHelper parent, int inRegular) : base(parent.baseIOName + "SelectBank", inRegular, AssignerRegularity.Bank, 0, false, false) 
			{
				this.parent = parent;
			}

			protected override void DisposeVector(bool isListed)
			{
				if (isListed)
				{
					parent.SetActiveTile(Regular);
				}
			}
		}

		/// <summary>
		/// Layer type button identified by Index; listing index 1 selects System and index 2 User,
		/// other indexes do nothing.
		/// </summary>
		private class MemoryEventArgs : ImageEditor
		{
			private readonly MenuItemHelper parent;

			public MemoryEventArgs(MenuItemHelper parent, int inIndex) : base(parent.baseIOName + "LayerType", 0, AssignerRegularity.Setup, inIndex, false, false)
            {
                this.parent = parent;
            }

			protected override void DisposeVector(bool isListed)
			{
				if (isListed)
				{
					switch (Index)
					{
						case 1:
							parent.SetActiveLayerType(LayerType.System);
							break;
						case 2:
							parent.SetActiveLayerType(LayerType.User);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Integer function carrying the active layer number both ways: populate sends it out, and
		/// integer input calls SetActiveLayerNumber, which triggers a full reload.
		/// </summary>
		private class EditorQueue : IntAssignerFunction
		{
			private readonly MenuItemHelper parent;

			public EditorQueue(MenuItemHelper parent) : base(parent.baseIOName + "SelectTile", AssignerRegularity.Setup, 0, 0, DisplayAs.ScreenInvert)
            {
                this.parent = parent;
            }

			public override void IntInput(IntValueEventArgs value)
			{
				parent.SetActiveLayerNumber(value.IntValue);
			}
		}

		/// <summary>
		/// Send-to-screen function: it remembers the last position reported by a separate
		/// AutoEventAssignerControl and lights when that position is the start of the active tile
		/// in the selected layer.
		/// </summary>
		private class ConnectionService : AssignerFunction
		{
			private MenuItemHelper parent;
			private AutoEventAssignerControl bankToScreenControl;
			private LayerPositionValueEventArgs toScreenJumpTo;

			public ConnectionService(MenuItemHelper parent) : base(parent.baseIOName + "SendBankToScreen", AssignerRegularity.Setup, 0, 0, DisplayAs.LedBlueTaper)
			{
				this.parent = parent;
				// Every DisplayChanged event on this control stores the reported position and
				// refreshes the LED.
				bankToScreenControl = new AutoEventAssignerControl(parent.baseIOName + "BankToScreenControl", AssignerRegularity.LedBlueTaper, 0, 0);
				bankToScreenControl.DisplayChanged += DeployWindow;
				Assigner.TheAssigner.AssignByName(bankToScreenControl, "AssignBankToScreen", AssignerRegularity.Setup, 0, 1, AssignerFunctionLocation.Internal);
			}

			private void DeployWindow(object sender, ValueEventArgs e)
			{
				// A value of another type is stored as null, after which ProcessImage does
				// nothing.
				toScreenJumpTo = e as LayerPositionValueEventArgs;
				ProcessImage();
			}

			/// <summary>
			/// True when there is nothing to send: no cached layers, no bank or tile, or the active
			/// tile's RebuildStore flag set. The checks run left to right so the index expression
			/// is reached only after the earlier ones fail; here activeBank and activeTile are used
			/// as 1-based positions.
			/// </summary>
			private bool CopyQueue
			{
				get
				{
					return parent.layersMd == null || parent.layersMd.Count <= 0 || parent.activeBank < 1 || parent.activeTile < 1 || parent.layersMd[parent.activeBank - 1].Banks[parent.activeTile - 1].RebuildStore;
				}
			}

			/// <summary>
			/// Sends the selected layer's LayerId and the tile's first position, (activeTile - 1) *
			/// 12, so tile 3 gives 24, then logs the layer name as a user action.
			/// </summary>
			protected override void Input(ValueEventArgs value)
			{
				if (CopyQueue)
				{
					return;
				}

				bankToScreenControl.Send(new LayerPositionValueEventArgs(parent.layersMd[parent.activeBank - 1].LayerId, (parent.activeTile - 1) * 12));

				PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "User requested loading of the bank {0} to screen", parent.layersMd[parent.activeBank - 1].LayerName);
			}

			/// <summary>
			/// Does nothing until a position has been reported. When CopyQueue blocks sending the
			/// LED is off with validity Valid; otherwise validity is Enabled and the LED is on only
			/// when the reported id and position equal what Input would send.
			/// </summary>
			internal void ProcessImage()
			{
				if (toScreenJumpTo != null)
				{
					if (CopyQueue)
					{
						SetInputValidity(InputValidity.Valid, true);
						SetOutputValidity(OutputValidity.Valid, true);
						SendToDisplays(new LedValueEventArgs(LedStatus.Off, LedColourType.OFF, LedColourType.OFF));
					}
					else
					{
						// For example a report of this layer's id at position 12 lights the LED
						// when activeTile is 2.
						if (toScreenJumpTo.LayerName == parent.layersMd[parent.activeBank - 1].LayerId && toScreenJumpTo.LayerIndex == (parent.activeTile - 1) * 12)
						{
							SetInputValidity(InputValidity.Enabled, true);
							SetOutputValidity(OutputValidity.Enabled, true);
							SendToDisplays(new LedValueEventArgs(LedStatus.On, LedColourType.OFF, LedColourType.OFF));
						}
						else
						{
							SetInputValidity(InputValidity.Enabled, true);
							SetOutputValidity(OutputValidity.Enabled, true);
							SendToDisplays(new LedValueEventArgs(LedStatus.Off, LedColourType.OFF, LedColourType.OFF));
						}
					}
				}
			}
		}

		/// <summary>
		/// Each edit function below accepts only BankCopyContainerValueEventArgs carrying a
		/// container and shows the edit's bool result as LED on or off; this one runs LayerUpDown.
		/// </summary>
		private class CommandProvider : AssignerFunction
		{
			private MenuItemHelper parent;

			public CommandProvider(MenuItemHelper parent) : base(parent.baseIOName + "BankEdit", AssignerRegularity.Setup, 0, 0, DisplayAs.LedBlueTaper)
            {
                this.parent = parent;
            }

			protected override void Input(ValueEventArgs value)
			{
				BankCopyContainerValueEventArgs bankMoveContainerArgs = value as BankCopyContainerValueEventArgs;
				if(bankMoveContainerArgs == null)
					return;

				if(bankMoveContainerArgs.BankCopyContainer != null)
				{
					if(parent.LayerUpDown(bankMoveContainerArgs.BankCopyContainer))
					{
						SendToDisplays(new LedValueEventArgs(LedStatus.On, LedColourType.OFF, LedColourType.OFF));
					}
					else
					{
						SendToDisplays(new LedValueEventArgs(LedStatus.Off, LedColourType.OFF, LedColourType.OFF));
					}
				}
			}
		}

		/// <summary>
		/// Runs BankReverseTile on the active tile's regulars.
		/// </summary>
		private class XmlFileEditor : AssignerFunction
		{
			private readonly MenuItemHelper parent;

			public XmlFileEditor(MenuItemHelper parent): base(parent.baseIOName + "BankArrange", AssignerRegularity.Setup, 0, 0, DisplayAs.LedBlueTaper)
            {
                this.parent = parent;
            }

			protected override void Input(ValueEventArgs value)
			{
				BankCopyContainerValueEventArgs bankMoveContainerArgs = value as BankCopyContainerValueEventArgs;
				if(bankMoveContainerArgs == null)
					return;

				if(bankMoveContainerArgs.BankCopyContainer != null)
				{
					if(parent.BankReverseTile(bankMoveContainerArgs.BankCopyContainer))
					{
						SendToDisplays(new LedValueEventArgs(LedStatus.On, LedColourType.OFF, LedColourType.OFF));
					}
					else
					{
						SendToDisplays(new LedValueEventArgs(LedStatus.Off, LedColourType.OFF, LedColourType.OFF));
					}
				}
			}
		}

		/// <summary>
		/// Runs BankSwapTile within the selected layer.
		/// </summary>
		private class XmlFileAttribute : AssignerFunction
		{
			private readonly MenuItemHelper parent;

			public XmlFileAttribute(MenuItemHelper parent): base(parent.baseIOName + "BankSideDrop", AssignerRegularity.Setup, 0, 0, DisplayAs.LedBlueTaper)
            {
                this.parent = parent;
            }

			protected override void Input(ValueEventArgs value)
			{
				BankCopyContainerValueEventArgs bankMoveContainerArgs = value as BankCopyContainerValueEventArgs;
				if(bankMoveContainerArgs == null)
					return;

				if(bankMoveContainerArgs.BankCopyContainer != null)
				{
					if(parent.BankSwapTile(bankMoveContainerArgs.BankCopyContainer))
					{
						SendToDisplays(new LedValueEventArgs(LedStatus.On, LedColourType.OFF, LedColourType.OFF));
					}
					else
					{
						SendToDisplays(new LedValueEventArgs(LedStatus.Off, LedColourType.OFF, LedColourType.OFF));
					}
				}
			}
		}

		/// <summary>
		/// Runs BankSwapBank between two cached layers.
		/// </summary>
		private class SelectionResolver :AssignerFunction
		{
			private readonly MenuItemHelper parent;

			public SelectionResolver(MenuItemHelper parent) : base(parent.baseIOName + "LayerSideDrop", AssignerRegularity.Setup, 0, 0, DisplayAs.LedBlueTaper)
            {
                this.parent = parent;
            }

			protected override void Input(ValueEventArgs value)
			{
				BankCopyContainerValueEventArgs bankMoveContainerArgs = value as BankCopyContainerValueEventArgs;
				if(bankMoveContainerArgs == null)
					return;

				if(bankMoveContainerArgs.BankCopyContainer != null)
				{
					if(parent.BankSwapBank(bankMoveContainerArgs.BankCopyContainer))
					{
						SendToDisplays(new LedValueEventArgs(LedStatus.On, LedColourType.OFF, LedColourType.OFF));
					}
					else
					{
						SendToDisplays(new LedValueEventArgs(LedStatus.Off, LedColourType.OFF, LedColourType.OFF));
					}
				}
			}
		}

		/// <summary>
		/// Accepts only TileDeleteContainerValueEventArgs and runs BankDeleteLayer; no LED is sent
		/// since that method returns nothing.
		/// </summary>
		private class TreeNodeToken : AssignerFunction
		{
			private readonly MenuItemHelper parent;

			public TreeNodeToken(MenuItemHelper parent): base(parent.baseIOName + "BankDelete", AssignerRegularity.Setup, 0, 0, DisplayAs.LedBlueTaper)
            {
                this.parent = parent;
            }

			protected override void Input(ValueEventArgs value)
			{
				TileDeleteContainerValueEventArgs tileDeleteContainerArgs = value as TileDeleteContainerValueEventArgs;
				if(tileDeleteContainerArgs == null)
					return;

				if(tileDeleteContainerArgs.TileDeleteContainer != null)
				{
					parent.BankDeleteLayer(tileDeleteContainerArgs.TileDeleteContainer);
				}
			}
		}

		/// <summary>
		/// Runs LayerSingleLeftRight with the cached layers at the source positions.
		/// </summary>
		private class SelectionTable : AssignerFunction
		{
			private readonly MenuItemHelper parent;

			public SelectionTable(MenuItemHelper parent): base(parent.baseIOName + "LayerDragDrop", AssignerRegularity.Setup, 0, 0, DisplayAs.LedBlueTaper)
            {
                this.parent = parent;
            }

			protected override void Input(ValueEventArgs value)
			{
				BankCopyContainerValueEventArgs bankMoveContainerArgs = value as BankCopyContainerValueEventArgs;
				if(bankMoveContainerArgs == null)
					return;

				if(bankMoveContainerArgs.BankCopyContainer != null)
				{
					if(parent.LayerSingleLeftRight(bankMoveContainerArgs.BankCopyContainer))
					{
						SendToDisplays(new LedValueEventArgs(LedStatus.On, LedColourType.OFF, LedColourType.OFF));
					}
					else
					{
						SendToDisplays(new LedValueEventArgs(LedStatus.Off, LedColourType.OFF, LedColourType.OFF));
					}
				}
			}
		}

		/// <summary>
		/// Runs BankLeftRight with banks of the selected layer.
		/// </summary>
		private class DeploymentProvider : AssignerFunction
		{
			private readonly MenuItemHelper parent;

			public DeploymentProvider(MenuItemHelper parent): base(parent.baseIOName + "BankDragDrop", AssignerRegularity.Setup, 0, 0, DisplayAs.LedBlueTaper)
            {
                this.parent = parent;
            }

			protected override void Input(ValueEventArgs value)
			{
				BankCopyContainerValueEventArgs bankMoveContainerArgs = value as BankCopyContainerValueEventArgs;
				if(bankMoveContainerArgs == null)
					return;

				if(bankMoveContainerArgs.BankCopyContainer != null)
				{
					if(parent.BankLeftRight(bankMoveContainerArgs.BankCopyContainer))
					{
						SendToDisplays(new LedValueEventArgs(LedStatus.On, LedColourType.OFF, LedColourType.OFF));
					}
					else
					{
						SendToDisplays(new LedValueEventArgs(LedStatus.Off, LedColourType.OFF, LedColourType.OFF));
					}
				}
			}
		}
	}
}
