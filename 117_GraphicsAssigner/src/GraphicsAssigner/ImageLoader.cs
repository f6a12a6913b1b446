/*
 * Keeps an editable, cached view of the layers and banks of one tile, loaded from a
 * DeviceServerLayout, and exposes it through nested assigner functions: one set per layer regular,
 * one per bank regular, and a few that act on the whole view. Input to those functions reaches
 * private setters and selectors here, which change the cached LayerMetadata objects in place and
 * then pass each change to the device layout. The internal methods go the other way and repaint
 * displays only when the change concerns the current tile, the layer type and, for banks, the
 * selected layer. RemoveResource is the central refresh, so the constructor must finish its first
 * load before any selection or edit arrives, because every other method reads _layerMetadatas.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.GenericFunctionLib;

namespace GraphicsAssigner
{
  /// <summary>
  /// Every function name this class creates starts with _namePrefix. The nested functions hold a
  /// reference back to the loader and call its private members directly.
  /// </summary>
  public class ImageLoader
  {
    private readonly string _namePrefix;
    private readonly DeviceServerLayout _deviceServerLayout;
    /// <summary>
    /// Holds the regulars of the selected bank. RemoveResource fills it with SplitAspect, the drag,
    /// arrange and path-edit methods read or change it, and the constructor hands it to the device
    /// layout through DisposeReference.
    /// </summary>
    private readonly ServerLayoutServerLayout _configurationServerLayout = new ServerLayoutServerLayout();
    /// <summary>
    /// Receives the result of CloseEditor or ClearPackage, depending on the layer type, on every
    /// metadata reload.
    /// </summary>
    private readonly ContextInvoker _contextInvoker;
    private readonly SelectTileFunction _selectTileFunction;
    private readonly LayerColourFunction[] _layerColourFunctions;
    private readonly LayerNameFunction[] _layerNameFunctions;
    private readonly SelectLayerFunction[] _selectLayerFunctions;
    /// <summary>
    /// Reports the currently flagged layer select function; the bank counterpart is
    /// _selectedBankFunction.
    /// </summary>
    private readonly SelectedItemFunction _selectedLayerFunction;
    private readonly BankColourFunction[] _bankColourFunctions;
    private readonly BankNameFunction[] _bankNameFunctions;
    private readonly SelectBankFunction[] _selectBankFunctions;
    private readonly SelectedItemFunction _selectedBankFunction;
    private readonly SendBankToScreenFunction _sendBankToScreenFunction;

    /// <summary>
    /// One-based regular of the selected layer, matched against LayerRegular rather than list
    /// positions. SendBankToScreenFunction is the exception: it indexes _layerMetadatas with this
    /// value minus one.
    /// </summary>
    private int _layerRegular;
    private LayerType _layerType;
    /// <summary>
    /// Current tile. Zero means none is set, and RemoveResource(true) then asks the device layout
    /// for one according to _layerType.
    /// </summary>
    private int _tile;
    /// <summary>
    /// One-based regular of the selected bank inside the selected layer, matched against
    /// BankRegular.
    /// </summary>
    private int _bankRegular;
    /// <summary>
    /// Last tile passed to SelectTile while each layer type was active; SelectLayerType restores
    /// it. Only SelectTile writes these, so a tile resolved inside RemoveResource is not recorded,
    /// and a stored zero makes the next switch to that type resolve a tile again.
    /// </summary>
    private int _systemTile;
    private int _userTile;
    /// <summary>
    /// Cached metadata for the current tile and layer type. Only RemoveResource(true) replaces it;
    /// every edit changes these objects in place before telling the device layout.
    /// </summary>
    private List<LayerMetadata> _layerMetadatas;

    /// <summary>
    /// The order of steps matters. The functions and arrays are created first, the selection fields
    /// are set next, and then two loads run, because RemoveResource sends values to
    /// _selectTileFunction, the per-regular arrays and _sendBankToScreenFunction.
    /// </summary>
    public ImageLoader(string namePrefix, LayerType layerType, DeviceServerLayout deviceServerLayout)
    {
      _namePrefix = namePrefix;
      _deviceServerLayout = deviceServerLayout;

      _contextInvoker = new ContextInvoker(namePrefix + "ChannelTileIDsAndNames");

      // This must exist before the first RemoveResource call, which sends the current tile to it.
      _selectTileFunction = new SelectTileFunction(this);

      // Create layer states.
      var layerRegularCount = AssignerRegularityHelper.NumRegulars(AssignerRegularity.Layer);
      // All three arrays are indexed by AssignerRegularityHelper.ToIndex of a layer regular, and
      // RemoveResource and the internal methods use the same mapping.
      _layerColourFunctions = new LayerColourFunction[layerRegularCount];
      _layerNameFunctions = new LayerNameFunction[layerRegularCount];
      _selectLayerFunctions = new SelectLayerFunction[layerRegularCount];

      foreach (var layerRegular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Layer))
      {
        var layerRegularIndex = AssignerRegularityHelper.ToIndex(AssignerRegularity.Layer, layerRegular);

        _layerColourFunctions[layerRegularIndex] = new LayerColourFunction(this, layerRegular);
        _layerNameFunctions[layerRegularIndex] = new LayerNameFunction(this, layerRegular);
        _selectLayerFunctions[layerRegularIndex] = new SelectLayerFunction(this, layerRegular);
      }

      // Watches every layer select function and reports whichever one has AddDevice set;
      // RemoveResource sets that flag for the selected layer only.
      _selectedLayerFunction = new SelectedItemFunction(_namePrefix + "SelectedLayer", AssignerRegularity.System, 0, 0, _selectLayerFunctions);

      // Set LayerType.
      {
        var layerTypeName = namePrefix + "LayerType";
        {
          // Built with the layerType argument. At the end of the constructor, its LoadProcess
          // value decides which type is actually loaded.
          var layerTypeHelper = new LayerTypeFormHelper(this, layerTypeName, layerType);
          // Two switches share the LayerType name, and each maps a single enum value to LED On.
          // They are constructed here without keeping a reference.
          new EnumToSwitch<LayerType>(layerTypeName,
            AssignerRegularity.System, 0, 0,
            _namePrefix + "SelectSystemLayerType",
            new[] { "Sys", "System Layers" },
            new List<LayerType> { LayerType.System },
            new Dictionary<LayerType, LedValueEventArgs>
            {
                { LayerType.System, LedValueEventArgs.On }
            },
            AssignerFunctionLocation.Bottom);

          new EnumToSwitch<LayerType>(layerTypeName,
            AssignerRegularity.System, 0, 0,
            _namePrefix + "SelectUserLayerType",
            new[] { "User", "User Layers" },
            new List<LayerType> { LayerType.User },
            new Dictionary<LayerType, LedValueEventArgs>
            {
                { LayerType.User, LedValueEventArgs.On }
            },
            AssignerFunctionLocation.Bottom);

          // Create bank states.
          var bankRegularCount = AssignerRegularityHelper.NumRegulars(AssignerRegularity.Bank);
          // Sized and filled in the same way as the layer arrays, but indexed by ToIndex of a bank
          // regular.
          _bankColourFunctions = new BankColourFunction[bankRegularCount];
          _bankNameFunctions = new BankNameFunction[bankRegularCount];
          _selectBankFunctions = new SelectBankFunction[bankRegularCount];
          
          foreach (var bankRegular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Bank))
          {
            var bankRegularIndex = AssignerRegularityHelper.ToIndex(AssignerRegularity.Bank, bankRegular);

            _bankColourFunctions[bankRegularIndex] = new BankColourFunction(this, bankRegular);
            _bankNameFunctions[bankRegularIndex] = new BankNameFunction(this, bankRegular);
            _selectBankFunctions[bankRegularIndex] = new SelectBankFunction(this, bankRegular);
          }

          // Watches the bank select functions, so it reports the bank that RemoveResource flagged
          // with AddDevice.
          _selectedBankFunction = new SelectedItemFunction(namePrefix + "SelectedBank", AssignerRegularity.System, 0, 0, _selectBankFunctions);
 
          // Kept in a field because RemoveResource calls its UpdateIndicator after each refresh.
          // The functions built below hold no field here; their Input methods call back into this
          // loader.
          _sendBankToScreenFunction = new SendBankToScreenFunction(this);
          new BankEditFunction(this);
          new BankArrangeFunction(this);
          new BankDeleteFunction(this);
          new LayerDragDropFunction(this);
          new BankDragDropFunction(this);
          new BankSideDropFunction(this);
          new LayerSideDropFunction(this);

          // Passes the shared regulars holder to the device layout under the prefixed name, before
          // anything has filled it.
          deviceServerLayout.DisposeReference(namePrefix + "Regulars", _configurationServerLayout);

          // These defaults hold until SelectLayerType below overrides _layerType. Starting _tile
          // at zero makes the first load resolve a tile.
          _tile = 0;

          _layerType = layerType;
          _layerRegular = 1;
          _bankRegular = 1;

          // To load the Layer Metatdata.
          SelectLayerType(layerTypeHelper.LoadProcess.EnumValue);
          // For System or User, SelectLayerType has already run a full load. With _tile now set,
          // this second call reuses it unless the resolved tile is still zero. For any other type,
          // this is the second identical reload.
          RemoveResource(true);
        }
      }
    }

    /// <summary>
    /// Changes a bank colour only inside the selected layer. The device layout is called only when
    /// the colour actually differs, so repeating the same colour sends nothing. The method stops at
    /// the first matching bank, and an unknown regular changes nothing.
    /// </summary>
    private void SetBankColour(int bankRegular, LedColourType bankColour)
    {
      foreach (var layerMetadata in _layerMetadatas)
      {
        if (layerMetadata.LayerRegular == _layerRegular)
        {
          foreach (var bankMetadata in layerMetadata.Banks)
          {
            if (bankMetadata.BankRegular == bankRegular)
            {
              if (bankMetadata.BankColour != bankColour)
              {
                bankMetadata.BankColour = bankColour;

                // Passes the current tile, type and layer together with the bank regular, so the
                // device layout receives the full address of the bank.
                _deviceServerLayout.SelectCondition(_tile, _layerType, _layerRegular, bankRegular, bankColour);
              }
              return;
            }
          }
        }
      }
    }

    /// <summary>
    /// Called with a bank colour change. It repaints the matching bank colour function only when
    /// all of tile, layer type and layer equal the current selection, because bank states show the
    /// selected layer only.
    /// </summary>
    internal void EditDrive(int tile, LayerType layerType, int layerRegular, int bankRegular, LedColourType bankColour)
    {
      if (tile == _tile && layerType == _layerType && layerRegular == _layerRegular)
      {
        _bankColourFunctions[AssignerRegularityHelper.ToIndex(AssignerRegularity.Bank, bankRegular)].SendToDisplays(new EnumValueEventArgs<LedColourType>(bankColour));
      }
    }

    /// <summary>
    /// Unlike SetBankColour, this has no equality check, so every name input calls IncreaseDomain,
    /// even when the name is unchanged.
    /// </summary>
    private void SetBankName(int bankRegular, string bankName)
    {
      foreach (var layerMetadata in _layerMetadatas)
      {
        if (layerMetadata.LayerRegular == _layerRegular)
        {
          foreach (var bankMetadata in layerMetadata.Banks)
          {
            if (bankMetadata.BankRegular == bankRegular)
            {
              bankMetadata.BankName = bankName;

              _deviceServerLayout.IncreaseDomain(_tile, _layerType, _layerRegular, bankRegular, bankName);

              return;
            }
          }
        }
      }
    }

    /// <summary>
    /// Repaints a bank name under the same three-way match as EditDrive. Names for other tiles,
    /// types or layers are ignored.
    /// </summary>
    internal void CloseFunction(int tile, LayerType layerType, int layerRegular, int bankRegular, string bankName)
    {
      if (tile == _tile && layerType == _layerType && layerRegular == _layerRegular)
      {
        _bankNameFunctions[AssignerRegularityHelper.ToIndex(AssignerRegularity.Bank, bankRegular)].SendToDisplays(new TextValueEventArgs(bankName));
      }
    }

    /// <summary>
    /// Changing only the bank does not reload metadata; RemoveResource(false) repaints the selected
    /// layer's banks and moves the AddDevice flags.
    /// </summary>
    private void SelectBank(int bankRegular)
    {
      _bankRegular = bankRegular;
      RemoveResource(false);
    }

    /// <summary>
    /// Searches every layer, not just the selected one, because each layer has its own colour
    /// function. The device layout is called only when the colour changes.
    /// </summary>
    private void SetLayerColour(int layerRegular, LedColourType layerColour)
    {
      foreach (var layerMetadata in _layerMetadatas)
      {
        if (layerMetadata.LayerRegular == layerRegular)
        {
          if (layerMetadata.LayerColour != layerColour)
          {
            layerMetadata.LayerColour = layerColour;

            _deviceServerLayout.GenerateServer(_tile, _layerType, layerRegular, layerColour);
          }
          return;
        }
      }
    }

    /// <summary>
    /// Checks only the tile and layer type, because layer colour states are shown for every layer
    /// of the tile, not just the selected one.
    /// </summary>
    internal void ChangeGroup(int tile, LayerType layerType, int layerRegular, LedColourType layerColour)
    {
      if (tile == _tile && layerType == _layerType)
      {
        _layerColourFunctions[AssignerRegularityHelper.ToIndex(AssignerRegularity.Layer, layerRegular)].SendToDisplays(new EnumValueEventArgs<LedColourType>(layerColour));
      }
    }

    /// <summary>
    /// Writes the name and calls DisconnectConfig on every input, without comparing it with the old
    /// name.
    /// </summary>
    private void SetLayerName(int layerRegular, string layerName)
    {
      foreach (var layerMetadata in _layerMetadatas)
      {
        if (layerMetadata.LayerRegular == layerRegular)
        {
          layerMetadata.LayerName = layerName;

          _deviceServerLayout.DisconnectConfig(_tile, _layerType, layerRegular, layerName);

          return;
        }
      }
    }

    /// <summary>
    /// Uses the same tile and type match as ChangeGroup, then repaints the name of the given layer.
    /// </summary>
    internal void ProcessTextFile(int tile, LayerType layerType, int layerRegular, string layerName)
    {
      if (tile == _tile && layerType == _layerType)
      {
        _layerNameFunctions[AssignerRegularityHelper.ToIndex(AssignerRegularity.Layer, layerRegular)].SendToDisplays(new TextValueEventArgs(layerName));
      }
    }

    /// <summary>
    /// Like SelectBank, this repaints from the cached metadata without reloading. It relies on the
    /// constructor having filled _layerMetadatas.
    /// </summary>
    private void SelectLayer(int layerRegular)
    {
      _layerRegular = layerRegular;
      RemoveResource(false);
    }

    /// <summary>
    /// System and User restore their last remembered tile through SelectTile, which also reloads.
    /// Any other value reloads with the current _tile.
    /// </summary>
    private void SelectLayerType(LayerType layerType)
    {
      _layerType = layerType;

      if (_layerType == LayerType.System)
      {
        SelectTile(_systemTile);
      }
      else if (_layerType == LayerType.User)
      {
        SelectTile(_userTile);
      }
      else
      {
        RemoveResource(true);
      }
    }

    /// <summary>
    /// With true, it first makes sure a tile is set, publishes it, hands the SaveNetwork result to
    /// the context invoker, reloads the metadata and repaints every layer's colour and name. In
    /// every call, it repaints the banks of the selected layer and moves the AddDevice flags. A
    /// false call before any true call would find _layerMetadatas unset.
    /// </summary>
    public void RemoveResource(bool loadLayerMetadata)
    {
      if (loadLayerMetadata)
      {
        // A nonzero tile is kept. For zero, System asks ResolveVector and User asks
        // GenerateStream; any other type leaves it at zero.
        if (_tile == 0)
        {
          if (_layerType == LayerType.System)
          {
            _tile = _deviceServerLayout.ResolveVector();
          }
          else if (_layerType == LayerType.User)
          {
            _tile = _deviceServerLayout.GenerateStream();
          }
        }

        _selectTileFunction.SendToDisplays(new IntValueEventArgs(_tile));

        // Types other than System and User skip SaveNetwork entirely.
        switch (_layerType)
        {
          case LayerType.System:
            _contextInvoker.SaveNetwork(_deviceServerLayout.CloseEditor());
            break;
          case LayerType.User:
            _contextInvoker.SaveNetwork(_deviceServerLayout.ClearPackage());
            break;
        }

        // Replaces the whole cache, so LayerMetadata objects taken from the old list are no longer
        // the ones later edits change.
        _layerMetadatas = _deviceServerLayout.ExtractNode(_tile, _layerType);

        // Update LayerMetatdata states. 
        foreach (var layerMetadata in _layerMetadatas)
        {
          var layerRegularIndex = AssignerRegularityHelper.ToIndex(AssignerRegularity.Layer, layerMetadata.LayerRegular);

          _layerColourFunctions[layerRegularIndex].SendToDisplays(new EnumValueEventArgs<LedColourType>(layerMetadata.LayerColour));
          _layerNameFunctions[layerRegularIndex].SendToDisplays(new TextValueEventArgs(layerMetadata.LayerName));
        }
      }

      // Update bank states.
      foreach (var layerMetadata in _layerMetadatas)
      {
        // Only the selected layer gets AddDevice true. Its banks are repainted, and the selected
        // bank's regulars are loaded into _configurationServerLayout. Banks of other layers are
        // not sent to the displays.
        var layerRegularIndex = AssignerRegularityHelper.ToIndex(AssignerRegularity.Layer, layerMetadata.LayerRegular);

        if (layerMetadata.LayerRegular == _layerRegular)
        {
          _selectLayerFunctions[layerRegularIndex].AddDevice = true;

          foreach (var bankMetadata in layerMetadata.Banks)
          {
            var bankRegularIndex = AssignerRegularityHelper.ToIndex(AssignerRegularity.Bank, bankMetadata.BankRegular);

            _bankColourFunctions[bankRegularIndex].SendToDisplays(new EnumValueEventArgs<LedColourType>(bankMetadata.BankColour));
            _bankNameFunctions[bankRegularIndex].SendToDisplays(new TextValueEventArgs(bankMetadata.BankName));

            if (bankMetadata.BankRegular == _bankRegular)
            {
              _selectBankFunctions[bankRegularIndex].AddDevice = true;

              _configurationServerLayout.SplitAspect(bankMetadata.Regulars);
            }
            else
            {
              _selectBankFunctions[bankRegularIndex].AddDevice = false;
            }
          }
        }
        else
        {
          _selectLayerFunctions[layerRegularIndex].AddDevice = false;
        }
      }

      // Runs last so the indicator sees the new selection and metadata.
      _sendBankToScreenFunction.UpdateIndicator();
    }

    /// <summary>
    /// True only when both loaders point at the same tile, layer type, layer and bank.
    /// </summary>
    internal bool FormatDialog(ImageLoader other)
    {
      return other._tile == _tile && other._layerType == _layerType && other._layerRegular == _layerRegular && other._bankRegular == _bankRegular;
    }

    /// <summary>
    /// Remembers the tile for the active type before reloading. A zero tile leads RemoveResource to
    /// resolve a new one for that type.
    /// </summary>
    private void SelectTile(int tile)
    {
      _tile = tile;

      if (_layerType == LayerType.System)
      {
        _systemTile = _tile;
      }
      else if (_layerType == LayerType.User)
      {
        _userTile = _tile;
      }

      RemoveResource(true);
    }

    /// <summary>
    /// Dragged path regulars are one-based and converted to zero-based before the query. For
    /// example, [2, 5] asks DisconnectEditor for 1 and 4. Only paths for which it returns true add
    /// an entry, so the result can be shorter than the input or empty.
    /// </summary>
    private List<RegularAndRegularity> GetDraggedRegulars(BankCopyContainer container)
    {
      var regularAndRegularities = new List<RegularAndRegularity>();

      foreach (var clickPathRegular in container.DraggedPathRegulars)
      {
        AssignerRegularity regularity;
        int regular;

        var hasBankOnTile = _configurationServerLayout.DisconnectEditor(clickPathRegular - 1, out regular, out regularity);

        if (hasBankOnTile)
        {
          regularAndRegularities.Add(new RegularAndRegularity(regularity, regular));
        }
      }

      return regularAndRegularities;
    }

    /// <summary>
    /// Destination and dragged paths both arrive one-based and are passed zero-based. The result
    /// comes from ChangeFile.
    /// </summary>
    private bool EditBank(BankCopyContainer container)
    {
      return _deviceServerLayout.ChangeFile(this, container.DestinationPathRegular - 1, GetDraggedRegulars(container));
    }

    /// <summary>
    /// Dragged regulars are taken as one-based positions in the cached list, not as LayerRegular
    /// values. For example, [1, 3] picks the first and third entries. With an empty cache, an empty
    /// list is passed on.
    /// </summary>
    private bool DragDropLayers(BankCopyContainer container)
    {
      var layerMetadatas = new List<LayerMetadata>();

      if (_layerMetadatas.Count > 0)
      {
        foreach (var clickPathRegular in container.DraggedPathRegulars)
        {
          layerMetadatas.Add(_layerMetadatas[clickPathRegular - 1]);
        }
      }

      return _deviceServerLayout.SelectBookmark(this, layerMetadatas, container.DestinationPathRegular - 1);
    }

    /// <summary>
    /// Picks banks by one-based position within the selected layer. If no layer matches
    /// _layerRegular, both the list and layerId stay empty and null when passed to AttachActivator.
    /// </summary>
    private bool DragDropBanks(BankCopyContainer container)
    {
      var bankMetadatas = new List<BankMetadata>();

      string layerId = null;

      foreach (var layerMetadata in _layerMetadatas)
      {
        if (layerMetadata.LayerRegular == _layerRegular)
        {
          foreach (var clickPathRegular in container.DraggedPathRegulars)
          {
            bankMetadatas.Add(layerMetadata.Banks[clickPathRegular - 1]);
          }
          layerId = layerMetadata.LayerId;
          break;
        }
      }

      return _deviceServerLayout.AttachActivator(this, layerId, bankMetadatas, container.DestinationPathRegular - 1);
    }

    /// <summary>
    /// Copies layers into the cache starting at a zero-based position. For example, two layers
    /// dropped at index 3 of a four-layer cache fill position 3, and the second is skipped because
    /// 4 is out of range. Only bank metadata is passed to AddContext; layer name and colour change
    /// only in the cache. It always returns true.
    /// </summary>
    internal bool TestClient(List<LayerMetadata> layerMetadataList, int listClickedLayerIndex)
    {
      for (var j = 0; j < layerMetadataList.Count; ++j)
      {
        var layerMetadata = layerMetadataList[j];

        if (listClickedLayerIndex + j < _layerMetadatas.Count)
        {
          var destLayerMetadata = _layerMetadatas[listClickedLayerIndex + j];
          // A source layer landing on itself, identified by LayerId, is left untouched.
          if (layerMetadata.LayerId != destLayerMetadata.LayerId)
          {
            destLayerMetadata.LayerName = layerMetadata.LayerName;
            destLayerMetadata.LayerColour = layerMetadata.LayerColour;

            // Runs over the destination's banks. Extra source banks are dropped, and extra
            // destination banks keep their contents.
            for (var i = 0; i < destLayerMetadata.Banks.Count; ++i)
            {
              if (i < layerMetadata.Banks.Count)
              {
                var bankMetadata = layerMetadata.Banks[i];

                var destBankMetadata = destLayerMetadata.Banks[i];
                destBankMetadata.BankName = bankMetadata.BankName;
                destBankMetadata.BankColour = bankMetadata.BankColour;
                // A new list with new RegularAndRegularity items, so the destination bank shares
                // no regulars list or items with the source.
                destBankMetadata.Regulars = new List<RegularAndRegularity>();

                foreach (var regular in bankMetadata.Regulars)
                {
                  destBankMetadata.Regulars.Add(new RegularAndRegularity(regular.Regularity, regular.Regular));
                }

                _deviceServerLayout.AddContext(_tile, destLayerMetadata.LayerId, destBankMetadata);
              }
            }
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Copies banks into the selected layer starting at a zero-based bank position, ignoring any
    /// that would fall past its last bank. It returns false only when the source layerId is the
    /// selected layer itself. When no layer is selected, nothing changes and it returns true.
    /// </summary>
    internal bool RebuildNetwork(string layerId, List<BankMetadata> bankMetadataList, int listClickedBankIndex)
    {
      foreach (var layerMetadata in _layerMetadatas)
      {
        if (layerMetadata.LayerRegular == _layerRegular)
        {
          if (layerMetadata.LayerId == layerId)
          {
            return false;
          }

          for (var i = 0; i < bankMetadataList.Count; ++i)
          {
            var bankMetadata = bankMetadataList[i];

            if (i + listClickedBankIndex < layerMetadata.Banks.Count)
            {
              var destBankMetadata = layerMetadata.Banks[i + listClickedBankIndex];
              destBankMetadata.BankName = bankMetadata.BankName;
              destBankMetadata.BankColour = bankMetadata.BankColour;
              destBankMetadata.Regulars = new List<RegularAndRegularity>();

              foreach (var regular in bankMetadata.Regulars)
              {
                destBankMetadata.Regulars.Add(new RegularAndRegularity(regular.Regularity, regular.Regular));
              }

              // Each copied bank is sent on its own, with the selected layer's LayerId.
              _deviceServerLayout.AddContext(_tile, layerMetadata.LayerId, destBankMetadata);
            }
          }

          break;
        }
      }

      return true;
    }

    /// <summary>
    /// The rearrangement is applied to _configurationServerLayout first, and the selected bank then
    /// takes a copy of its Regulars. The holder is already changed when the method returns false
    /// because no selected layer or bank is found.
    /// </summary>
    private bool ArrangeBank(BankCopyContainer container)
    {
      var listClickedBankIndex = container.DestinationPathRegular - 1;
      var clickPathRegulars = container.DraggedPathRegulars;

      var regularAndRegularities = GetDraggedRegulars(container);

      _configurationServerLayout.SearchToolbar(listClickedBankIndex, regularAndRegularities, clickPathRegulars, 2);

      var layerMetadata = _layerMetadatas.FirstOrDefault(IsSelectedLayer);

      if (layerMetadata == null)
      {
        return false;
      }

      var bankMetadata = layerMetadata.Banks.FirstOrDefault(IsSelectedBank);

      if (bankMetadata == null)
      {
        return false;
      }

      // A new list, so later changes to the holder do not show through this bank.
      bankMetadata.Regulars = new List<RegularAndRegularity>(_configurationServerLayout.Regulars);

      _deviceServerLayout.AddContext(_tile, layerMetadata.LayerId, bankMetadata);

      return true;
    }

    /// <summary>
    /// Swaps the name, colour, BankOnTile flag and regulars list of two banks in the selected
    /// layer, both given as one-based positions. BankRegular stays with each position. Out-of-range
    /// positions or a missing selected layer leave everything unchanged, and the method still
    /// returns true.
    /// </summary>
    private bool SwapBanks(BankCopyContainer container)
    {
      var bankRegularToCopy = container.DraggedPathRegulars[0] - 1;
      var bankRegularToPaste = container.DestinationPathRegular - 1;

      foreach (var layerMetadata in _layerMetadatas)
      {
        if (layerMetadata.LayerRegular == _layerRegular)
        {
          if (bankRegularToCopy < 0 || bankRegularToCopy >= layerMetadata.Banks.Count
              || bankRegularToPaste < 0 || bankRegularToPaste >= layerMetadata.Banks.Count)
          {
            break;
          }

          var hasBankOnTile = layerMetadata.Banks[bankRegularToCopy].BankOnTile;
          var bankRegularity = layerMetadata.Banks[bankRegularToCopy].BankColour;
          var bankName = layerMetadata.Banks[bankRegularToCopy].BankName;
          // Only the reference is held here, so the two banks exchange their list objects rather
          // than copies.
          var regulars = layerMetadata.Banks[bankRegularToCopy].Regulars;

          layerMetadata.Banks[bankRegularToCopy].BankOnTile = layerMetadata.Banks[bankRegularToPaste].BankOnTile;
          layerMetadata.Banks[bankRegularToCopy].BankColour = layerMetadata.Banks[bankRegularToPaste].BankColour;
          layerMetadata.Banks[bankRegularToCopy].BankName = layerMetadata.Banks[bankRegularToPaste].BankName;
          layerMetadata.Banks[bankRegularToCopy].Regulars = layerMetadata.Banks[bankRegularToPaste].Regulars;

          layerMetadata.Banks[bankRegularToPaste].BankOnTile = hasBankOnTile;
          layerMetadata.Banks[bankRegularToPaste].BankColour = bankRegularity;
          layerMetadata.Banks[bankRegularToPaste].BankName = bankName;
          layerMetadata.Banks[bankRegularToPaste].Regulars = regulars;

          // Only the bank now at the paste position is passed to AddContext, followed by
          // EnableMethod(false, true).
          _deviceServerLayout.AddContext(_tile, layerMetadata.LayerId, layerMetadata.Banks[bankRegularToPaste]);

          _deviceServerLayout.EnableMethod(false, true);

          break;
        }
      }

      return true;
    }

    /// <summary>
    /// Swaps colour, name and the Banks list between two one-based positions of the cache. LayerId
    /// and LayerRegular stay in place. If either position is out of range, nothing is changed or
    /// sent, and it still returns true.
    /// </summary>
    private bool SwapLayers(BankCopyContainer container)
    {
      var layerRegularToCopy = container.DraggedPathRegulars[0] - 1;
      var layerRegularToPaste = container.DestinationPathRegular - 1;

      if (layerRegularToCopy >= 0 && layerRegularToCopy < _layerMetadatas.Count
          && layerRegularToPaste >= 0 && layerRegularToPaste < _layerMetadatas.Count)
      {
        var layerRegularity = _layerMetadatas[layerRegularToCopy].LayerColour;
        var layerName = _layerMetadatas[layerRegularToCopy].LayerName;
        var banks = _layerMetadatas[layerRegularToCopy].Banks;

        _layerMetadatas[layerRegularToCopy].LayerColour = _layerMetadatas[layerRegularToPaste].LayerColour;
        _layerMetadatas[layerRegularToCopy].LayerName = _layerMetadatas[layerRegularToPaste].LayerName;
        _layerMetadatas[layerRegularToCopy].Banks = _layerMetadatas[layerRegularToPaste].Banks;

        _layerMetadatas[layerRegularToPaste].LayerColour = layerRegularity;
        _layerMetadatas[layerRegularToPaste].LayerName = layerName;
        _layerMetadatas[layerRegularToPaste].Banks = banks;

        // Unlike SwapBanks, no AddContext is sent here. EnableMethod gets true as its first
        // argument.
        _deviceServerLayout.EnableMethod(true, true);
      }

      return true;
    }

    /// <summary>
    /// Applies the same regular and regulars update to the shared holder and to the selected bank's
    /// Regulars, then sends that bank. With no selected layer or bank, only the holder is changed.
    /// </summary>
    internal void UnregisterTextFile(int regular, List<RegularAndRegularity> regulars)
    {
      _configurationServerLayout.SplitAspect(regular, regulars);

      foreach (var layerMetadata in _layerMetadatas)
      {
        if (layerMetadata.LayerRegular == _layerRegular)
        {
          foreach (var bankMetadata in layerMetadata.Banks)
          {
            if (bankMetadata.BankRegular == _bankRegular)
            {
              ServerLayoutServerLayout.SplitAspect(bankMetadata.Regulars, regular, regulars);

              _deviceServerLayout.AddContext(_tile, layerMetadata.LayerId, bankMetadata);

              return;
            }
          }
        }
      }
    }

    /// <summary>
    /// Path regulars arrive one-based and are shifted to zero-based. For example, [1, 4] becomes
    /// [0, 3].
    /// </summary>
    private void DeleteTiles(TileDeleteContainer container)
    {
      var newBankPathRegulars = new List<int>(container.PathRegulars);
      for (var i = 0; i < container.PathRegulars.Count; ++i)
      {
        newBankPathRegulars[i] = container.PathRegulars[i] - 1;
      }

      var needsCommand = false;

      foreach (var layerMetadata in _layerMetadatas)
      {
        // A layer listed for deletion is fully cleared, even if it is the selected one. The else
        // branch handles only the selected layer when that layer is not listed. Other layers are
        // not touched.
        if (container.LayerRegulars.IndexOf(layerMetadata.LayerRegular) >= 0)
        {
          needsCommand = true;

          foreach (var bankMetadata in layerMetadata.Banks)
          {
            // Paths 0 through 11 are removed from each bank before its colour and name are reset.
            RemovePaths(layerMetadata.LayerId, bankMetadata, Enumerable.Range(0, 12).ToList());

            bankMetadata.BankColour = LedColourType.Off;
            bankMetadata.BankName = string.Empty;
          }

          layerMetadata.LayerColour = LedColourType.Off;
          // Resets the name from the regular. For example, layer 3 becomes "User 3".
          layerMetadata.LayerName = "User " + layerMetadata.LayerRegular;
        }
        else if (layerMetadata.LayerRegular == _layerRegular)
        {
          foreach (var bankMetadata in layerMetadata.Banks)
          {
            if (container.BankRegulars.IndexOf(bankMetadata.BankRegular) >= 0)
            {
              RemovePaths(layerMetadata.LayerId, bankMetadata, Enumerable.Range(0, 12).ToList());

              bankMetadata.BankColour = LedColourType.Off;
              bankMetadata.BankName = string.Empty;
            }
            else if (bankMetadata.BankRegular == _bankRegular && newBankPathRegulars.Any())
            {
              // Only the selected bank, and only when that bank is not listed for full deletion,
              // loses the individual paths given in the container.
              RemovePaths(layerMetadata.LayerId, bankMetadata, newBankPathRegulars);
            }
          }
        }
      }

      // needsCommand is true only when at least one whole layer was cleared.
      _deviceServerLayout.EnableMethod(needsCommand, true);
    }

    /// <summary>
    /// Edits the bank's regulars with TestEmulator first, then sends the changed bank, so the
    /// device layout gets the result.
    /// </summary>
    private void RemovePaths(string layerId, BankMetadata bankMetadata, List<int> paths)
    {
      ServerLayoutServerLayout.TestEmulator(bankMetadata.Regulars, paths);

      _deviceServerLayout.AddContext(_tile, layerId, bankMetadata);
    }

    /// <summary>
    /// Predicates used with FirstOrDefault in ArrangeBank to find the current selection.
    /// </summary>
    private bool IsSelectedLayer(LayerMetadata layerMetadata)
    {
      return layerMetadata.LayerRegular == _layerRegular;
    }

    private bool IsSelectedBank(BankMetadata bankMetadata)
    {
      return bankMetadata.BankRegular == _bankRegular;
    }
    
    /// <summary>
    /// Colour wheel for one layer regular. Input goes to SetLayerColour for that regular.
    /// </summary>
    private class LayerColourFunction : AssignerFunction
    {
      private readonly ImageLoader _imageLoader;

      public LayerColourFunction(ImageLoader imageLoader, int regular)
        : base(imageLoader._namePrefix + "LayerColour",
          AssignerRegularity.Layer,
          regular,
          0, DisplayAs.ColourWheel, (ValueEventArgs)null, InputValidity.Valid, OutputValidity.Valid, DisplayUnits.None, LedColourType.White)
      {
        _imageLoader = imageLoader;
      }

      /// <summary>
      /// Reuses PrepareData if present and offers every LedColourType value except White.
      /// </summary>
      protected override void CollatePrepareData()
      {
        if (PrepareData == null)
        {
          PrepareData = new EnumPrepareEventArgs<LedColourType>();
        }

        var enumEventArgs = PrepareData as EnumPrepareEventArgs<LedColourType>;

        enumEventArgs.ValidEnumEntries = Enum.GetValues(typeof(LedColourType)).Cast<LedColourType>()
          .Where(IsSelectableColour).ToArray();

        base.CollatePrepareData();
      }

      /// <summary>
      /// Values of any other type are ignored.
      /// </summary>
      protected override void Input(ValueEventArgs value)
      {
        var enumValueEventArgs = value as EnumValueEventArgs<LedColourType>;

        if (enumValueEventArgs != null)
        {
          _imageLoader.SetLayerColour(Regular, enumValueEventArgs.EnumValue);
        }
      }

      // Apply colour condition.
      private static bool IsSelectableColour(LedColourType colour)
      {
        return colour != LedColourType.White;
      }
    }

    /// <summary>
    /// Same as LayerColourFunction, except that input goes to SetBankColour for its bank regular.
    /// </summary>
    private class BankColourFunction : AssignerFunction
    {
      private readonly ImageLoader _imageLoader;

      public BankColourFunction(ImageLoader imageLoader, int regular)
        : base(imageLoader._namePrefix + "BankColour",
          AssignerRegularity.Bank,
          regular,
          0, DisplayAs.ColourWheel, (ValueEventArgs)null, InputValidity.Valid, OutputValidity.Valid, DisplayUnits.None, LedColourType.White)
      {
        _imageLoader = imageLoader;
      }

      protected override void CollatePrepareData()
      {
        if (PrepareData == null)
        {
          PrepareData = new EnumPrepareEventArgs<LedColourType>();
        }

        var enumEventArgs = PrepareData as EnumPrepareEventArgs<LedColourType>;

        enumEventArgs.ValidEnumEntries = Enum.GetValues(typeof(LedColourType)).Cast<LedColourType>()
          .Where(IsSelectableColour).ToArray();

        base.CollatePrepareData();
      }

      protected override void Input(ValueEventArgs value)
      {
        var enumValueEventArgs = value as EnumValueEventArgs<LedColourType>;

        if (enumValueEventArgs != null)
        {
          _imageLoader.SetBankColour(Regular, enumValueEventArgs.EnumValue);
        }
      }

      // Apply colour condition.
      private static bool IsSelectableColour(LedColourType colour)
      {
        return colour != LedColourType.White;
      }
    }

    /// <summary>
    /// Text field for one layer regular. Text input goes to SetLayerName, and any other value is
    /// ignored.
    /// </summary>
    private class LayerNameFunction : AssignerFunction
    {
      private readonly ImageLoader _imageLoader;

      public LayerNameFunction(ImageLoader imageLoader, int regular)
        : base(imageLoader._namePrefix + "LayerName",
          AssignerRegularity.Layer,
          regular,
          0, DisplayAs.TextField, (ValueEventArgs)null, InputValidity.Valid, OutputValidity.Valid, DisplayUnits.None, LedColourType.White)
      {
        _imageLoader = imageLoader;
      }

      protected override void Input(ValueEventArgs value)
      {
        var textValueEventArgs = value as TextValueEventArgs;

        if (textValueEventArgs != null)
        {
          _imageLoader.SetLayerName(Regular, textValueEventArgs.TxtValue);
        }
      }
    }

    /// <summary>
    /// Text field for one bank regular. Text input goes to SetBankName.
    /// </summary>
    private class BankNameFunction : AssignerFunction
    {
      private readonly ImageLoader _imageLoader;

      public BankNameFunction(ImageLoader imageLoader, int regular)
        : base(imageLoader._namePrefix + "BankName",
          AssignerRegularity.Bank,
          regular,
          0, DisplayAs.TextField, (ValueEventArgs)null, InputValidity.Valid, OutputValidity.Valid, DisplayUnits.None, LedColourType.White)
      {
        _imageLoader = imageLoader;
      }

      protected override void Input(ValueEventArgs value)
      {
        var textValueEventArgs = value as TextValueEventArgs;
        if (textValueEventArgs != null)
        {
          _imageLoader.SetBankName(Regular, textValueEventArgs.TxtValue);
        }
      }
    }

    /// <summary>
    /// Calls SelectLayer with its regular only when IncreaseToolbox reports an initialized list
    /// box.
    /// </summary>
    private class SelectLayerFunction : DockingPaneScope
    {
      private readonly ImageLoader _imageLoader;

      public SelectLayerFunction(ImageLoader imageLoader, int regular)
        : base(imageLoader._namePrefix + "SelectLayer", regular, AssignerRegularity.Layer, 0, false, false)
      {
        _imageLoader = imageLoader;
      }

      protected override void IncreaseToolbox(bool listBoxInitialized)
      {
        if (listBoxInitialized)
        {
          _imageLoader.SelectLayer(Regular);
        }
      }
    }

    /// <summary>
    /// Subscribes to every given select function. A change is reported only from the function whose
    /// AddDevice is true, as its regularity and regular. The handler returns true in every case.
    /// </summary>
    private class SelectedItemFunction : AssignerFunction
    {
      private readonly IEnumerable<DockingPaneScope> _selectFunctions;

      public SelectedItemFunction(string name, AssignerRegularity regularity, int regular, int index,
        IEnumerable<DockingPaneScope> selectFunctions)
        : base(name, regularity, regular, index, DisplayAs.SelectionRequestor, (ValueEventArgs)null, InputValidity.Valid, OutputValidity.Valid, DisplayUnits.None, LedColourType.White)
      {
        _selectFunctions = selectFunctions;

        foreach (var assignerFunction in _selectFunctions)
        {
          assignerFunction.lineAvailable += OnSelectionChanged;
        }
      }

      private bool OnSelectionChanged(DockingPaneScope func, bool listBoxInitialized)
      {
        if (func.AddDevice)
        {
          SendToDisplays(new RegularityRegularValueEventArgs(func.Regularity, func.Regular));
        }

        return true;
      }

      /// <summary>
      /// Input is ignored; this function only sends to displays.
      /// </summary>
      protected override void Input(ValueEventArgs value)
      {
      }
    }

    /// <summary>
    /// Calls SelectBank with its regular only when IncreaseToolbox reports an initialized list box.
    /// </summary>
    private class SelectBankFunction : DockingPaneScope
    {
      private readonly ImageLoader _imageLoader;

      public SelectBankFunction(ImageLoader imageLoader, int regular)
        : base(imageLoader._namePrefix + "SelectBank", regular, AssignerRegularity.Bank, 0, false, false)
      {
        _imageLoader = imageLoader;
      }

      protected override void IncreaseToolbox(bool listBoxInitialized)
      {
        if (listBoxInitialized)
        {
          _imageLoader.SelectBank(Regular);
        }
      }
    }

    private class LayerTypeFormHelper : FormHelper<LayerType>
    {
      private readonly ImageLoader _imageLoader;

      /// <summary>
      /// Starts from the given layer type and allows only System and User.
      /// </summary>
      public LayerTypeFormHelper(ImageLoader imageLoader, string name, LayerType layerType)
        : base(new EnumValueEventArgs<LayerType>(layerType), new[]
        {
          LayerType.System,
          LayerType.User
        })
      {
        _imageLoader = imageLoader;

        ReduceDatabase(new ControlConverter<LayerType>(name, 0, 0, 0, new[] { "Type", "Layer Type" }, this),
          new StubStack(this),
          new DeploymentScope(this));
      }

      /// <summary>
      /// Each update reselects the layer type from LoadProcess, which reloads the tile remembered
      /// for that type.
      /// </summary>
      protected override void UpdateHardware()
      {
        _imageLoader.SelectLayerType(LoadProcess.EnumValue);
      }
    }

    /// <summary>
    /// Shows the current tile that RemoveResource sends. An input value goes to SelectTile, and
    /// zero leads to a freshly resolved tile.
    /// </summary>
    private class SelectTileFunction : IntAssignerFunction
    {
      private readonly ImageLoader _imageLoader;

      public SelectTileFunction(ImageLoader imageLoader)
        : base(imageLoader._namePrefix + "SelectTile", AssignerRegularity.System, 0, 0, DisplayAs.TextIndicator, null, InputValidity.Valid, OutputValidity.Valid)
      {
        _imageLoader = imageLoader;
      }

      public override void IntInput(IntValueEventArgs value)
      {
        _imageLoader.SelectTile(value.IntValue);
      }
    }

    /// <summary>
    /// Asks a separate control to load the selected bank onto the screen, and lights its LED only
    /// while the position last reported by that control matches the current layer and bank.
    /// </summary>
    private class SendBankToScreenFunction : AssignerFunction
    {
      private ImageLoader _imageLoader;
      private AutoEventAssignerControl _bankToScreenControl;
      private LayerPositionValueEventArgs _layerPosition;

      public SendBankToScreenFunction(ImageLoader imageLoader)
        : base(imageLoader._namePrefix + "SendBankToScreen", AssignerRegularity.System, 0, 0, DisplayAs.PotLedSpectrum, null, InputValidity.Valid, OutputValidity.Valid, DisplayUnits.None, LedColourType.White)
      {
        _imageLoader = imageLoader;

        _bankToScreenControl = new AutoEventAssignerControl(imageLoader._namePrefix + "BankToScreenControl", AssignerRegularity.PotLedSpectrum, 0, 0);
        _bankToScreenControl.DisplayChanged += OnDisplayChanged;

        // The control is assigned by name with the DragOpen location, so positions come back
        // through DisplayChanged.
        Assigner.TheAssigner.AssignByName(_bankToScreenControl, "AssignGuiBankToScreen", AssignerRegularity.System, 0, 1, AssignerFunctionLocation.DragOpen);
      }

      /// <summary>
      /// True when no metadata is cached, when either selected regular is below 1, or when the bank
      /// at list positions (layer minus one, bank minus one) has DisconnectAspect set.
      /// </summary>
      private bool IsBankUnavailable
      {
        get
        {
          if (_imageLoader._layerMetadatas == null
              || _imageLoader._layerMetadatas.Count <= 0
              || _imageLoader._layerRegular < 1
              || _imageLoader._bankRegular < 1)
          {
            return true;
          }

          if (_imageLoader._layerMetadatas[_imageLoader._layerRegular - 1].Banks[_imageLoader._bankRegular-1].DisconnectAspect)
          {
            return true;
          }

          return false;
        }
      }

      private void OnDisplayChanged(object sender, ValueEventArgs e)
      {
        // A value of any other type resets the stored position to null, which makes
        // UpdateIndicator do nothing.
        _layerPosition = e as LayerPositionValueEventArgs;
        UpdateIndicator();
      }

      protected override void Input(ValueEventArgs value)
      {
        if (IsBankUnavailable)
        {
          return;
        }

        // The offset is the zero-based bank times 12. For example, bank 3 is sent as 24, together
        // with the selected layer's LayerId.
        _bankToScreenControl.Send(new LayerPositionValueEventArgs(_imageLoader._layerMetadatas[_imageLoader._layerRegular - 1].LayerId, (_imageLoader._bankRegular-1)*12));

        PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "User requested loading of the bank {0} to screen", _imageLoader._layerMetadatas[_imageLoader._layerRegular - 1].LayerName);
      }

      /// <summary>
      /// Does nothing until a position has been reported. An unavailable bank marks both validities
      /// as WarningInvalid and turns the LED off.
      /// </summary>
      internal void UpdateIndicator()
      {
        if (_layerPosition != null)
        {
          if (IsBankUnavailable)
          {
            SetInputValidity(InputValidity.WarningInvalid);
            SetOutputValidity(OutputValidity.WarningInvalid);
            SendToDisplays(LedValueEventArgs.Off);
            return;
          }

          // The reported LayerName is compared with the selected layer's LayerId, and its index
          // with the same offset that Input sends.
          if (_layerPosition.LayerName == _imageLoader._layerMetadatas[_imageLoader._layerRegular - 1].LayerId && _layerPosition.LayerIndex == (_imageLoader._bankRegular-1)*12)
          {
            SetInputValidity(InputValidity.Valid);
            SetOutputValidity(OutputValidity.Valid);
            SendToDisplays(LedValueEventArgs.On);
          }
          else
          {
            SetInputValidity(InputValidity.Valid);
            SetOutputValidity(OutputValidity.Valid);
            SendToDisplays(LedValueEventArgs.Off);
          }
        }
      }
    }
    
    /// <summary>
    /// Passes a bank copy container to EditBank and shows the result as LED On or Off. Other values
    /// and a null container are ignored.
    /// </summary>
    private class BankEditFunction : AssignerFunction
    {
      private ImageLoader _imageLoader;

      public BankEditFunction(ImageLoader imageLoader)
        : base(imageLoader._namePrefix + "BankEdit", AssignerRegularity.System, 0, 0, DisplayAs.PotLedSpectrum, null, InputValidity.Valid, OutputValidity.Valid, DisplayUnits.None, LedColourType.White)
      {
        _imageLoader = imageLoader;
      }

      protected override void Input(ValueEventArgs value)
      {
        var bankCopyContainerValueEventArgs = value as BankCopyContainerValueEventArgs;

        if (bankCopyContainerValueEventArgs == null)
        {
          return;
        }

        if (bankCopyContainerValueEventArgs.BankCopyContainer != null)
        {
          if (_imageLoader.EditBank(bankCopyContainerValueEventArgs.BankCopyContainer))
          {
            SendToDisplays(LedValueEventArgs.On);
          }
          else
          {
            SendToDisplays(LedValueEventArgs.Off);
          }
        }
      }
    }

    /// <summary>
    /// Runs ArrangeBank on a container and shows On or Off. Off appears only when the selected
    /// layer or bank is missing.
    /// </summary>
    private class BankArrangeFunction : AssignerFunction
    {
      private readonly ImageLoader _imageLoader;

      public BankArrangeFunction(ImageLoader imageLoader)
        : base(imageLoader._namePrefix + "BankArrange", AssignerRegularity.System, 0, 0, DisplayAs.PotLedSpectrum, null, InputValidity.Valid, OutputValidity.Valid, DisplayUnits.None, LedColourType.White)
      {
        _imageLoader = imageLoader;
      }

      protected override void Input(ValueEventArgs value)
      {
        var bankCopyContainerValueEventArgs = value as BankCopyContainerValueEventArgs;

        if (bankCopyContainerValueEventArgs == null)
        {
          return;
        }

        if (bankCopyContainerValueEventArgs.BankCopyContainer != null)
        {
          if (_imageLoader.ArrangeBank(bankCopyContainerValueEventArgs.BankCopyContainer))
          {
            SendToDisplays(LedValueEventArgs.On);
          }
          else
          {
            SendToDisplays(LedValueEventArgs.Off);
          }
        }
      }
    }

    /// <summary>
    /// Runs SwapBanks, which always returns true, so any non-null container turns the LED On.
    /// </summary>
    private class BankSideDropFunction : AssignerFunction
    {
      private readonly ImageLoader _imageLoader;

      public BankSideDropFunction(ImageLoader imageLoader)
        : base(imageLoader._namePrefix + "BankSideDrop", AssignerRegularity.System, 0, 0, DisplayAs.PotLedSpectrum, null, InputValidity.Valid, OutputValidity.Valid, DisplayUnits.None, LedColourType.White)
      {
        _imageLoader = imageLoader;
      }

      protected override void Input(ValueEventArgs value)
      {
        var bankCopyContainerValueEventArgs = value as BankCopyContainerValueEventArgs;

        if (bankCopyContainerValueEventArgs == null)
        {
          return;
        }

        if (bankCopyContainerValueEventArgs.BankCopyContainer != null)
        {
          if (_imageLoader.SwapBanks(bankCopyContainerValueEventArgs.BankCopyContainer))
          {
            SendToDisplays(LedValueEventArgs.On);
          }
          else
          {
            SendToDisplays(LedValueEventArgs.Off);
          }
        }
      }
    }

    /// <summary>
    /// Runs SwapLayers, which always returns true, so any non-null container turns the LED On.
    /// </summary>
    private class LayerSideDropFunction : AssignerFunction
    {
      private readonly ImageLoader _imageLoader;

      public LayerSideDropFunction(ImageLoader imageLoader)
        : base(imageLoader._namePrefix + "LayerSideDrop", AssignerRegularity.System, 0, 0, DisplayAs.PotLedSpectrum, null, InputValidity.Valid, OutputValidity.Valid, DisplayUnits.None, LedColourType.White)
      {
        _imageLoader = imageLoader;
      }

      protected override void Input(ValueEventArgs value)
      {
        var bankCopyContainerValueEventArgs = value as BankCopyContainerValueEventArgs;

        if (bankCopyContainerValueEventArgs == null)
        {
          return;
        }

        if (bankCopyContainerValueEventArgs.BankCopyContainer != null)
        {
          if (_imageLoader.SwapLayers(bankCopyContainerValueEventArgs.BankCopyContainer))
          {
            SendToDisplays(LedValueEventArgs.On);
          }
          else
          {
            SendToDisplays(LedValueEventArgs.Off);
          }
        }
      }
    }

    /// <summary>
    /// Takes a tile delete container rather than a bank copy container, and sends no LED state
    /// after DeleteTiles.
    /// </summary>
    private class BankDeleteFunction : AssignerFunction
    {
      private readonly ImageLoader _imageLoader;

      public BankDeleteFunction(ImageLoader imageLoader)
        : base(imageLoader._namePrefix + "BankDelete", AssignerRegularity.System, 0, 0, DisplayAs.PotLedSpectrum, null, InputValidity.Valid, OutputValidity.Valid, DisplayUnits.None, LedColourType.White)
      {
        _imageLoader = imageLoader;
      }

      protected override void Input(ValueEventArgs value)
      {
        var bankCopyContainerValueEventArgs = value as TileDeleteContainerValueEventArgs;

        if (bankCopyContainerValueEventArgs == null)
        {
          return;
        }

        if (bankCopyContainerValueEventArgs.TileDeleteContainer != null)
        {
          _imageLoader.DeleteTiles(bankCopyContainerValueEventArgs.TileDeleteContainer);
        }
      }
    }

    /// <summary>
    /// Runs DragDropLayers and shows its result as On or Off.
    /// </summary>
    private class LayerDragDropFunction : AssignerFunction
    {
      private readonly ImageLoader _imageLoader;

      public LayerDragDropFunction(ImageLoader imageLoader)
        : base(imageLoader._namePrefix + "LayerDragDrop", AssignerRegularity.System, 0, 0, DisplayAs.PotLedSpectrum, null, InputValidity.Valid, OutputValidity.Valid, DisplayUnits.None, LedColourType.White)
      {
        _imageLoader = imageLoader;
      }

      protected override void Input(ValueEventArgs value)
      {
        var bankCopyContainerValueEventArgs = value as BankCopyContainerValueEventArgs;

        if (bankCopyContainerValueEventArgs == null)
        {
          return;
        }

        if (bankCopyContainerValueEventArgs.BankCopyContainer != null)
        {
          if (_imageLoader.DragDropLayers(bankCopyContainerValueEventArgs.BankCopyContainer))
          {
            SendToDisplays(LedValueEventArgs.On);
          }
          else
          {
            SendToDisplays(LedValueEventArgs.Off);
          }
        }
      }
    }

    /// <summary>
    /// Runs DragDropBanks and shows its result as On or Off.
    /// </summary>
    private class BankDragDropFunction : AssignerFunction
    {
      private readonly ImageLoader _imageLoader;

      public BankDragDropFunction(ImageLoader imageLoader)
        : base(imageLoader._namePrefix + "BankDragDrop", AssignerRegularity.System, 0, 0, DisplayAs.PotLedSpectrum, null, InputValidity.Valid, OutputValidity.Valid, DisplayUnits.None, LedColourType.White)
      {
        _imageLoader = imageLoader;
      }

      protected override void Input(ValueEventArgs value)
      {
        var bankCopyContainerValueEventArgs = value as BankCopyContainerValueEventArgs;

        if (bankCopyContainerValueEventArgs == null)
        {
          return;
        }

        if (bankCopyContainerValueEventArgs.BankCopyContainer != null)
        {
          if (_imageLoader.DragDropBanks(bankCopyContainerValueEventArgs.BankCopyContainer))
          {
            SendToDisplays(LedValueEventArgs.On);
          }
          else
          {
            SendToDisplays(LedValueEventArgs.Off);
          }
        }
      }
    }
  }
}
