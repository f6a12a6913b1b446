/*
 * Exposes a fusion effect's processing order and its per-block input and output meters to the
 * tablet bridge as bindable values. The processing order is packed into one uint, one hexadecimal
 * digit per block, and is read from and written to the base class's ProcessingOrder object. Every
 * block has one meter object per channel. Each meter is created in the constructor, registered
 * under a fixed name when LoadInScope runs, and paired with a double[] property that holds its
 * last snapshot. A snapshot changes only when its Update method copies it from the meter, and the
 * private setter then raises a property change, so bound consumers see fresh levels only after
 * those Update methods are called.
 */
using PRIRORA.LiveTabletBridge.MVVM.MeterLevelVms;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.DisplayUtils;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects
{
    /// <summary>
    /// Extends the base fusion view model with tablet-facing meter objects and double[] snapshots;
    /// the base supplies ProcessingOrder and OnPropertyChanged.
    /// </summary>
    public class TabletFusionViewModel : PRIRORA.Effects.ViewModels.Other.FusionViewModel
    {
        #region Encoded Processing Order
        /// <summary>
        /// Packs the block order into hexadecimal digits, lowest digit first: digit i holds the
        /// block at position i, stored as its enum value plus one so that zero never stands for a
        /// block. A uint has room for eight digits, and each value plus one must stay below 16 to
        /// remain inside its digit. Reading computes from the current BlockOrder; writing stores
        /// nothing locally and instead sends a new order through ProcessingOrder.
        /// </summary>
        public uint EncodedProcessingOrderValue
        {
            get
            {
                // Starts at zero, so an empty block order encodes as 0.
                uint order = 0;

                // BlockOrder is read fresh on every get, so the result reflects the current order
                // rather than a cached value.
                var blocks = ProcessingOrder.BlockOrder;
                for (int i = 0; i < blocks.Count; i++)
                {
                    // 1 << (i * 4) equals 16 to the power i, which places the term in digit i; for
                    // example, blocks with enum values 0 and 2 give 1*1 + 16*3 = 0x31 = 49.
                    order += ((uint)1 << (i * 4)) * ((uint)blocks[i] + 1);
                }

                return order;
            }
            set
            {
                // The new order is built in a fresh collection and handed over whole, rather than
                // by editing BlockOrder in place.
                ObservableCollection<FusionProcessOrderBlock> blocks = new ObservableCollection<FusionProcessOrderBlock>();

                // Format X gives uppercase hex with no leading zeros, so the string has one
                // character per significant digit, and 0 becomes the single character 0.
                string hexValue = value.ToString("X");

                // Walks from the last character, the least significant digit, so the first block
                // added is position 0, the same order the getter uses; 0x31 reads 1 then 3 and
                // yields HpfBlock then VioletEqBlock.
                for (int i = hexValue.Length - 1; i >= 0; i--)
                {
                    // Digits 1 to 6 map to blocks directly; this mapping has to agree with the
                    // enum value plus one that the getter writes, or a value read and written back
                    // would come out as a different order.
                    switch (hexValue[i])
                    {
                        case '1':
                            blocks.Add(FusionProcessOrderBlock.HpfBlock);
                            break;
                        case '2':
                            blocks.Add(FusionProcessOrderBlock.VintageDriveBlock);
                            break;
                        case '3':
                            blocks.Add(FusionProcessOrderBlock.VioletEqBlock);
                            break;
                        case '4':
                            blocks.Add(FusionProcessOrderBlock.HfCompressorBlock);
                            break;
                        case '5':
                            blocks.Add(FusionProcessOrderBlock.StereoImageBlock);
                            break;
                        case '6':
                            blocks.Add(FusionProcessOrderBlock.TransformerBlock);
                            break;
                        // Any other digit, including 0 and 7 to F, falls back to HpfBlock, so a
                        // zero digit between blocks, or an input of 0, each adds an HpfBlock
                        // rather than being skipped.
                        default:
                            blocks.Add(FusionProcessOrderBlock.HpfBlock);
                            break;
                    }
                }

                // No property change is raised here; UpdateProcessingOrder is the member that
                // announces EncodedProcessingOrderValue should be re-read.
                ProcessingOrder.SendProcessingOrder(blocks);
            }
        }
        #endregion

        #region HPF
        /// <summary>
        /// Meter objects for the HPF block, one per channel on each side; they are assigned once in
        /// the constructor and registered with the assigner in LoadInScope.
        /// </summary>
        public TabletMeteredCompressionLevel HpfInputL { get; private set; }
        public TabletMeteredCompressionLevel HpfInputR { get; private set; }
        public TabletMeteredCompressionLevel HpfOutputL { get; private set; }
        public TabletMeteredCompressionLevel HpfOutputR { get; private set; }

        /// <summary>
        /// Holds the last snapshot copied from HpfInputL and stays null until UpdateHpfInputLValue
        /// runs.
        /// </summary>
        private double[] m_hpfInputLValue;
        /// <summary>
        /// Like every array property here, the private setter raises a change notification on each
        /// assignment without comparing values, so each Update call notifies even when the levels
        /// are unchanged; only the Update methods write these properties.
        /// </summary>
        public double[] HpfInputLValue
        {
            get { return m_hpfInputLValue; }
            private set
            {
                m_hpfInputLValue = value;
                OnPropertyChanged(nameof(HpfInputLValue));
            }
        }
        private double[] m_hpfInputRValue;
        public double[] HpfInputRValue
        {
            get { return m_hpfInputRValue; }
            private set
            {
                m_hpfInputRValue = value;
                OnPropertyChanged(nameof(HpfInputRValue));
            }
        }
        private double[] m_hpfOutputLValue;
        public double[] HpfOutputLValue
        {
            get { return m_hpfOutputLValue; }
            private set
            {
                m_hpfOutputLValue = value;
                OnPropertyChanged(nameof(HpfOutputLValue));
            }
        }
        private double[] m_hpfOutputRValue;
        public double[] HpfOutputRValue
        {
            get { return m_hpfOutputRValue; }
            private set
            {
                m_hpfOutputRValue = value;
                OnPropertyChanged(nameof(HpfOutputRValue));
            }
        }
        #endregion

        #region Vintage Drive
        /// <summary>
        /// Vintage drive meters follow the same pattern as the HPF set: four channels, each paired
        /// below with a snapshot array filled by its own Update method.
        /// </summary>
        public TabletMeteredCompressionLevel VintageDriveInputL { get; private set; }
        public TabletMeteredCompressionLevel VintageDriveInputR { get; private set; }
        public TabletMeteredCompressionLevel VintageDriveOutputL { get; private set; }
        public TabletMeteredCompressionLevel VintageDriveOutputR { get; private set; }

        private double[] m_vintageDriveInputLValue;
        public double[] VintageDriveInputLValue
        {
            get { return m_vintageDriveInputLValue; }
            private set
            {
                m_vintageDriveInputLValue = value;
                OnPropertyChanged(nameof(VintageDriveInputLValue));
            }
        }
        private double[] m_vintageDriveInputRValue;
        public double[] VintageDriveInputRValue
        {
            get { return m_vintageDriveInputRValue; }
            private set
            {
                m_vintageDriveInputRValue = value;
                OnPropertyChanged(nameof(VintageDriveInputRValue));
            }
        }
        private double[] m_vintageDriveOutputLValue;
        public double[] VintageDriveOutputLValue
        {
            get { return m_vintageDriveOutputLValue; }
            private set
            {
                m_vintageDriveOutputLValue = value;
                OnPropertyChanged(nameof(VintageDriveOutputLValue));
            }
        }
        private double[] m_vintageDriveOutputRValue;
        public double[] VintageDriveOutputRValue
        {
            get { return m_vintageDriveOutputRValue; }
            private set
            {
                m_vintageDriveOutputRValue = value;
                OnPropertyChanged(nameof(VintageDriveOutputRValue));
            }
        }
        #endregion

        #region Violet EQ
        /// <summary>
        /// Violet EQ meters; their backing fields and Update methods spell EQ in uppercase while
        /// the properties spell Eq, so search for both spellings when editing this block.
        /// </summary>
        public TabletMeteredCompressionLevel VioletEqInputL { get; private set; }
        public TabletMeteredCompressionLevel VioletEqInputR { get; private set; }
        public TabletMeteredCompressionLevel VioletEqOutputL { get; private set; }
        public TabletMeteredCompressionLevel VioletEqOutputR { get; private set; }

        private double[] m_violetEQInputLValue;
        public double[] VioletEqInputLValue
        {
            get { return m_violetEQInputLValue; }
            private set
            {
                m_violetEQInputLValue = value;
                OnPropertyChanged(nameof(VioletEqInputLValue));
            }
        }
        private double[] m_violetEQInputRValue;
        public double[] VioletEqInputRValue
        {
            get { return m_violetEQInputRValue; }
            private set
            {
                m_violetEQInputRValue = value;
                OnPropertyChanged(nameof(VioletEqInputRValue));
            }
        }
        private double[] m_violetEQOutputLValue;
        public double[] VioletEqOutputLValue
        {
            get { return m_violetEQOutputLValue; }
            private set
            {
                m_violetEQOutputLValue = value;
                OnPropertyChanged(nameof(VioletEqOutputLValue));
            }
        }
        private double[] m_violetEQOutputRValue;
        public double[] VioletEqOutputRValue
        {
            get { return m_violetEQOutputRValue; }
            private set
            {
                m_violetEQOutputRValue = value;
                OnPropertyChanged(nameof(VioletEqOutputRValue));
            }
        }
        #endregion

        #region HF Compressor
        /// <summary>
        /// HF compressor meters, again two inputs and two outputs, each mirrored by a snapshot
        /// array below.
        /// </summary>
        public TabletMeteredCompressionLevel HfCompressorInputL { get; private set; }
        public TabletMeteredCompressionLevel HfCompressorInputR { get; private set; }
        public TabletMeteredCompressionLevel HfCompressorOutputL { get; private set; }
        public TabletMeteredCompressionLevel HfCompressorOutputR { get; private set; }

        private double[] m_hfCompressorInputLValue;
        public double[] HfCompressorInputLValue
        {
            get { return m_hfCompressorInputLValue; }
            private set
            {
                m_hfCompressorInputLValue = value;
                OnPropertyChanged(nameof(HfCompressorInputLValue));
            }
        }
        private double[] m_hfCompressorInputRValue;
        public double[] HfCompressorInputRValue
        {
            get { return m_hfCompressorInputRValue; }
            private set
            {
                m_hfCompressorInputRValue = value;
                OnPropertyChanged(nameof(HfCompressorInputRValue));
            }
        }
        private double[] m_hfCompressorOutputLValue;
        public double[] HfCompressorOutputLValue
        {
            get { return m_hfCompressorOutputLValue; }
            private set
            {
                m_hfCompressorOutputLValue = value;
                OnPropertyChanged(nameof(HfCompressorOutputLValue));
            }
        }
        private double[] m_hfCompressorOutputRValue;
        public double[] HfCompressorOutputRValue
        {
            get { return m_hfCompressorOutputRValue; }
            private set
            {
                m_hfCompressorOutputRValue = value;
                OnPropertyChanged(nameof(HfCompressorOutputRValue));
            }
        }
        #endregion

        #region Stereo Image
        /// <summary>
        /// The stereo image block is the only one with eight meters, adding M and S channels beside
        /// L and R on both input and output.
        /// </summary>
        public TabletMeteredCompressionLevel StereoImageInputL { get; private set; }
        public TabletMeteredCompressionLevel StereoImageInputR { get; private set; }
        public TabletMeteredCompressionLevel StereoImageInputM { get; private set; }
        public TabletMeteredCompressionLevel StereoImageInputS { get; private set; }
        public TabletMeteredCompressionLevel StereoImageOutputL { get; private set; }
        public TabletMeteredCompressionLevel StereoImageOutputR { get; private set; }
        public TabletMeteredCompressionLevel StereoImageOutputM { get; private set; }
        public TabletMeteredCompressionLevel StereoImageOutputS { get; private set; }

        private double[] m_stereoImageInputLValue;
        public double[] StereoImageInputLValue
        {
            get { return m_stereoImageInputLValue; }
            private set
            {
                m_stereoImageInputLValue = value;
                OnPropertyChanged(nameof(StereoImageInputLValue));
            }
        }
        private double[] m_stereoImageInputRValue;
        public double[] StereoImageInputRValue
        {
            get { return m_stereoImageInputRValue; }
            private set
            {
                m_stereoImageInputRValue = value;
                OnPropertyChanged(nameof(StereoImageInputRValue));
            }
        }
        /// <summary>
        /// M and S snapshots behave like the L and R ones, each filled only by its own Update
        /// method.
        /// </summary>
        private double[] m_stereoImageInputMValue;
        public double[] StereoImageInputMValue
        {
            get { return m_stereoImageInputMValue; }
            private set
            {
                m_stereoImageInputMValue = value;
                OnPropertyChanged(nameof(StereoImageInputMValue));
            }
        }
        private double[] m_stereoImageInputSValue;
        public double[] StereoImageInputSValue
        {
            get { return m_stereoImageInputSValue; }
            private set
            {
                m_stereoImageInputSValue = value;
                OnPropertyChanged(nameof(StereoImageInputSValue));
            }
        }
        private double[] m_stereoImageOutputLValue;
        public double[] StereoImageOutputLValue
        {
            get { return m_stereoImageOutputLValue; }
            private set
            {
                m_stereoImageOutputLValue = value;
                OnPropertyChanged(nameof(StereoImageOutputLValue));
            }
        }
        private double[] m_stereoImageOutputRValue;
        public double[] StereoImageOutputRValue
        {
            get { return m_stereoImageOutputRValue; }
            private set
            {
                m_stereoImageOutputRValue = value;
                OnPropertyChanged(nameof(StereoImageOutputRValue));
            }
        }
        private double[] m_stereoImageOutputMValue;
        public double[] StereoImageOutputMValue
        {
            get { return m_stereoImageOutputMValue; }
            private set
            {
                m_stereoImageOutputMValue = value;
                OnPropertyChanged(nameof(StereoImageOutputMValue));
            }
        }
        private double[] m_stereoImageOutputSValue;
        public double[] StereoImageOutputSValue
        {
            get { return m_stereoImageOutputSValue; }
            private set
            {
                m_stereoImageOutputSValue = value;
                OnPropertyChanged(nameof(StereoImageOutputSValue));
            }
        }

        #endregion

        #region Transformer
        /// <summary>
        /// Transformer meters; their backing fields use the shorter m_trans prefix rather than the
        /// full block name.
        /// </summary>
        public TabletMeteredCompressionLevel TransformerInputL { get; private set; }
        public TabletMeteredCompressionLevel TransformerInputR { get; private set; }
        public TabletMeteredCompressionLevel TransformerOutputL { get; private set; }
        public TabletMeteredCompressionLevel TransformerOutputR { get; private set; }

        private double[] m_transInputLValue;
        public double[] TransformerInputLValue
        {
            get { return m_transInputLValue; }
            private set
            {
                m_transInputLValue = value;
                OnPropertyChanged(nameof(TransformerInputLValue));
            }
        }
        private double[] m_transInputRValue;
        public double[] TransformerInputRValue
        {
            get { return m_transInputRValue; }
            private set
            {
                m_transInputRValue = value;
                OnPropertyChanged(nameof(TransformerInputRValue));
            }
        }
        private double[] m_transOutputLValue;
        public double[] TransformerOutputLValue
        {
            get { return m_transOutputLValue; }
            private set
            {
                m_transOutputLValue = value;
                OnPropertyChanged(nameof(TransformerOutputLValue));
            }
        }
        private double[] m_transOutputRValue;
        public double[] TransformerOutputRValue
        {
            get { return m_transOutputRValue; }
            private set
            {
                m_transOutputRValue = value;
                OnPropertyChanged(nameof(TransformerOutputRValue));
            }
        }
        #endregion

        /// <summary>
        /// Creates every meter up front so that LoadInScope and the Update methods can dereference
        /// them without null checks; the true argument is passed straight to the base constructor.
        /// </summary>
        public TabletFusionViewModel() : base(true)
        {
            #region HPF
            HpfInputL = new TabletMeteredCompressionLevel();
            HpfInputR = new TabletMeteredCompressionLevel();
            HpfOutputL = new TabletMeteredCompressionLevel();
            HpfOutputR = new TabletMeteredCompressionLevel();
            #endregion
            #region Vintage Drive
            VintageDriveInputL = new TabletMeteredCompressionLevel();
            VintageDriveInputR = new TabletMeteredCompressionLevel();
            VintageDriveOutputL = new TabletMeteredCompressionLevel();
            VintageDriveOutputR = new TabletMeteredCompressionLevel();
            #endregion
            #region Violet EQ
            VioletEqInputL = new TabletMeteredCompressionLevel();
            VioletEqInputR = new TabletMeteredCompressionLevel();
            VioletEqOutputL = new TabletMeteredCompressionLevel();
            VioletEqOutputR = new TabletMeteredCompressionLevel();
            #endregion
            #region HF Compressor
            HfCompressorInputL = new TabletMeteredCompressionLevel();
            HfCompressorInputR = new TabletMeteredCompressionLevel();
            HfCompressorOutputL = new TabletMeteredCompressionLevel();
            HfCompressorOutputR = new TabletMeteredCompressionLevel();
            #endregion
            #region Stereo Image
            // Eight stereo image meters, matching the eight properties declared for that block.
            StereoImageInputL = new TabletMeteredCompressionLevel();
            StereoImageInputR = new TabletMeteredCompressionLevel();
            StereoImageInputM = new TabletMeteredCompressionLevel();
            StereoImageInputS = new TabletMeteredCompressionLevel();
            StereoImageOutputL = new TabletMeteredCompressionLevel();
            StereoImageOutputR = new TabletMeteredCompressionLevel();
            StereoImageOutputM = new TabletMeteredCompressionLevel();
            StereoImageOutputS = new TabletMeteredCompressionLevel();
            #endregion
            #region Transformer
            TransformerInputL = new TabletMeteredCompressionLevel();
            TransformerInputR = new TabletMeteredCompressionLevel();
            TransformerOutputL = new TabletMeteredCompressionLevel();
            TransformerOutputR = new TabletMeteredCompressionLevel();
            #endregion
        }

        /// <summary>
        /// Runs the base registration first, then registers ProcessingOrder and each meter under
        /// its own Tablet-prefixed name in one call.
        /// </summary>
        public override void LoadInScope(AssignerScope assignerScope)
        {
            base.LoadInScope(assignerScope);

            // Keys are the control objects and values are the names they are registered under; a
            // null key, or the same key listed twice, makes the dictionary initializer throw
            // before BuildAssignerControls runs.
            Extensions.BuildAssignerControls(assignerScope, new Dictionary<IBuildsAssignerControl, string>
            {
                { ProcessingOrder, "TabletProcessingOrder" },
                { HpfInputL, "TabletHpfInputL" },
                { HpfInputR, "TabletHpfInputR" },
                { HpfOutputL, "TabletHpfOutputL" },
                { HpfOutputR, "TabletHpfOutputR" },
                { VintageDriveInputL, "TabletVintageDriveInputL" },
                { VintageDriveInputR, "TabletVintageDriveInputR" },
                { VintageDriveOutputL, "TabletVintageDriveOutputL" },
                { VintageDriveOutputR, "TabletVintageDriveOutputR" },
                { VioletEqInputL, "TabletVioletEqInputL" },
                { VioletEqInputR, "TabletVioletEqInputR" },
                { VioletEqOutputL, "TabletVioletEqOutputL" },
                { VioletEqOutputR, "TabletVioletEqOutputR" },
                { HfCompressorInputL, "TabletHfCompressorInputL" },
                { HfCompressorInputR, "TabletHfCompressorInputR" },
                { HfCompressorOutputL, "TabletHfCompressorOutputL" },
                { HfCompressorOutputR, "TabletHfCompressorOutputR" },
                { StereoImageInputL, "TabletStereoImageInputL" },
                { StereoImageInputR, "TabletStereoImageInputR" },
                { StereoImageInputM, "TabletStereoImageInputM" },
                { StereoImageInputS, "TabletStereoImageInputS" },
                { StereoImageOutputL, "TabletStereoImageOutputL" },
                { StereoImageOutputR, "TabletStereoImageOutputR" },
                { StereoImageOutputM, "TabletStereoImageOutputM" },
                { StereoImageOutputS, "TabletStereoImageOutputS" },
                { TransformerInputL, "TabletTransformerInputL" },
                { TransformerInputR, "TabletTransformerInputR" },
                { TransformerOutputL, "TabletTransformerOutputL" },
                { TransformerOutputR, "TabletTransformerOutputR" },
            });
        }


        /// <summary>
        /// Only raises a change for EncodedProcessingOrderValue, so bound readers re-run the getter
        /// and pick up the current BlockOrder; it changes no state itself.
        /// </summary>
        public void UpdateProcessingOrder() => OnPropertyChanged(nameof(EncodedProcessingOrderValue));

        /// <summary>
        /// Each Update method copies its meter's current levels into the matching array property,
        /// whose setter then raises the change notification; these four cover both HPF inputs and
        /// both outputs.
        /// </summary>
        public void UpdateHpfInputLValue() => HpfInputLValue = HpfInputL.GetMeterLevelsAsDoubleArray();
        public void UpdateHpfInputRValue() => HpfInputRValue = HpfInputR.GetMeterLevelsAsDoubleArray();
        public void UpdateHpfOutputLValue() => HpfOutputLValue = HpfOutputL.GetMeterLevelsAsDoubleArray();
        public void UpdateHpfOutputRValue() => HpfOutputRValue = HpfOutputR.GetMeterLevelsAsDoubleArray();

        /// <summary>
        /// Vintage drive refreshes, one per channel, each independent of the others.
        /// </summary>
        public void UpdateVintageDriveInputLValue() => VintageDriveInputLValue = VintageDriveInputL.GetMeterLevelsAsDoubleArray();
        public void UpdateVintageDriveInputRValue() => VintageDriveInputRValue = VintageDriveInputR.GetMeterLevelsAsDoubleArray();
        public void UpdateVintageDriveOutputLValue() => VintageDriveOutputLValue = VintageDriveOutputL.GetMeterLevelsAsDoubleArray();
        public void UpdateVintageDriveOutputRValue() => VintageDriveOutputRValue = VintageDriveOutputR.GetMeterLevelsAsDoubleArray();

        /// <summary>
        /// These method names spell EQ in uppercase while the properties they set spell Eq.
        /// </summary>
        public void UpdateVioletEQInputLValue() => VioletEqInputLValue = VioletEqInputL.GetMeterLevelsAsDoubleArray();
        public void UpdateVioletEQInputRValue() => VioletEqInputRValue = VioletEqInputR.GetMeterLevelsAsDoubleArray();
        public void UpdateVioletEQOutputLValue() => VioletEqOutputLValue = VioletEqOutputL.GetMeterLevelsAsDoubleArray();
        public void UpdateVioletEQOutputRValue() => VioletEqOutputRValue = VioletEqOutputR.GetMeterLevelsAsDoubleArray();

        /// <summary>
        /// HF compressor refreshes, one per meter.
        /// </summary>
        public void UpdateHfCompressorInputLValue() => HfCompressorInputLValue = HfCompressorInputL.GetMeterLevelsAsDoubleArray();
        public void UpdateHfCompressorInputRValue() => HfCompressorInputRValue = HfCompressorInputR.GetMeterLevelsAsDoubleArray();
        public void UpdateHfCompressorOutputLValue() => HfCompressorOutputLValue = HfCompressorOutputL.GetMeterLevelsAsDoubleArray();
        public void UpdateHfCompressorOutputRValue() => HfCompressorOutputRValue = HfCompressorOutputR.GetMeterLevelsAsDoubleArray();

        /// <summary>
        /// Refreshing the whole stereo image block takes eight separate calls, because no method in
        /// this class updates a block at once.
        /// </summary>
        public void UpdateStereoImageInputLValue() => StereoImageInputLValue = StereoImageInputL.GetMeterLevelsAsDoubleArray();
        public void UpdateStereoImageInputRValue() => StereoImageInputRValue = StereoImageInputR.GetMeterLevelsAsDoubleArray();
        public void UpdateStereoImageInputMValue() => StereoImageInputMValue = StereoImageInputM.GetMeterLevelsAsDoubleArray();
        public void UpdateStereoImageInputSValue() => StereoImageInputSValue = StereoImageInputS.GetMeterLevelsAsDoubleArray();
        public void UpdateStereoImageOutputLValue() => StereoImageOutputLValue = StereoImageOutputL.GetMeterLevelsAsDoubleArray();
        public void UpdateStereoImageOutputRValue() => StereoImageOutputRValue = StereoImageOutputR.GetMeterLevelsAsDoubleArray();
        public void UpdateStereoImageOutputMValue() => StereoImageOutputMValue = StereoImageOutputM.GetMeterLevelsAsDoubleArray();
        public void UpdateStereoImageOutputSValue() => StereoImageOutputSValue = StereoImageOutputS.GetMeterLevelsAsDoubleArray();

        /// <summary>
        /// The transformer refreshes complete the set; every meter created in the constructor has
        /// exactly one Update method.
        /// </summary>
        public void UpdateTransformerInputLValue() => TransformerInputLValue = TransformerInputL.GetMeterLevelsAsDoubleArray();
        public void UpdateTransformerInputRValue() => TransformerInputRValue = TransformerInputR.GetMeterLevelsAsDoubleArray();
        public void UpdateTransformerOutputLValue() => TransformerOutputLValue = TransformerOutputL.GetMeterLevelsAsDoubleArray();
        public void UpdateTransformerOutputRValue() => TransformerOutputRValue = TransformerOutputR.GetMeterLevelsAsDoubleArray();
    }
}
