/*
 * Holds the view models for a small-screen enhancer panel: eight real-valued controls, for input
 * gain, low- and high-frequency cut-off, drive and amount, and output gain, each with a matching
 * label display. The constructor creates all sixteen objects and registers them as children.
 * LoadInScope then passes each one, paired with a name string, to Extensions.BuildAssignerControls
 * for the given AssignerScope. Because every control and display is created unconditionally,
 * LoadInScope makes a single call with no guard.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Other
{
    public class EnhancerSmallScreenViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Each control field is assigned once, through its private setter, in the constructor, so
        /// the bound instances are the same ones added as children.
        /// </summary>
        private RealAssignerControlViewModel inputGain;
        private RealAssignerControlViewModel lfCutOff;
        private RealAssignerControlViewModel lfDrive;
        private RealAssignerControlViewModel lfAmount;
        private RealAssignerControlViewModel hfCutOff;
        private RealAssignerControlViewModel hfDrive;
        private RealAssignerControlViewModel hfAmount;
        private RealAssignerControlViewModel outputGain;
        /// <summary>
        /// The display fields are filled in the same constructor call as the controls, so they are
        /// never null once construction has finished.
        /// </summary>
        private LabelDisplayViewModel inputGainDisplay;
        private LabelDisplayViewModel lfCutOffDisplay;
        private LabelDisplayViewModel lfDriveDisplay;
        private LabelDisplayViewModel lfAmountDisplay;
        private LabelDisplayViewModel hfCutOffDisplay;
        private LabelDisplayViewModel hfDriveDisplay;
        private LabelDisplayViewModel hfAmountDisplay;
        private LabelDisplayViewModel outputGainDisplay;

        /// <summary>
        /// Takes no arguments and always builds 8 controls plus 8 displays, 16 children in total.
        /// Each assignment expression both stores the instance and passes it to AddChildren.
        /// </summary>
        public EnhancerSmallScreenViewModel()
        {
            this.AddChildren((this.InputGain = new RealAssignerControlViewModel()), (this.LfCutOff = new RealAssignerControlViewModel()), (this.LfDrive = new RealAssignerControlViewModel()), (this.LfAmount = new RealAssignerControlViewModel()), (this.HfCutOff = new RealAssignerControlViewModel()), (this.HfDrive = new RealAssignerControlViewModel()), (this.HfAmount = new RealAssignerControlViewModel()), (this.OutputGain = new RealAssignerControlViewModel()), (this.InputGainDisplay = new LabelDisplayViewModel()), (this.LfCutOffDisplay = new LabelDisplayViewModel()), (this.LfDriveDisplay = new LabelDisplayViewModel()), (this.LfAmountDisplay = new LabelDisplayViewModel()), (this.HfCutOffDisplay = new LabelDisplayViewModel()), (this.HfDriveDisplay = new LabelDisplayViewModel()), (this.HfAmountDisplay = new LabelDisplayViewModel()), (this.OutputGainDisplay = new LabelDisplayViewModel()));
        }

        /// <summary>
        /// Returns the same constant relative path, with backslash separators, on every read;
        /// nothing here checks that the file exists.
        /// </summary>
        public string EnhancerImage => "Other\\Enhancer\\Enhnc-visual-57.png";

        /// <summary>
        /// The properties below only expose the fields. Their private setters are used solely in
        /// the constructor.
        /// </summary>
        public RealAssignerControlViewModel InputGain
        {
            get => this.inputGain;
            private set => this.inputGain = value;
        }

        public RealAssignerControlViewModel LfCutOff
        {
            get => this.lfCutOff;
            private set => this.lfCutOff = value;
        }

        public RealAssignerControlViewModel LfDrive
        {
            get => this.lfDrive;
            private set => this.lfDrive = value;
        }

        public RealAssignerControlViewModel LfAmount
        {
            get => this.lfAmount;
            private set => this.lfAmount = value;
        }

        public RealAssignerControlViewModel HfCutOff
        {
            get => this.hfCutOff;
            private set => this.hfCutOff = value;
        }

        public RealAssignerControlViewModel HfDrive
        {
            get => this.hfDrive;
            private set => this.hfDrive = value;
        }

        public RealAssignerControlViewModel HfAmount
        {
            get => this.hfAmount;
            private set => this.hfAmount = value;
        }

        public RealAssignerControlViewModel OutputGain
        {
            get => this.outputGain;
            private set => this.outputGain = value;
        }

        public LabelDisplayViewModel InputGainDisplay
        {
            get => this.inputGainDisplay;
            private set => this.inputGainDisplay = value;
        }

        public LabelDisplayViewModel LfCutOffDisplay
        {
            get => this.lfCutOffDisplay;
            private set => this.lfCutOffDisplay = value;
        }

        public LabelDisplayViewModel LfDriveDisplay
        {
            get => this.lfDriveDisplay;
            private set => this.lfDriveDisplay = value;
        }

        public LabelDisplayViewModel LfAmountDisplay
        {
            get => this.lfAmountDisplay;
            private set => this.lfAmountDisplay = value;
        }

        public LabelDisplayViewModel HfCutOffDisplay
        {
            get => this.hfCutOffDisplay;
            private set => this.hfCutOffDisplay = value;
        }

        public LabelDisplayViewModel HfDriveDisplay
        {
            get => this.hfDriveDisplay;
            private set => this.hfDriveDisplay = value;
        }

        public LabelDisplayViewModel HfAmountDisplay
        {
            get => this.hfAmountDisplay;
            private set => this.hfAmountDisplay = value;
        }

        public LabelDisplayViewModel OutputGainDisplay
        {
            get => this.outputGainDisplay;
            private set => this.outputGainDisplay = value;
        }

        /// <summary>
        /// Four entries use fixed strings instead of nameof: InputGain maps to "Input", OutputGain
        /// to "Output", and their displays to "InputDisplay" and "OutputDisplay". These four
        /// strings stay the same if the properties are renamed, while the other twelve change with
        /// their property names. Every key is a separate, non-null instance created in the
        /// constructor, so the dictionary initializer cannot hit a duplicate or null key.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope) => Extensions.BuildAssignerControls(assignerScope, new Dictionary<IBuildsAssignerControl, string>()
    {
      {
        (IBuildsAssignerControl) this.InputGain,
        "Input"
      },
      {
        (IBuildsAssignerControl) this.LfCutOff,
        nameof (LfCutOff)
      },
      {
        (IBuildsAssignerControl) this.LfDrive,
        nameof (LfDrive)
      },
      {
        (IBuildsAssignerControl) this.LfAmount,
        nameof (LfAmount)
      },
      {
        (IBuildsAssignerControl) this.HfCutOff,
        nameof (HfCutOff)
      },
      {
        (IBuildsAssignerControl) this.HfDrive,
        nameof (HfDrive)
      },
      {
        (IBuildsAssignerControl) this.HfAmount,
        nameof (HfAmount)
      },
      {
        (IBuildsAssignerControl) this.OutputGain,
        "Output"
      },
      {
        (IBuildsAssignerControl) this.InputGainDisplay,
        "InputDisplay"
      },
      {
        (IBuildsAssignerControl) this.LfCutOffDisplay,
        nameof (LfCutOffDisplay)
      },
      {
        (IBuildsAssignerControl) this.LfDriveDisplay,
        nameof (LfDriveDisplay)
      },
      {
        (IBuildsAssignerControl) this.LfAmountDisplay,
        nameof (LfAmountDisplay)
      },
      {
        (IBuildsAssignerControl) this.HfCutOffDisplay,
        nameof (HfCutOffDisplay)
      },
      {
        (IBuildsAssignerControl) this.HfDriveDisplay,
        nameof (HfDriveDisplay)
      },
      {
        (IBuildsAssignerControl) this.HfAmountDisplay,
        nameof (HfAmountDisplay)
      },
      {
        (IBuildsAssignerControl) this.OutputGainDisplay,
        "OutputDisplay"
      }
    });
    }
}
