/*
 * Reads the XLIFF file named on the command line and passes the parsed document through
 * BlankTargetMerger. It then writes the result as a new indented file in the same folder. Main
 * checks the argument, then calls ReadDocument, the merger and WriteDocument in that order.
 */
using System;
using System.IO;

using Welvemex.XliffLib;
using Localization.Xliff.OM.Core;
using Localization.Xliff.OM.Exceptions;
using Localization.Xliff.OM.Serialization;

namespace XliffConsole
{
    class Program
    {
        static void Main(string[] args)
        {
            // Exactly one argument is accepted; anything else prints usage and exits with code 1.
            if (args.Length != 1)
            {
                Console.WriteLine("XliffConsole Helper\n\nFixes missing blank targets on a xliff file\n\nUsage:\n\tXliffConsole FileName\n\nOutputs new file to same folder (with date stamp in filename)");
                Environment.Exit(1);
            }

            string file = args[0];
            if (!System.IO.File.Exists(file))
            {
                Console.WriteLine("ERROR: File " + file + " can't be found");
                Environment.Exit(1);
            }

            Console.WriteLine("Processing....");
            var oldMergedFile = ReadDocument(file);
            var newMergedFile = new BlankTargetMerger().ExecuteMerge(oldMergedFile);


            // For an input named app.xlf, this builds app_yyyyMMdd_HHmmss.xlf, stamped with local
            // time to the second. A bare file name has an empty directory, so the output lands in
            // the current directory.
            string outputPath = Path.Combine(Path.GetDirectoryName(file), string.Format("{0}_{1:yyyyMMdd_HHmmss}{2}", Path.GetFileNameWithoutExtension(file), DateTime.Now, Path.GetExtension(file)));
            
            WriteDocument(newMergedFile, outputPath);

            Console.WriteLine("Saved to " + outputPath);

            Console.WriteLine("Complete");
        }

        public static XliffDocument ReadDocument(string file)
        {
            XliffDocument document;
            try
            {
                using (FileStream fStream = new FileStream
                    (file, FileMode.Open, FileAccess.Read))
                {
                    document = new XliffReader().Deserialize(fStream);
                }
            }
            catch (ValidationException e)
            {
                Console.WriteLine("Error Loading XLIFF: {0} {1} [{2}]",
                         e.SelectorPath, e.Message, e.ErrorNumber);
                // After logging, the exception propagates, so Main stops before any output file is
                // written.
                throw e;
            }

            return document;
        }

        public static void WriteDocument(XliffDocument document, string file)
        {
            // FileMode.Create truncates an existing file of that name, such as one written by a
            // run in the same second.
            using (FileStream fStream = new FileStream
               (file, FileMode.Create, FileAccess.Write))
            {
                XliffWriter writer = new XliffWriter(
                     new XliffWriterSettings { Indent = true });

                writer.Serialize(fStream, document);
            }
        }
    }


}
