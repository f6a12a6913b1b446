/*
 * Provides a console command that lists the parameter controllers and monitors registered against
 * routing destinations. The constructor builds the command and binds ListParameterControl to it as
 * its handler. The handler reads the arguments and narrows the registry records by substring tests
 * on each key's text. It then prints either one chosen slave's mappings or every slave of each
 * record. Any exception is caught and written to the console as a message rather than thrown.
 */
namespace ConsoleIO
{
	using PRIRORA.CmdInterp;
	using PRIRORA.ConsoleIO.Control;
	using PRIRORA.DspIO;
	using PRIRORA.SolraLor;
	using PRIRORA.NetworkTypes;
	using PRIRORA.SolraLor.Parameters;
	using System;
	using System.Linq;

	internal sealed class EditorInfo
	{
		internal EditorInfo()
		{
			Cmd = new Cmd("PARAMControl", "Display parameter controllers/monitors associated with routing points.",
							ListParameterControl,
							new MandatoryArgument("routePoint", "Routing source or destination name (e.g. 'Input A').", new object[0]),
							new OptionalArgument("regularity", "Regularity of the parent of the route point.", new object[0]),
							new OptionalArgument("regular", "Regular of the parent of the route point (must be supplied if regularity was).", new object[0]),
							new SwitchArgument('v', "verbose", "Display verbose output (ignored if -s is specified).", new object[0]),
							new SwitchValueArgument('s', "slaveIndex", "Index of a formatted slave.", new object[0]));
		}
		public CmdBase Cmd { get; private set; }


		// ReSharper disable ArrangeMethodOrOperatorBody
		// ReSharper disable UseStringInterpolation

		private void ListParameterControl(UserArgumentValues arguments)
		{
			try
			{
				string routePoint;
				arguments.GetValueForArgument("routePoint", out routePoint);
				// Keys are matched by substring on their ToString text, so a route point such as
				// 'Input A' also matches any longer key that contains it. The Select and Where
				// steps are deferred until ToArray runs them.
				var records = DspAudioParameterControllersLookup.DspDestParameterControlRegistry.Records.Select(x => new {DestString = x.Key.ToString(), ParameterControlProvider = x.Value})
						.Where(x => x.DestString.Contains(routePoint));

				AssignerRegularity regularity;

				// This filter applies only when the argument yields an AssignerRegularity. It
				// keeps keys whose text contains the enum's name anywhere.
				if (arguments.GetEnumValueForArgument("regularity", out regularity))
				{
					records = records.Where(x =>
					{
						var destString = x.DestString;
						return destString.Contains(regularity.ToString());
					});
				}

				int regular;

				if (arguments.GetInt32ValueForArgument("regular", out regular))
				{
					// The trailing space stops partial number matches: for regular 1 the prefix is
					// "1 ", which a part reading "12" does not contain.
					string regularPrefix = regular.ToString() + " ";

					int prefixLength = regularPrefix.Length;
					// Returns the prefixLength characters that follow the first space, or an empty
					// string when there is no space or the text is too short. For example, "Input
					// 1 A" with regular 1 gives spaceIndex 5 and prefixLength 2; the length 9 is
					// greater than 7, so Substring(6, 2) returns "1 ", which matches.
					Func<string, string> getRegularPart = x =>
					{
						int spaceIndex = x.IndexOf(' ');

						if (spaceIndex == -1)
						{
							return string.Empty;
						}

						if (x.Length <= spaceIndex + prefixLength)
						{
							return string.Empty;
						}

						return x.Substring(spaceIndex + 1, prefixLength);
					};

					records = records.Where(x => getRegularPart(x.DestString).Contains(regularPrefix));
				}

				// The filters run once here, so the count and both print loops use the same set of
				// records.
				var result = records.ToArray();

				if (result.Length == 0)
				{
					Console.WriteLine("Found no records.");
				}
				else
				{
					Console.WriteLine("Found {0} record(s):\n", result.Length);

					// Writes each mapping's key with its parameter, or "no parameter" when
					// Parameter is null.
					Action<IMapsToParameter> printMapping = mapping =>
					{
						Parameter param = mapping.Parameter;
						string parameterText = param == null ? "no parameter" : param.ToString();
						Console.WriteLine("\t{0} [{1}]", mapping.MappingKey, parameterText);
					};

					int slaveIndex;

					// When a slave index is given, only that slave is printed and verbose is never
					// read. A null result means the provider has no such slave, so the record gets
					// a note and is skipped.
					if (arguments.GetInt32ValueForArgument("slaveIndex", out slaveIndex))
					{
						foreach (var record in result)
						{
							Console.WriteLine("{0}: {1}", record.DestString, record.ParameterControlProvider);

							var mappings = record.ParameterControlProvider.GetControllersAndMonitors(slaveIndex);

							if (mappings == null)
							{
								Console.WriteLine(" No slave {0} for {1}", slaveIndex, record.DestString);
								continue;
							}

							Console.WriteLine(" Slave {0}:", slaveIndex);

							foreach (var mapping in mappings)
							{
								printMapping(mapping);
							}
						}
					}
					else
					{
						// Without verbose, only slave headings are written; with verbose, each
						// slave's mappings follow its heading.
						bool verbose = arguments.ArgumentIsPresent("verbose");

						foreach (var record in result)
						{
							Console.WriteLine("{0}: {1}", record.DestString, record.ParameterControlProvider);

							foreach (var keyValuePair in record.ParameterControlProvider.AllControllersAndMonitors)
							{
								Console.WriteLine(" Slave {0}:", keyValuePair.Key);

								if (verbose)
								{
									foreach (var parameter in keyValuePair.Value)
									{
										printMapping(parameter);
									}
								}
							}
						}
					}
				}

				Console.WriteLine();
			}
			catch (Exception ex)
			{
				// Only the exception message is shown, not its type or stack trace.
				Console.WriteLine("Encountered an error querying parameter control: " + ex.Message);
			}
		}


		// ReSharper restore UseStringInterpolation
		// ReSharper restore ArrangeMethodOrOperatorBody
	}
}
