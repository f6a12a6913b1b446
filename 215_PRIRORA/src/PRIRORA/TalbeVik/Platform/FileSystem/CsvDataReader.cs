/*
 * Parses a delimited text file into a CsvDataArray of rows using the Visual Basic TextFieldParser,
 * with the delimiter fixed at construction. Each call to ReadDataFromFile reads the whole file
 * again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualBasic.FileIO;
using PRIRORA.NetworkTypes;


namespace PRIRORA.TalbeVik.Platform.FileSystem
{
	public class CsvDataReader
	{
		private readonly string filePath;
		private readonly string delimiter;

		public CsvDataReader(string filePath, string delimiterStr = ",")
		{
			this.filePath = filePath;
			this.delimiter = delimiterStr;
		}

		public CsvDataArray ReadDataFromFile()
		{
			// Null is returned for a missing file, a file with no records or any exception during
			// parsing. Only the missing-file and exception cases print a console message.
			CsvDataArray csvDataIn = null;
			try
			{
				if (File.Exists(this.filePath))
				{
					using (TextFieldParser tfp = new TextFieldParser(this.filePath) { TextFieldType = FieldType.Delimited })
					{
						List<string[]> values = new List<string[]>();
						// The whole delimiter string is passed as a single delimiter.
						tfp.SetDelimiters(this.delimiter);
						while (!tfp.EndOfData)
						{
							values.Add(tfp.ReadFields());
						}
						if (values.Any())
						{
							csvDataIn = new CsvDataArray(values);
						}
					}
				}
				else
				{
					Console.WriteLine("Cannot find the CSV file: " + this.filePath);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Exception during read of CSV: " + ex);
			}
			return csvDataIn;
		}
	}
}
