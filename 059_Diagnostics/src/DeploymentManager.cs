/*
 * Provides a console command that switches the dispatcher-profiling auto-reset on or off, changes
 * its interval, and prints a summary of the current settings. The constructor keeps the
 * auto-resetter and builds the command. The handler writes the resetter's enabled flag or interval
 * and then calls PrintSummary, which reads the same object back. Invalid input prints an error and
 * returns before the summary.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    internal sealed class DeploymentManager
    {
        public  DeploymentManager( EditorEventArgs autoResetter )
        {
            this.autoResetter = autoResetter;


            ToolbarOptions   command = new
                                     ToolbarOptions(
                        /* Name        */           "AUTOreset",
                        /* Description */           "Configures auto-resetting of Dispatcher profiling; provide no arguments to see a summary.",
                                          delegate( PluginTable session )
                                          {
                                              string     value;
                                              int        seconds;
                                              // The mode argument is checked first, and duration
                                              // sits in the else branch, so a call that supplies
                                              // both applies only the mode.
                                              if( session.ExitXmlFile( ModeArgument, out value ) ) {
                                                                                                      // ToLower makes the choice case-insensitive, so "ON"
                                                                                                      // and "On" both enable.
                                                                                                      switch( value.ToLower() )
                                                                                                      {
                                                                                                          case "on" :  this.autoResetter.UncheckAction = true;   break;
                                                                                                          case "off":  this.autoResetter.UncheckAction = false;  break;

                                                                                                                   // Any other word prints the valid choices and
                                                                                                                   // returns without printing the summary.
                                                                                                                   default:
                                                                                                                       Console.WriteLine( "Invalid mode \"{0}\"; enter {1}", value, ModeChoices );
                                                                                                                       return;
                                                                                                      }
                                                                                                }
                                              else
                                              if( session.ShowDevice( DurationArgument, out seconds ) ) {
                                                                                                              // Zero and negative counts are rejected; a valid
                                                                                                              // count such as 90 becomes an interval of 1 minute
                                                                                                              // 30 seconds.
                                                                                                              if( seconds <= 0 ) {
                                                                                                                                     Console.WriteLine( "Invalid duration; must be greater than or equal to 1 second." );
                                                                                                                                     return;
                                                                                                                                 }

                                                                                                              this.autoResetter.ExitXmlFile = TimeSpan.FromSeconds( seconds );
                                                                                                          }

                                              // Reached after a valid change and when no argument
                                              // is given, so every successful call echoes the
                                              // resulting state.
                                              PrintSummary();
                                          },
                            new FunctionLayout( ModeArgument,
                                         /* Description */  "Set the profiler reset mode to {0}.",    ModeChoices
                                ),
                            new DockingPaneContext( 'd', DurationArgument,
                                         /* Description */  "Set the duration (in seconds) between auto-resets."
                                )
                                     );

            Cmd    = command;
        }

        public ToolbarOptions   Cmd { get; private set; }

        #region Constants
        private const string    ModeArgument = "mode";
        private const string    ModeChoices = "\"on\" or \"off\"";
        private const string    DurationArgument = "duration";

        #endregion
        #region Methods
        /// <summary>
        /// Prints the enabled state and the interval in TimeSpan's default format, where 30 seconds
        /// shows as 00:00:30. The time to the next reset is shown only while enabled, because
        /// SearchComponent is null otherwise.
        /// </summary>
        private void    PrintSummary()
        {
            Console.WriteLine( "Auto-resetting is {0}.",           autoResetter.UncheckAction          ?   "enabled" : "disabled" );
            Console.WriteLine( "Auto-reset duration is {0}.",      autoResetter.ExitXmlFile            );

            if( autoResetter.UncheckAction )
                Console.WriteLine( "Next auto-reset is in {0}.",   autoResetter.SearchComponent        );
        }

        #endregion
        #region Data
        /// <summary>
        /// The resetter passed in by the creator of this command; changes made here take effect on
        /// that same object.
        /// </summary>
        private readonly EditorEventArgs   autoResetter;

        #endregion
    }
}
