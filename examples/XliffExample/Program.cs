/*
 * Builds a sample translation job, then works in one of two modes. With one folder argument it
 * writes the job there as an XLIFF 1.2 file and an XLIFF 2.0 file. With a folder and a file name
 * it reads that edited file back into a fresh job and prints every target value. Before saving,
 * the 1.2 file goes through Xliff12Formatter's split and blank-target steps, and it goes through
 * MergeXliff before it is deserialized. Both modes use the same static options.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Serializers;
using Welvemex.TranslationManager.Serializers.Formatters;

namespace XliffExample
{
    /// <summary>
    /// A provider's part of a job: writes the job as XLIFF 1.2 and 2.0 files, and reads an edited
    /// file back into the job's targets.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Writing and reading share these options, so a file is read back with the settings it was
        /// written with.
        /// </summary>
        static readonly Welvemex.TranslationManager.Core.Serializers.TranslationSerializerOptions options = new Welvemex.TranslationManager.Core.Serializers.TranslationSerializerOptions { SplitHtml = true, RemoveBlanks = true };

        public static int Main(string[] args)
        {
            // Any argument count other than one or two prints the usage text and exits with 1; 0
            // means success.
            if (args.Length == 0 || args.Length > 2)
            {
                Console.WriteLine("Usage:\n\tXliffExample FOLDER          writes job.xliff12.xlf and job.xliff20.xlf\n\tXliffExample FOLDER FILE     reads an edited file back and prints the targets");
                return 1;
            }

            // Reading also starts from a newly built SampleJob, whose targets Deserialize fills
            // from the file.
            var job = SampleJob();
            if (args.Length == 1)
            {
                var xliff12 = new NuXliff12Serializer().Serialize(job, "en-US", "de-DE", options).Result;
                var formatter = new Xliff12Formatter();
                formatter.SplitXliff(xliff12, false);
                formatter.AddBlankTargets(xliff12);
                new NuXliff12Loader().SaveToFile(xliff12, Path.Combine(args[0], "job.xliff12.xlf"), true);

                var xliff20 = new Xliff2Serializer().Serialize(job, "en-US", "de-DE", options).Result;
                new Xliff20Loader().SaveToFile(xliff20, Path.Combine(args[0], "job.xliff20.xlf"), true);
                Console.WriteLine("Saved job.xliff12.xlf and job.xliff20.xlf in " + args[0]);
                return 0;
            }

            var file = Path.Combine(args[0], args[1]);
            try
            {
                // The root's version attribute picks the reader. A value starting with "2", as
                // "2.0", takes the 2.0 path; anything else, as "1.2", is merged and read as 1.2. A
                // root with no version attribute makes Value throw, which the catch below prints
                // as an error.
                var attempt = XElement.Load(file).Attribute("version").Value.StartsWith("2")
                    ? new Xliff2Serializer().Deserialize(new Xliff20Loader().LoadFromFile(file), job, options)
                    : new NuXliff12Serializer().Deserialize(new Xliff12Formatter().MergeXliff(new NuXliff12Loader().LoadFromFile(file)), job, options);
                // A failed attempt is rethrown so that load errors and deserialize failures both
                // print one error line and return 1.
                if (!attempt.Success) throw attempt.Exception;
            }
            catch (Exception e)
            {
                Console.WriteLine("ERROR: " + e.Message);
                return 1;
            }

            foreach (var line in Targets(job))
                Console.WriteLine(line);
            return 0;
        }

        /// <summary>
        /// The job's target values as "Node/alias: value" lines, inner values as "Node/alias/key".
        /// </summary>
        public static IEnumerable<string> Targets(TranslationJob job)
        {
            // Each line's path begins with the node's master name and the property alias, as
            // "Home/title".
            foreach (var node in job.Nodes)
                foreach (var group in node.Groups)
                    foreach (var property in group.Properties)
                        foreach (var line in Targets(node.MasterNodeName + "/" + property.Alias, property.Target))
                            yield return line;
        }

        static IEnumerable<string> Targets(string path, TranslationValue value)
        {
            // A value without child values gives one line. Otherwise each inner value is walked
            // with its key added to the path. The About features target gives
            // "About/features/item1/heading", ".../summary" and ".../note", one line each.
            if (!value.HasChildValues())
                return new[] { path + ": " + value.Value };

            return value.InnerValues.SelectMany(inner => Targets(path + "/" + inner.Key, inner.Value));
        }

        /// <summary>
        /// A job of two nodes: a text and a rich text with inline HTML and a macro on Home, a nested
        /// value with inner values on About. Targets have the sources' shape, with no text yet.
        /// </summary>
        public static TranslationJob SampleJob()
        {
            var home = Node(1101, "Home");
            home.AddProperty(Property(1, "Content", "title", Text("Umbraco.TextBox", "Welcome to our site")));
            home.AddProperty(Property(2, "Content", "bodyText", new TranslationValue("Body", "Umbraco.TinyMCE", "bodyText")
            {
                HtmlControl = true,
                Value = "<p>We make <strong>fine</strong> tools. They last for years.</p>\n<p>Write to us:</p>\n<UMBRACO_MACRO macroAlias=\"contactForm\" />"
            }));

            var about = Node(1102, "About");
            var features = new TranslationValue("Features", "Umbraco.NestedContent", "features");
            var first = new TranslationValue("Item 1", "Umbraco.NestedContent", "features/0");
            first.InnerValues.Add("heading", Text("Umbraco.TextBox", "Made to last"));
            first.InnerValues.Add("summary", Text("Umbraco.TextArea", "Every tool is tested."));
            first.InnerValues.Add("note", Text("Umbraco.TextBox", ""));
            features.InnerValues.Add("item1", first);
            about.AddProperty(Property(3, "Content", "features", features));

            return new TranslationJob
            {
                Id = 12,
                Name = "Sample job",
                SourceCulture = new CultureInfoView { Name = "en-US" },
                TargetCulture = new CultureInfoView { Name = "de-DE" },
                Nodes = new List<TranslationNode> { home, about }
            };
        }

        /// <summary>
        /// Key is a new Guid on every call, so two runs never build nodes with the same Key.
        /// </summary>
        static TranslationNode Node(int id, string name)
            => new TranslationNode { Id = id, Key = Guid.NewGuid(), MasterNodeId = id, MasterNodeName = name };

        static TranslationValue Text(string editorAlias, string value)
            => new TranslationValue(editorAlias) { Value = value };

        /// <summary>
        /// The target starts as a Blank copy of the source: the same tree with no text.
        /// </summary>
        static TranslationProperty Property(int id, string group, string alias, TranslationValue source)
            => new TranslationProperty { Id = id, Group = group, Alias = alias, Source = source, Target = Blank(source) };

        /// <summary>
        /// Display name, editor alias, path and HtmlControl are copied. Value is not copied. Inner
        /// values are copied recursively under the same keys, so every source leaf has a target
        /// leaf at the same path.
        /// </summary>
        static TranslationValue Blank(TranslationValue value)
        {
            var blank = new TranslationValue(value.DisplayName, value.EditorAlias, value.Path) { HtmlControl = value.HtmlControl };
            foreach (var inner in value.InnerValues)
                blank.InnerValues.Add(inner.Key, Blank(inner.Value));
            return blank;
        }
    }
}
