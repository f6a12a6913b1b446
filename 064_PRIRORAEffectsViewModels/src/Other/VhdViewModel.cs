/*
 * Builds the same VHD control set as the small-screen variant, but the five label displays are
 * optional. A constructor flag is stored and then read twice: once to decide whether the displays
 * are created and added as children, and again in LoadInScope to decide whether they are
 * registered. When the flag is false those five properties stay null, so both checks must keep
 * reading the same field. Controls are registered under scope names, with Depth as "Effect", Shape
 * as "Curve" and OutputGain as "Output".
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Other
{
    public class VhdViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Fixed at construction and read again in LoadInScope, so registration always matches what
        /// the constructor created.
        /// </summary>
        private readonly bool hasLabelDisplays;

        #region Constructors

        /// <summary>
        /// Defaults to false: new VhdViewModel() yields seven children and null display properties,
        /// while passing true adds five more for twelve in total.
        /// </summary>
        public VhdViewModel(bool makeLabelViewModel = false)
        {
            hasLabelDisplays = makeLabelViewModel;
            // The properties are assigned within the argument list, so all seven are set before
            // AddChildren runs. Unlike the small-screen variant, InputMeter comes last here.
            AddChildren(Input = new SelectableRealAssignerControlData(),
               
                Clip = new LedSwitchAssignerControlViewModel(),
                Depth = new SelectableRealAssignerControlData(),
                Shape = new SelectableRealAssignerControlData(),
                Order = new SelectableRealAssignerControlData(),
                OutputGain = new SelectableRealAssignerControlData(),

                InputMeter = new MeterViewModel
                { 
                    MaxDisplayBars = 3
                }
                );
            // The displays go in a second AddChildren call so they exist only when requested.
            if (hasLabelDisplays)
            {
                AddChildren(InputDisplay = new LabelDisplayViewModel(),
                    DepthDisplay = new LabelDisplayViewModel(),
                    ShapeDisplay = new LabelDisplayViewModel(),
                    OrderDisplay = new LabelDisplayViewModel(),
                    OutputGainDisplay = new LabelDisplayViewModel());
            }
        }

        #endregion

        #region Properties

        #region Public Properties

        /// <summary>
        /// Expression-bodied with no backing field, so it always reports the VHD rack type whatever
        /// the flag.
        /// </summary>
        public EffectsRackType EffectType => EffectsRackType.VHD;

        public SelectableRealAssignerControlData Input
        {
            get;
            private set;
        }
       
        public LedSwitchAssignerControlViewModel Clip
        {
            get;
            private set;
        }
      
        public SelectableRealAssignerControlData Depth
        {
            get;
            private set;
        }
           
        public SelectableRealAssignerControlData Shape
        {
            get;
            private set;
        }
               
        public SelectableRealAssignerControlData Order
        {
            get;
            private set;
        }
                
        public SelectableRealAssignerControlData OutputGain
        {
            get;
            private set;
        }
      
        public MeterViewModel InputMeter
        {
            get;
            private set;
        }
               
        /// <summary>
        /// Null unless the constructor flag was true; the same holds for the four display
        /// properties below.
        /// </summary>
        public LabelDisplayViewModel InputDisplay
        {
            get;
            private set;            
        }
       
        public LabelDisplayViewModel DepthDisplay
        {
            get;
            private set;
        }
       
        public LabelDisplayViewModel ShapeDisplay
        {
            get;
            private set;
        }
       
        public LabelDisplayViewModel OrderDisplay
        {
            get;
            private set;
        }
       
        public LabelDisplayViewModel OutputGainDisplay
        {
            get;
            private set;
        }
        #endregion
        #endregion

        #region Methods


        #region ILoadsInAssignerScope

        /// <summary>
        /// Build all necessary AssignerControls and add them to the provided scope
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {            
            // This call always runs and registers the seven controls the constructor always
            // creates.
            assignerScope.BuildAssignerControls(
                new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
                {                    
                    { Input, 
                        "Input" },
                    { Clip, 
                        "Clip" },
                    { Depth, 
                        "Effect" },
                    { Shape, 
                        "Curve" },
                    { Order, 
                        "Order" },
                    { OutputGain, 
                        "Output" },
                    { InputMeter, 
                        "InputMeter" }                    
                });
            // The guard is required: with the flag false the display properties are null, and a
            // Dictionary initializer throws ArgumentNullException on a null key.
            if (hasLabelDisplays)
            {
                // The displays use a separate dictionary and call so they can be skipped as a
                // group; their names mirror the control renaming, for example ShapeDisplay becomes
                // "CurveDisplay".
                assignerScope.BuildAssignerControls(
                   new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
                   {                    
                    { InputDisplay, 
                        "InputDisplay" },
                    { DepthDisplay,
                        "EffectDisplay" },
                    { ShapeDisplay,
                        "CurveDisplay" },
                    { OrderDisplay,
                        "OrderDisplay" },
                    { OutputGainDisplay,
                        "OutputDisplay" }
                       });
            }
        }
        #endregion
        #endregion
    }
}
