/*
 * Builds a fixed set of twelve child view models in the constructor: five real-valued controls,
 * one meter, one LED switch and five label displays. Each is exposed through a property with a
 * private setter. LoadInScope later hands every one of them to an AssignerScope, keyed by a string
 * name. Three property names differ from their scope names: Depth is registered as "Effect", Shape
 * as "Curve" and OutputGain as "Output", and their displays follow the same renaming.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Other
{
    public class VhdSmallScreenViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        
        #region Constructors
               
        public VhdSmallScreenViewModel()
        {
            // Each property is assigned inside the argument list, so C#'s left-to-right evaluation
            // sets all twelve properties before AddChildren receives them. These are the same
            // instances LoadInScope registers later.
            AddChildren(Input = new SelectableRealAssignerControlData(),
                        
                InputMeter = new MeterViewModel
                { 
                    MaxDisplayBars = 3
                },

                Clip = new LedSwitchAssignerControlViewModel(),
                Depth = new SelectableRealAssignerControlData(),
                Shape = new SelectableRealAssignerControlData(),
                Order = new SelectableRealAssignerControlData(),
                OutputGain = new SelectableRealAssignerControlData(),

                InputDisplay = new LabelDisplayViewModel(),
                DepthDisplay = new LabelDisplayViewModel(),
                ShapeDisplay = new LabelDisplayViewModel(),
                OrderDisplay = new LabelDisplayViewModel(),
                OutputGainDisplay = new LabelDisplayViewModel());
        }
               
        #endregion

        #region Properties

        #region Public Properties


        /// <summary>
        /// Verbatim string, so the backslashes are path separators and not escapes; the relative
        /// path is fixed and has no setter.
        /// </summary>
        public string VhdImage => @"Other\VHD\VHDsat-visual-57.png";            

        /// <summary>
        /// Only the constructor assigns these private setters; assigning a new instance elsewhere
        /// would make LoadInScope register an object other than the one passed to AddChildren.
        /// </summary>
        public SelectableRealAssignerControlData Input
        {
            get;
            private set;
        }

        public MeterViewModel InputMeter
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
            // Each control instance is a key and its scope name is the value. Dictionary throws on
            // a duplicate or null key, so every property must be a distinct, non-null object,
            // which the constructor provides. The display names mirror their controls, for example
            // DepthDisplay becomes "EffectDisplay" and OutputGainDisplay becomes "OutputDisplay".
            assignerScope.BuildAssignerControls(
                new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
                {                    
                    { Input, 
                        "Input" },
                    { InputMeter, 
                        "InputMeter" },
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
        #endregion
        #endregion

    }
}
