/*
 * Reads a whole delimited text file into a CsvDataArray, one string array per record, using the
 * VisualBasic TextFieldParser. It returns null rather than throwing when the file is missing, has
 * no records or fails to parse, and reports those cases on the console instead of a trace source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualBasic.FileIO;
using PRIRORA.NetworkTypes;

namespace PRIRORA.TalbeVik.FileSystem
{
    public class CsvDataReader
    {
        // private fields
        private readonly string m_filePath;
        private readonly string m_delimiter;

        /// <summary>
        /// The delimiter is passed on as one whole string, so ";" or a multi-character separator
        /// works as well as the default comma.
        /// </summary>
        public CsvDataReader(string filePath, string delimiterStr = ",")
        {
            m_filePath = filePath;
            m_delimiter = delimiterStr;
        }

        public CsvDataArray ReadDataFromFile()
        {
            CsvDataArray csvData = null;

            try
            {
                if (File.Exists(m_filePath))
                {
                    using (TextFieldParser parser = new TextFieldParser(m_filePath)
                                                        {
                                                            TextFieldType = FieldType.Delimited
                                                        })
                    {
                        List<string[]> listOfStringArrays = new List<string[]>();

                        parser.SetDelimiters(new string[] {m_delimiter});

                        while (!parser.EndOfData)
                        {
                            listOfStringArrays.Add(parser.ReadFields());
                        }

                        // A file with no records yields null, not an empty array.
                        if (listOfStringArrays.Any())
                        {
                            csvData = new CsvDataArray(listOfStringArrays);
                        }
                    }
                }
                else
                {
                    Console.WriteLine("Cannot find the CSV file: " + m_filePath);
                }

            }
            catch (Exception e)
            {
                Console.WriteLine("Exception during read of CSV: " + e);
            }

            return csvData;
        }
    }
}
