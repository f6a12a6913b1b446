/*
 * Registers a PARAMControl console command that lists the parameter controllers and monitors for
 * routing destinations. DisplayParameterControl reads the arguments and narrows the registry's
 * destination records by substring matches on their key text for the route point, the optional
 * regularity and the optional regular, then prints each match. With a slave index it prints that
 * slave's mappings for each record; otherwise it prints every slave key, adding mappings when
 * verbose is set. Any exception is reported on the console instead of propagating.
 */
using	System							;
using	System.Linq						;
using	PRIRORA.CmdInterp						;
using	PRIRORA.ConsoleIO.Control				;
using	PRIRORA.SolraLor.Parameters				;
using	PRIRORA.NetworkTypes					;

namespace	ConsoleIO
{
    /// <summary>
    /// Command that displays the parameter controllers/monitors associated with routing points.
    /// </summary>
    internal	sealed	class	ParameterControlCommand
    {
        /// <summary>
        /// Constructs a <see cref="ParameterControlCommand"/>.
        /// </summary>
        internal	ParameterControlCommand()
        {
            // Binds the command name, help text, handler and argument list; the handler receives
            // the parsed UserArgumentValues.
            Cmd	=	new	Cmd
                    (	"PARAMControl"	,
						"Display parameter controllers/monitors associated with routing points."	,
                        DisplayParameterControl	,
                        new	Argument[]
                        {
                            new	MandatoryArgument	(	"routePoint",
                									"Routing source or destination name (e.g. 'Input A')."	)	,
                            new	OptionalArgument	(	"regularity",	"Regularity of the parent of the route point."	)	,
                            new	OptionalArgument	(	"regular",		"Regular of the parent of the route point (must be supplied if regularity was)."	)	,
                            new	SwitchArgument	(	'v',	"verbose",		"Display verbose output (ignored if -s is specified)."	)	,
                            new	SwitchValueArgument	(	's',	"slaveIndex",	"Index of a formatted slave."	)
                        }
                )	;
        }

        /// <summary>
        /// Gets the associated <see cref="CmdBase"/>.
        /// </summary>
        public	CmdBase	Cmd{get;	private	set;}

        void	DisplayParameterControl(	UserArgumentValues	arguments	)
        {
            try
            {
                string										routePoint	;
                arguments.GetValueForArgument(	"routePoint",	out	routePoint	)	;

                // The query is lazy: the Where filters added below run only when ToArray
                // enumerates it. Matching uses string.Contains, so it is case-sensitive and the
                // route point can match any part of the key text.
                var	records	=	DspAudioParameterControllersLookup.DspDestParameterControlRegistry.Records
                                            .	Select(	x	=>	new	{	DestString	=	x.Key.ToString(),	ParameterControlProvider	=	x.Value	}	)
                                            .Where(	record	=>	record.DestString.Contains(routePoint)	)	;

                if	(	arguments.GetEnumValueForArgument<AssignerRegularity>	(	"regularity",	out	var	regularity	)	)
                {
                    var	regularityAsString						=	regularity.ToString()	;
                    // Keeps only keys whose text contains the enum value's name anywhere.
                    records	=	records.Where	(	x	=>	x.	DestString	.	Contains(	regularityAsString)	)	;
                }

                if	(	arguments.	GetInt32ValueForArgument(	"regular"	,	out	var	regular	)	)
                {
                    // The trailing space stops a regular of 1 from matching a key whose number is
                    // 12.
                    var	regularAsString	=	$"{regular} "	;
                    var	regularLength	=	regularAsString.Length	;

                    // Returns the regularLength characters after the first space, or empty when
                    // there is no space or too few characters remain. Example: for "Input 12 A"
                    // and regular 12, the text is "12 " of length 3, the space is at 5, and length
                    // 10 exceeds 8, so Substring(6, 3) gives "12 " and it matches; with regular 1
                    // it gives "12", which does not contain "1 ".
                    Func<string,	string>	toDelimiter	=	s	=>
                    {
                        var	index	=	s.IndexOf	(	' '	)	;
                        if	(	-1	==	index	)
                            return	string.Empty	;

                        // The bound check guarantees that index + 1 + regularLength fits within
                        // the string before Substring runs.
                        return	s.Length	<=	index	+	regularLength	?
                            string.Empty :
                                s.Substring(	index		+	1	,
                                        regularLength	);
                    };

                    records	=	records.Where	(
                                record	=>	toDelimiter(record.DestString)
                                        .Contains(regularAsString)	)	;
                }

                // Materialises the query once so the count and the printing loops see the same
                // records.
                var	v	=	records	.	ToArray()	;

                if	(	v	.	Length	==	0	)
                {
                    Console	.	WriteLine(	"Found no records."	)	;
                }
                else
                {
                    Console	.	WriteLine(	"Found {0} record(s):\n",	v	.	Length	)	;

                    // A mapping without a parameter prints "no parameter" in place of its value.
                    Action<IMapsToParameter>	printMapping	=	c	=>
                    {
                        Parameter	parameter	=	c	.	Parameter	;
                        var	s	=	parameter	==	null	?	"no parameter"	:	parameter.ToString()	;
                        Console.WriteLine(	"\t{0} [{1}]",	c.MappingKey,	s	);
                    };

                    // With a slave index, only that slave is shown for each record, and the
                    // verbose switch is not read.
                    if	(	arguments.GetInt32ValueForArgument(	"slaveIndex",	out	var	index	)	)
                    {
                        foreach	(var	record	in	v)
                        {
                            var	pC	=	record.ParameterControlProvider;

                            Console.WriteLine(	"{0}: {1}",	record	.	DestString	,	pC	)	;

                            var controllersAndMonitors	=	pC	.	GetControllersAndMonitors(	index	)	;

                            // A null result means the provider has no slave at that index.
                            if	(	null	==	controllersAndMonitors	)
							    Console.WriteLine(" No slave {0} for {1}",index	,	record	.	DestString	)	;
                            else
                            {
                                Console.WriteLine	(	" Slave {0}:",	index	)	;
                                foreach	(	var controlGroup	in	controllersAndMonitors	)	printMapping(	controlGroup	)	;
                            }
                        }
                    }
                    else
                    {
                        var		verbose	=	arguments.	ArgumentIsPresent	(	"verbose"	)	;

                        foreach	(	var	record	in	v	)
                        {
                            var	parameterControlProvider	=	record	.	ParameterControlProvider	;

                            Console	.	WriteLine(	"{0}: {1}",	record	.	DestString,	parameterControlProvider	)	;

                            foreach	(	var	slave	in	parameterControlProvider.AllControllersAndMonitors	)
                            {
                                Console.WriteLine	(	" Slave {0}:",	slave.Key	)	;

                                // Without verbose, only the slave keys are listed, not their
                                // mappings.
                                if(!verbose)continue;

                                foreach	(var	mapping	in	slave.Value)
                                    printMapping	(	mapping	);
                            }
                        }
                    }
                }

                Console.WriteLine();
            }
            catch	(	Exception	ex	)
            {
                // Errors from the registry, argument parsing or printing end the command with just
                // the exception message.
                Console
                    .	WriteLine	(	$"Encountered an error querying parameter control: {ex.Message}"	)	;
            }
        }
    }
}
