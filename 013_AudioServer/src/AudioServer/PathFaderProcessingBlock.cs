using System;
using System.Collections.Generic;

using PRIRORA.AudioServer.PathLib;
using PRIRORA.AudioServer.ProductionAutomation;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
    /// <summary>
    /// A function selecting one of the faders of a path
    /// </summary>
    internal class ClientContext : EnumGenericFunction<PathFaderType>
    {
        private readonly Action _valueChanged;

        /// <summary>
        /// Standard constructor
        /// </summary>
        /// <param name="name"> Function name</param>
        /// <param name="regularity"> Assigner Regularity</param>
        /// <param name="number"> Path number</param>
        /// <param name="index"> Index of the function</param>
        /// <param name="legends"> Legends</param>
        /// <param name="valueChanged"> Called when the value is applied</param>
        /// <param name="defaultValue"> Default value</param>
        /// <param name="allowedValues"> Faders that may be selected</param>
        /// <param name="storageType"> Show file storage type</param>
        public ClientContext(string name, AssignerRegularity regularity, int number, int index, string[] legends, Action valueChanged,
            EnumValueEventArgs<PathFaderType> defaultValue, IEnumerable<PathFaderType> allowedValues, GenericStorageProjectItemType storageType)
            : base(defaultValue, allowedValues, false)
        {
            _valueChanged = valueChanged;
            SetFunctions(new EnumGenericAssignerFunction<PathFaderType>(name, regularity, number, index, legends, this, DisplayAs.DisplayAsEnum),
                new ShowfileStorageGenericStorage(this, storageType),
                new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            _valueChanged();
        }
    }

    /// <summary>
    /// Selects which fader of the path is driven by production automation and by AFV.
    /// </summary>
    internal class MenuCollection : ProcessingBlock
    {
        private static readonly string[] ProdAutoFaderLegends = new string[] { "Fade", "Prod Auto Fader" };
        private static readonly string[] AfvFaderLegends = new string[] { "Fade", "AFV Fader" };
        private static readonly EnumValueEventArgs<PathFaderType> NoFader = EnumValueEventArgs<PathFaderType>.GetEnumValueEventArgs(PathFaderType.None);

        private readonly ClientContext _prodAutoFaderFunction;
        private readonly ClientContext _afvFaderFunction;
        private readonly PageLayout _afvBlock;

        /// <summary>
        /// Standard constructor
        /// </summary>
        /// <param name="_regularity"> Regularity of the path</param>
        /// <param name="_regular"> Regular of the path</param>
        /// <param name="_autoSection"> Section to which the ProcessingBlock belongs</param>
        /// <param name="_path"> Path into which this ProcessingBlock is placed</param>
        /// <param name="_hasProdAutoFader"> Create the production automation fader selection</param>
        /// <param name="_hasAfvFader"> Create the AFV fader selection</param>
        /// <param name="_colour"> Colour of the button</param>
        public MenuCollection(AssignerRegularity _regularity, int _regular, AutoSection _autoSection, Path _path, bool _hasProdAutoFader, bool _hasAfvFader,
            LedColourType _colour = LedColourType.NotSet)
            : base(_regularity, _regular, _autoSection, _colour, false, false)
        {
            // None is always allowed; only the faders the path actually has can be selected.
            List<PathFaderType> _faderTypes = new List<PathFaderType> { PathFaderType.None };

            if (_path.GetProcessingBlock(Path.ProcessingBlockType.FaderBlock) != null)
            {
                _faderTypes.Add(PathFaderType.PrimaryFader);
            }

            if (_path.GetProcessingBlock(Path.ProcessingBlockType.FaderBlock2) != null)
            {
                _faderTypes.Add(PathFaderType.SecondaryFader);
            }

            if (_hasProdAutoFader)
            {
                // Gives production automation the faders this path can offer before the selection
                // function exists.
                ProdAutoSystem.TheSystem.Groups.QuoteActivity(_regularity, _regular, _faderTypes.ToArray());
                StoreFunction(_prodAutoFaderFunction = new ClientContext("ProductionAutoFader", _regularity, _regular, 0, ProdAutoFaderLegends,
                    ProdAutoFaderChanged, NoFader, _faderTypes, GenericStorageProjectItemType.ProductionAutomation));
            }

            if (_hasAfvFader)
            {
                _afvBlock = _path.GetProcessingBlock(Path.ProcessingBlockType.AfvBlock) as PageLayout;
                StoreFunction(_afvFaderFunction = new ClientContext("AFVFader", _regularity, _regular, 0, AfvFaderLegends,
                    AfvFaderChanged, NoFader, _faderTypes, GenericStorageProjectItemType.AfvControl));
            }
        }

        /// <summary>
        /// Production automation and AFV may not drive the same fader: clears the AFV selection if it matches
        /// </summary>
        private void ProdAutoFaderChanged()
        {
            if (_afvFaderFunction != null)
            {
                PathFaderType _prodAutoFader = _prodAutoFaderFunction.CurrentEnumValue.EnumValue;
                PathFaderType _afvFader = _afvFaderFunction.CurrentEnumValue.EnumValue;

                // None may be shared; only a real fader picked by both is cleared from the other
                // selection.
                if (_afvFader != PathFaderType.None && _prodAutoFader == _afvFader)
                {
                    // The AFV selection is cleared before production automation is told the new
                    // fader.
                    _afvFaderFunction.SetValue(NoFader, false, FunctionNewValueOrigin.Unknown);
                }
            }

            ProdAutoSystem.TheSystem.Groups.DisposeStream(Regularity, Regular, _prodAutoFaderFunction.CurrentEnumValue.EnumValue);
        }

        /// <summary>
        /// Production automation and AFV may not drive the same fader: clears the production automation selection if it matches
        /// </summary>
        private void AfvFaderChanged()
        {
            if (_prodAutoFaderFunction != null)
            {
                PathFaderType _afvFader = _afvFaderFunction.CurrentEnumValue.EnumValue;
                PathFaderType _prodAutoFader = _prodAutoFaderFunction.CurrentEnumValue.EnumValue;

                if (_prodAutoFader != PathFaderType.None && _afvFader == _prodAutoFader)
                {
                    _prodAutoFaderFunction.SetValue(NoFader, false, FunctionNewValueOrigin.Unknown);
                }
            }

            // _afvBlock stays null if the path has no AFV fader block.
            _afvBlock?.ReduceLine(_afvFaderFunction.CurrentEnumValue.EnumValue);
        }
    }
}
