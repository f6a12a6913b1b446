/*
 * Unpacks a zipped show file into a new folder beside it and turns each LZ4-compressed .dat file
 * inside into an .xml file. Extract checks the source, creates a folder named after the file,
 * unzips into it, then walks all .dat files. Each stage reports through Console and stops the run
 * on failure. A failure on a single .dat file is only printed, and the walk goes on.
 */
using System;
using System.IO;
using System.IO.Compression;
using LZ4;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
    public class ShowfileXmlExtractor
    {
        /// <summary>
        /// Number of leading header bytes skipped in each .dat file before the LZ4 stream begins.
        /// </summary>
        private const int headerDataOffset = 256;

        public ShowfileXmlExtractor()
        {

        }
        public void Extract(string filePath)
        {
            if (!File.Exists(filePath))
            {
                Console.WriteLine($"File path {filePath} does not exist, exiting.");
                return;
            }

            string showDir = Path.GetDirectoryName(filePath);
            string showName = Path.GetFileNameWithoutExtension(filePath);

            PriroraAssert.Assert(showName != null, @"showName != null");
            PriroraAssert.Assert(showDir != null, @"showDir != null");
            string outputDir = Path.Combine(showDir, showName);
            // Refusing an existing folder keeps an earlier extraction from being written over;
            // Shows\Gala.sho extracts to Shows\Gala.
            if (Directory.Exists(outputDir))
            {
                Console.WriteLine($@"Output dir {outputDir} already exists, exiting.");
                return;
            }

            Directory.CreateDirectory(outputDir);

            // If unzipping fails, the newly created folder is left in place.
            if (!Unzip(filePath, outputDir))
            {
                Console.WriteLine($"Unzip failed.");
                return;
            }

            try
            {
                // Process catches its own exceptions, so this mainly sees failures from listing
                // the .dat files.
                ExtractDataFiles(outputDir);
            }
            catch (Exception)
            {
                Console.WriteLine($".dat Translation failed.");
                return;
            }

            Console.WriteLine($"Completed.");
        }

        private bool Unzip(string sourceZipFile, string outputDir)
        {
            try
            {
                FileSystemFuncs.UnZip(sourceZipFile, outputDir);
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine($"Failed to unzip the {sourceZipFile} to {outputDir} due to exception {e.Message}");
            }

            return false;
        }

        private void ExtractDataFiles(string outputDir)
        {
            // AllDirectories makes the search include every subfolder of the unzipped tree.
            var dataFiles = Directory.GetFiles(outputDir, @"*.dat", SearchOption.AllDirectories);

            foreach (var dataFile in dataFiles)
            {
                string dumpDir = Path.GetDirectoryName(dataFile);
                PriroraAssert.Assert(dumpDir != null, @"outputDir != null");

                Process(dataFile, dumpDir);
            }
        }

        private void Process(string inputDatafile, string xmlOutputDir)
        {
            try
            {
                string xmlName = Path.GetFileNameWithoutExtension(inputDatafile);

                // For Scene.dat this is Scene.xml in the .dat file's own folder.
                string xmlCompleteFileName = Path.Combine(xmlOutputDir, xmlName + @".xml");
                byte[] data = File.ReadAllBytes(inputDatafile);
                // Files whose header does not name the DataContractLz4 scheme are skipped with a
                // message.
                if (!IsLZ4(data))
                {
                    Console.WriteLine($@"File {inputDatafile} not in LZ4 format, ignoring.");
                    return;
                }

                // The stream covers only the bytes after the header, so an input of 1000 bytes
                // gives 744 bytes of LZ4 data.
                using (var ms = new MemoryStream(data, headerDataOffset, data.Length - headerDataOffset))
                {
                    Console.WriteLine(@"Uncompressing {0}", inputDatafile);
                    using (Stream stream = new LZ4Stream(ms, CompressionMode.Decompress, false, 1048576))
                    {
                        using (FileStream outputfile = File.OpenWrite(xmlCompleteFileName))
                        {
                            try
                            {
                                // A failed copy is reported, and whatever was written so far stays
                                // in the .xml file.
                                stream.CopyTo(outputfile);
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine($@"Unable to extract {inputDatafile} because {e}");
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any other failure for this file is printed, and ExtractDataFiles goes on with
                // the next file.
                Console.WriteLine(e);
            }
        }

        private bool IsLZ4(byte[] showfileContents)
        {
            // Any exception while reading the header makes this return false, so the file is
            // treated as not LZ4.
            try
            {
                MementoSerializationScheme detectedScheme;
                bool isDeserializable = ClientDataHeader.GetSerializationScheme(showfileContents, out detectedScheme);
                // The DataContractLz4 scheme is the one taken to mean an LZ4-compressed XML body.
                bool isLZ4 = isDeserializable && (detectedScheme == MementoSerializationScheme.DataContractLz4);
                return isLZ4;
            }
            catch (Exception)
            {
                // Swallow
            }

            return false;
        }
    }
}
