/*
 * Round-trip tests for several XLIFF 1.2 and 2.0 serializer and loader pairs. RoundTrip serializes
 * the sample job and saves it, then checks the namespace and version. Next it fakes a translation
 * by adding "DE "-prefixed targets, and finally loads the file and deserializes it back into the
 * same job, whose targets AssertTranslated checks. Other tests cover the 1.2 formatter's HTML
 * encoding and splitting, how HTML is segmented, behaviour when targets are missing, loaders
 * refusing the other XLIFF version, save/load equality, and the overwrite rule for existing files.
 * Each TempFile call gives a fresh random folder, so tests do not share files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Localization.Xliff.OM.Exceptions;
using Welvemex.TranslationManager.Core;
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Serializers;
using Welvemex.TranslationManager.Core.Xliff;
using Welvemex.TranslationManager.Serializers;
using Welvemex.TranslationManager.Serializers.Formatters;
using Welvemex.XliffLib;
using Welvemex.XliffLib.Xliff12.NuModels;
using Umbraco.Core.Logging;
using Xunit;
using Example = XliffExample.Program;
using Nu12 = Welvemex.TranslationManager.Serializers.NuXliff12Serializer;
using CoreNu12 = Welvemex.TranslationManager.Core.Serializers.NuXliff12Serializer;

namespace Welvemex.TranslationManager.Tests
{
    public class XliffSerializerTests
    {
        private static readonly TranslationSerializerOptions Split = new TranslationSerializerOptions { SplitHtml = true, RemoveBlanks = true };
        /// <summary>
        /// Same as Split except that CopyFromSource is on; the missing-target test uses it to check
        /// fallback to the source text.
        /// </summary>
        private static readonly TranslationSerializerOptions Copy = new TranslationSerializerOptions { SplitHtml = true, RemoveBlanks = true, CopyFromSource = true };
        private static readonly ILogger Logger = new ConsoleLogger();
        /// <summary>
        /// Identity edit: the saved file keeps no targets, because it replaces Translate.
        /// </summary>
        private static readonly Func<XElement, XElement> NoTargets = x => x;

        /// <summary>
        /// Expected body when HTML is split: each paragraph is its own source, so Translate
        /// prefixes "DE " at the start of every paragraph.
        /// </summary>
        private const string SplitBody = "Home/bodyText: <p>DE We make <strong>fine</strong> tools. They last for years.</p>\n<p>DE Write to us:</p>\n";
        private const string MacroBody = SplitBody + "<UMBRACO_MACRO macroAlias=\"contactForm\" />";
        /// <summary>
        /// Serializers that keep the body whole put it in one source, so only one "DE " comes
        /// before the full value.
        /// </summary>
        private static readonly string WholeBody = "Home/bodyText: DE " + Example.SampleJob().Nodes[0].Groups[0].Properties[1].Source.Value;

        /// <summary>
        /// Serializes the sample job, saves it, checks the file's XLIFF version, gives every source
        /// a target ("DE " before its first text) unless edit says otherwise, then loads it and
        /// reads it back into the job.
        /// </summary>
        private static TranslationJob RoundTrip<T>(string version, Func<TranslationJob, T> write, Action<T, string> save, Func<string, T> load,
            Action<T, TranslationJob> read, Func<XElement, XElement> edit)
        {
            // A fresh sample job is both the thing serialized and the object the file is read back
            // into, so the targets end up on this instance.
            var job = Example.SampleJob();
            var file = TempFile();
            save(write(job), file);

            // Whitespace is preserved so that re-saving after the edit does not change the source
            // text.
            var xml = XElement.Load(file, LoadOptions.PreserveWhitespace);
            Assert.Equal("urn:oasis:names:tc:xliff:document:" + version, xml.Name.NamespaceName);
            Assert.Equal(version, (string)xml.Attribute("version"));
            (edit ?? Translate)(xml).Save(file);

            read(load(file), job);
            return job;
        }

        /// <summary>
        /// Only builds the path: the random folder is not created here, so the save step or the
        /// caller must create it.
        /// </summary>
        private static string TempFile() => Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "job.xlf");

        private static XElement Translate(XElement xml)
        {
            // ToList takes a snapshot first, because adding target elements while walking
            // Descendants would change the sequence being walked. Sources under ignorable are
            // skipped.
            foreach (var source in xml.Descendants().Where(x => x.Name.LocalName == "source" && x.Parent.Name.LocalName != "ignorable").ToList())
            {
                // The source's child nodes already have a parent, so LINQ to XML clones them into
                // the target and leaves the source unchanged.
                var target = new XElement(source.Name.Namespace + "target", source.Nodes());
                // The first non-blank text node, CDATA included, gets the prefix. For example,
                // "<p>We make" in a CDATA becomes "DE <p>We make". An empty source gives an empty
                // target.
                var text = target.DescendantNodes().OfType<XText>().FirstOrDefault(x => x.Value.Trim() != "");
                if (text != null) text.Value = "DE " + text.Value;
                // Any existing target is removed so that each source ends with exactly one target,
                // placed right after it.
                source.Parent.Elements(target.Name).Remove();
                source.AddAfterSelf(target);
            }
            return xml;
        }

        private static void AssertTranslated(TranslationJob job, string body, string prefix = "DE ")
        {
            // Carriage returns are stripped because merged 1.2 bodies use \r\n line ends.
            var targets = Example.Targets(job).Select(x => x.Replace("\r", "")).ToList();
            Assert.Contains("Home/title: " + prefix + "Welcome to our site", targets);
            Assert.Contains("About/features/item1/heading: " + prefix + "Made to last", targets);
            Assert.Contains("About/features/item1/summary: " + prefix + "Every tool is tested.", targets);
            // A null body skips the body check; the source-fallback cases use that.
            if (body != null) Assert.StartsWith(body, targets.Single(x => x.StartsWith("Home/bodyText")));
        }

        private static TranslationJob Nu12Trip(TranslationSerializerOptions options, Func<XElement, XElement> edit = null)
        {
            var formatter = new Xliff12Formatter();
            var loader = new NuXliff12Loader();
            // The 1.2 document is split before saving and merged again after loading, so the file
            // holds split units.
            return RoundTrip("1.2", j => formatter.SplitXliff(new Nu12().Serialize(j, "en-US", "de-DE", options).Result, false),
                (d, f) => loader.SaveToFile(d, f), loader.LoadFromFile,
                (d, j) => Assert.True(new Nu12().Deserialize(formatter.MergeXliff(d), j, options).Success), edit);
        }

        private static TranslationJob Xliff2Trip(TranslationSerializerOptions options, Func<XElement, XElement> edit = null)
        {
            var loader = new Xliff20Loader();
            // The third SaveToFile argument allows overwriting; a false value throws IOException
            // when the file exists.
            return RoundTrip("2.0", j => new Xliff2Serializer().Serialize(j, "en-US", "de-DE", options).Result,
                (d, f) => loader.SaveToFile(d, f, true), loader.LoadFromFile,
                (d, j) => Assert.True(new Xliff2Serializer().Deserialize(d, j, options).Success), edit);
        }

        /// <summary>This serializer has no RemoveBlanks: a blank value's unit would come back with no target.</summary>
        private static TranslationJob DirectTrip(TranslationSerializerOptions options, Func<XElement, XElement> edit = null)
        {
            var loader = new Xliff20Loader();
            return RoundTrip("2.0", j => new Xliff2DirectSerializer().Serialize(WithoutBlanks(j), "en-US", "de-DE", options).Result,
                (d, f) => loader.SaveToFile(d, f, true), loader.LoadFromFile,
                (d, j) => Assert.True(new Xliff2DirectSerializer().Deserialize(d, j, options).Success), edit);
        }

        private static TranslationJob WithoutBlanks(TranslationJob job)
        {
            // Mutates the job in place, before it is serialized.
            foreach (var property in job.Nodes.SelectMany(x => x.Groups).SelectMany(x => x.Properties))
                property.Source.RemoveBlanks();
            return job;
        }

        private static TranslationJob CoreNu12Trip(bool useSource, Func<XElement, XElement> edit = null, bool read = true)
        {
            var loader = new NuXliff12IOHelper();
            // read is the Success value expected from Deserialize, and useSource is passed
            // straight through to it.
            return RoundTrip("1.2", j => new CoreNu12(Logger).Serialize(j, "en-US", "de-DE", true).Result,
                (d, f) => loader.SaveToFile(d, f), loader.LoadFromFile,
                (d, j) => Assert.Equal(read, new CoreNu12(Logger).Deserialize(d, j, useSource).Success), edit);
        }

        private static TranslationJob Old12Trip(bool read, Func<XElement, XElement> edit = null)
        {
            var loader = new Xliff12IOHelper();
            return RoundTrip("1.2", j => new Xliff12Serializer(Logger).Serialize(j, "en-US", "de-DE", true).Result,
                (d, f) => loader.SaveToFile(d, f), loader.LoadFromFile,
                (d, j) => Assert.Equal(read, new Xliff12Serializer(Logger).Deserialize(d, j).Success), edit);
        }

        [Fact]
        public void NuXliff12SerializerWithFormatterRoundTrip()
        {
            // On this 1.2 route the macro comes back with a lowercased tag and attribute name.
            // StartsWith leaves the rest of the body unchecked.
            AssertTranslated(Nu12Trip(Split), SplitBody + "<umbraco_macro macroalias=\"contactForm\">");

            // An XML tool that re-saves the file writes an empty CDATA as an empty element.
            AssertTranslated(Nu12Trip(Split, x =>
            {
                // Translates first, then drops empty CDATA nodes to mimic that re-save.
                Translate(x).DescendantNodes().OfType<XCData>().Where(c => c.Value == "").Remove();
                return x;
            }), SplitBody + "<umbraco_macro macroalias=\"contactForm\">");
        }

        [Fact]
        public void Xliff2SerializerRoundTrip() => AssertTranslated(Xliff2Trip(Split), MacroBody);

        [Fact]
        public void Xliff2DirectSerializerRoundTrip() => AssertTranslated(DirectTrip(Split), MacroBody);

        [Fact]
        public void SerializersLeaveOutAnInnerValueThatIsNull()
        {
            var job = Example.SampleJob();
            // A null inner value is added; each serializer must still report success.
            job.Nodes[1].Groups[0].Properties[0].Source.InnerValues.Add("item2", null);
            Assert.True(new Xliff2Serializer().Serialize(job, "en-US", "de-DE", Split).Success);
            Assert.True(new Xliff2DirectSerializer().Serialize(job, "en-US", "de-DE", Split).Success);
            Assert.True(new Nu12().Serialize(job, "en-US", "de-DE", Split).Success);
        }

        [Fact]
        public void CoreSerializersRoundTrip()
        {
            AssertTranslated(CoreNu12Trip(false), WholeBody);

            // The old 1.2 serializer also keeps the body as one source.
            AssertTranslated(Old12Trip(true), WholeBody);

            var v2 = new Xliff20IOHelper();
            AssertTranslated(RoundTrip("2.0", j => new Xliff20Serializer().Serialize(j, "en-US", "de-DE", true).Result,
                (d, f) => v2.SaveToFile(d, f), v2.LoadFromFile,
                (d, j) => Assert.True(new Xliff20Serializer().Deserialize(d, j, true).Success), null), MacroBody);
        }

        [Fact]
        public void ExampleWritesBothFilesAndReadsAnEditedOneBack()
        {
            var folder = Path.GetDirectoryName(TempFile());
            var output = new StringWriter();
            var console = Console.Out;
            // Main writes to the console, so output is captured here and restored in finally even
            // when an assert fails.
            Console.SetOut(output);
            try
            {
                Assert.Equal(0, Example.Main(new[] { folder }));
                Assert.True(File.Exists(Path.Combine(folder, "job.xliff12.xlf")));
                var file = Path.Combine(folder, "job.xliff20.xlf");
                Translate(XElement.Load(file, LoadOptions.PreserveWhitespace)).Save(file);
                // With a file name as well, Main reads that edited file back and prints its
                // targets.
                Assert.Equal(0, Example.Main(new[] { folder, "job.xliff20.xlf" }));
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("About/features/item1/summary: DE Every tool is tested.", output.ToString());
        }

        [Fact]
        public void MissingTargetGivesTheSerializersErrorOrTheSource()
        {
            // The 1.2 serializer has no fallback to the source, whatever the options say.
            Assert.Throws<XliffParserException>(() => Nu12Trip(Copy, NoTargets));
            // Without CopyFromSource, the 2.0 serializer throws a parser error, the direct
            // serializer throws InvalidOperationException, and the core serializers report no
            // success.
            Assert.Throws<XliffParserException>(() => Xliff2Trip(Split, NoTargets));
            Assert.Throws<InvalidOperationException>(() => DirectTrip(Split, NoTargets));
            CoreNu12Trip(false, NoTargets, false);
            Old12Trip(false, NoTargets);

            // With the source fallback, each target equals its source: the prefix is empty and the
            // body is not checked.
            AssertTranslated(Xliff2Trip(Copy, NoTargets), null, "");
            AssertTranslated(DirectTrip(Copy, NoTargets), null, "");
            AssertTranslated(CoreNu12Trip(true, NoTargets), null, "");
        }

        private static string Xliff20(TranslationSerializerOptions options, bool direct = false)
        {
            var job = Example.SampleJob();
            var document = direct ? new Xliff2DirectSerializer().Serialize(job, "en-US", "de-DE", options).Result
                : new Xliff2Serializer().Serialize(job, "en-US", "de-DE", options).Result;
            // Returns the 2.0 document as a string, so the tests can check its exact markup.
            return new SimpleExtractor().Write(document, false);
        }

        [Fact]
        public void SplitHtmlMakesParagraphSegmentsInlineCodesAndMacroPlaceholders()
        {
            foreach (var xml in new[] { Xliff20(Split), Xliff20(Split, true) })
            {
                // A split paragraph becomes its own segment, and strong becomes a pc code with a
                // start/end data reference pair, type fmt and subtype xlf:b.
                Assert.Contains("<segment><source><![CDATA[We make ]]><pc id=\"1\" dataRefStart=\"d1\" dataRefEnd=\"d2\" type=\"fmt\" subType=\"xlf:b\"><![CDATA[fine]]></pc>", xml);
                Assert.Contains("<source><![CDATA[Write to us:]]></source>", xml);
                // The macro becomes a placeholder whose disp is the macro alias.
                Assert.Contains("<ph id=\"m1\" dataRef=\"m1\" disp=\"contactForm\" />", xml);
            }

            // Without SplitHtml the paragraph markup stays inside one CDATA source.
            Assert.Contains("<source><![CDATA[<p>We make <strong>fine</strong> tools.", Xliff20(new TranslationSerializerOptions()));
            // Without RemoveBlanks the blank note property still gets a unit with an empty source;
            // the next assert shows Split leaves it out.
            Assert.Contains("<unit id=\"u13\" name=\"note\"><segment><source /></segment></unit>", Xliff20(new TranslationSerializerOptions()));
            Assert.DoesNotContain("name=\"note\"", Xliff20(Split));

            var codes = new TranslationSerializerOptions
            {
                SplitHtml = true,
                AddtionalInlineCodes = new Dictionary<string, InlineCode> { { "strong", new InlineCode { CodeType = InlineCodeTypes.UserInterface, SubType = "x-button" } } }
            };
            // Extra inline codes map a tag name to a code type and subtype, here strong to ui and
            // x-button.
            Assert.Contains("type=\"ui\" subType=\"x-button\"", Xliff20(codes));
        }

        [Fact]
        public void Xliff12FormatterSplitsEncodesAndFillsBlankTargets()
        {
            var formatter = new Xliff12Formatter();
            var html = "We make <strong>fine</strong> tools &amp; more.";
            var encoded = formatter.EncodeHtmlString(html);
            // The tag pair becomes bpt/ept with a shared id and escaped markup, and the existing
            // entity stays as it is. Decoding restores the tags and unescapes &amp; to &.
            Assert.Equal("We make <bpt id=\"1\">&lt;strong&gt;</bpt>fine<ept id=\"1\">&lt;/strong&gt;</ept> tools &amp; more.", encoded);
            Assert.Equal("We make <strong>fine</strong> tools & more.", formatter.DecodeHtmlString(encoded));

            var document = formatter.SplitXliff(new Nu12().Serialize(Example.SampleJob(), "en-US", "de-DE", Split).Result, true);
            // The path is file, body, first group, first nested group, first nested group, first
            // unit: the title unit.
            var title = (TransUnit)document.Files[0].Body.Groups[0].Resources.Cast<Group>().First().Resources.Cast<Group>().First().Resources[0];
            title.Target = new ValueGroup("Willkommen");
            // Only units with no target get an empty one, so the title keeps "Willkommen".
            formatter.AddBlankTargets(document);

            string xml;
            // StripCData gives the XML as a stream with CDATA sections replaced by escaped text.
            using (var stream = formatter.StripCData(document))
                xml = new StreamReader(stream).ReadToEnd();
            Assert.DoesNotContain("CDATA", xml);
            Assert.Contains("<source>We make <bpt id=\"1\">&lt;strong&gt;</bpt>fine<ept id=\"1\">&lt;/strong&gt;</ept> tools. They last for years.</source>", xml);
            Assert.Contains("<target>Willkommen</target>", xml);
            // Splitting on the empty target gives one more piece than there are matches, so 6
            // means 5 blank targets.
            Assert.Equal(6, xml.Split(new[] { "<target></target>" }, StringSplitOptions.None).Length);

            // Merged back, encoded units give their markup again, line breaks with no close tag.
            var job = Example.SampleJob();
            job.Nodes[0].Groups[0].Properties[1].Source.Value = "<p>We make <strong>fine</strong> tools.<br>Really.</p><br><p>Write to us.</p>";
            var merged = formatter.MergeXliff(formatter.SplitXliff(new Nu12().Serialize(job, "en-US", "de-DE", Split).Result, true));
            var body = (TransUnit)merged.Files[0].Body.Groups[0].Resources.Cast<Group>().First().Resources.Cast<Group>().ElementAt(1).Resources[0];
            // Each top-level block ends with \r\n, but a top-level br runs on into the paragraph
            // after it. The br inside the paragraph stays unclosed.
            Assert.Equal("<p>We make <strong>fine</strong> tools.<br>Really.</p>\r\n<br><p>Write to us.</p>\r\n", body.Source.Value);
        }

        [Fact]
        public void Xliff12LoaderKeepsMarkupOfTargetsWithoutCData()
        {
            var file = TempFile();
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // A hand-written 1.2 target, with no CDATA, mixes escaped HTML and a bpt/ept pair.
            File.WriteAllText(file, "<xliff version='1.2' xmlns='urn:oasis:names:tc:xliff:document:1.2'><file original='12'><body><group id='1101_1'>" +
                "<trans-unit id='2_6'><source>a</source><target>DE &lt;p&gt;Hallo <bpt id='1'>&lt;b&gt;</bpt>x<ept id='1'>&lt;/b&gt;</ept>&lt;/p&gt;</target></trans-unit></group></body></file></xliff>");

            var unit = (TransUnit)new Xliff12Formatter().MergeXliff(new NuXliff12Loader().LoadFromFile(file)).Files[0].Body.Groups[0].Resources[0];
            // Merging decodes both kinds back to plain markup.
            Assert.Equal("DE <p>Hallo <b>x</b></p>", unit.Target.Value);
        }

        [Fact]
        public void LoadersRefuseADocumentOfTheOtherVersion()
        {
            var v20 = TempFile();
            new Xliff20Loader().SaveToFile(new Xliff2Serializer().Serialize(Example.SampleJob(), "en-US", "de-DE", Split).Result, v20, true);
            var v12 = TempFile();
            new NuXliff12Loader().SaveToFile(new Nu12().Serialize(Example.SampleJob(), "en-US", "de-DE", Split).Result, v12);

            // 2.0 loaders reject a 1.2 file with ValidationException, and 1.2 loaders reject a 2.0
            // file with InvalidOperationException.
            Assert.Throws<ValidationException>(() => new Xliff20Loader().LoadFromFile(v12));
            Assert.Throws<ValidationException>(() => new Xliff20IOHelper().LoadFromFile(v12));
            Assert.Throws<InvalidOperationException>(() => new NuXliff12Loader().LoadFromFile(v20));
            Assert.Throws<InvalidOperationException>(() => new Xliff12IOHelper().LoadFromFile(v20));
        }

        /// <summary>
        /// Adapts a loader to the delegate form, always saving with overwrite allowed.
        /// </summary>
        private static void SavesAndLoadsEqual<T>(T document, ITranslationLoader<T> loader)
            => SavesAndLoadsEqual(document, (d, f) => loader.SaveToFile(d, f, true), loader.LoadFromFile, loader.WriteToStream);

        private static void SavesAndLoadsEqual<T>(T document, IXliffIOHelper<T> helper)
            => SavesAndLoadsEqual(document, (d, f) => helper.SaveToFile(d, f, true), helper.LoadFromFile, helper.WriteToStream);

        private static void SavesAndLoadsEqual<T>(T document, Action<T, string> save, Func<string, T> load, Action<Stream, T> write)
        {
            var file = TempFile();
            save(document, file);
            // Compares the document as written by the same writer before saving and after loading.
            Assert.Equal(Xml(document, write), Xml(load(file), write));
        }

        private static string Xml<T>(T document, Action<Stream, T> write)
        {
            using (var stream = new MemoryStream())
            {
                write(stream, document);
                // The stream's bytes are decoded as UTF-8 so that the two writes compare as
                // strings.
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        [Fact]
        public void EachLoaderSavesADocumentAndLoadsItBackEqual()
        {
            var job = Example.SampleJob();
            var nu = new Xliff12Formatter().SplitXliff(new Nu12().Serialize(job, "en-US", "de-DE", Split).Result, false);
            var old = new Xliff12Serializer(Logger).Serialize(job, "en-US", "de-DE", false).Result;
            var v20 = new Xliff2Serializer().Serialize(job, "en-US", "de-DE", Split).Result;
            SavesAndLoadsEqual(nu, new NuXliff12Loader());
            SavesAndLoadsEqual(nu, new NuXliff12IOHelper());
#pragma warning disable 618 // Xliff12Loader is obsolete, yet still a loader
            SavesAndLoadsEqual(old, new Xliff12Loader());
#pragma warning restore 618
            var helper = new Xliff12IOHelper();
            // Saves once with overwrite allowed, then checks that a second save to the same file
            // without overwrite throws IOException.
            SavesAndLoadsEqual(old, (d, f) => { helper.SaveToFile(d, f, true); Assert.Throws<IOException>(() => helper.SaveToFile(d, f, false)); },
                helper.LoadFromFile, helper.WriteToStream);
            SavesAndLoadsEqual(v20, new Xliff20Loader());
            SavesAndLoadsEqual(v20, new Xliff20IOHelper());
        }

        [Fact]
        public void LoadersSaveToABareFileNameAndKeepAnExistingFileWithoutOverwrite()
        {
            var v20 = new Xliff2Serializer().Serialize(Example.SampleJob(), "en-US", "de-DE", Split).Result;
            var nu = new Nu12().Serialize(Example.SampleJob(), "en-US", "de-DE", Split).Result;
            var folder = Path.GetDirectoryName(TempFile());
            var current = Directory.GetCurrentDirectory();
            // Bare file names resolve against the current directory, which is process-wide, so it
            // is pointed at the temp folder and restored in finally.
            Directory.SetCurrentDirectory(Directory.CreateDirectory(folder).FullName);
            try
            {
                new Xliff20Loader().SaveToFile(v20, "job.xliff20.xlf", true);
                new NuXliff12Loader().SaveToFile(nu, "job.xliff12.xlf");
                new Xliff20IOHelper().SaveToFile(v20, "job.core20.xlf");
                new Xliff12IOHelper().SaveToFile(new Xliff12Serializer(Logger).Serialize(Example.SampleJob(), "en-US", "de-DE", false).Result, "job.core12.xlf");
            }
            finally
            {
                Directory.SetCurrentDirectory(current);
            }

            var v20File = Path.Combine(folder, "job.xliff20.xlf");
            var v12File = Path.Combine(folder, "job.xliff12.xlf");
            Assert.True(File.Exists(Path.Combine(folder, "job.core20.xlf")) && File.Exists(Path.Combine(folder, "job.core12.xlf")));
            // The new document differs in target language, and saving it over the existing file
            // without overwrite must throw.
            Assert.Throws<IOException>(() => new Xliff20Loader().SaveToFile(new Xliff2Serializer().Serialize(Example.SampleJob(), "en-US", "fr-FR", Split).Result, v20File, false));
            Assert.Throws<IOException>(() => new NuXliff12Loader().SaveToFile(nu, v12File, false));
            // The existing file still loads as the original de-DE document, so the refused save
            // left it untouched.
            Assert.Equal(Xml(v20, new Xliff20Loader().WriteToStream), Xml(new Xliff20Loader().LoadFromFile(v20File), new Xliff20Loader().WriteToStream));
            Assert.Equal(Xml(nu, new NuXliff12Loader().WriteToStream), Xml(new NuXliff12Loader().LoadFromFile(v12File), new NuXliff12Loader().WriteToStream));
        }
    }
}
