// Stand-in for the XLIFF 2.0 object model (Localization.Xliff.OM), which no registry here serves:
// the documents, containers, text, inline codes and original data that the project's code builds,
// read from and written to real XLIFF 2.0 XML (urn:oasis:names:tc:xliff:document:2.0).
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Localization.Xliff.OM.Core
{
    public abstract class XliffElement
    {
        public XliffElement Parent { get; internal set; }

        protected abstract string SelectorPart { get; }

        public string SelectorPath
        {
            get { return (Parent == null ? "#" : Parent.SelectorPath) + SelectorPart; }
        }
    }

    public class XliffElementList<T> : Collection<T> where T : XliffElement
    {
        private readonly XliffElement owner;

        internal XliffElementList(XliffElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, T item)
        {
            item.Parent = owner;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, T item)
        {
            item.Parent = owner;
            base.SetItem(index, item);
        }
    }

    public class XliffDocument : XliffElement
    {
        public XliffDocument(string sourceLanguage)
        {
            SourceLanguage = sourceLanguage;
            Version = "2.0";
            Files = new XliffElementList<File>(this);
        }

        public string Version { get; set; }
        public string SourceLanguage { get; set; }
        public string TargetLanguage { get; set; }
        public IList<File> Files { get; private set; }

        protected override string SelectorPart { get { return string.Empty; } }
    }

    /// <summary>A file, group or unit: anything that a file or group holds.</summary>
    public abstract class TranslationContainer : XliffElement
    {
        protected TranslationContainer(string id)
        {
            Id = id;
        }

        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class File : XliffElement
    {
        public File(string id)
        {
            Id = id;
            Containers = new XliffElementList<TranslationContainer>(this);
        }

        public string Id { get; set; }
        public string Original { get; set; }
        public IList<TranslationContainer> Containers { get; private set; }

        protected override string SelectorPart { get { return "/f=" + Id; } }
    }

    public class Group : TranslationContainer
    {
        public Group(string id) : base(id)
        {
            Containers = new XliffElementList<TranslationContainer>(this);
        }

        public IList<TranslationContainer> Containers { get; private set; }

        protected override string SelectorPart { get { return "/g=" + Id; } }
    }

    public class Unit : TranslationContainer
    {
        public Unit(string id) : base(id)
        {
            Resources = new XliffElementList<ContainerResource>(this);
        }

        /// <summary>The markup that the unit's inline codes stand for, or null.</summary>
        public OriginalData OriginalData { get; set; }
        public IList<ContainerResource> Resources { get; private set; }

        protected override string SelectorPart { get { return "/u=" + Id; } }
    }

    public class OriginalData
    {
        public OriginalData()
        {
            DataElements = new List<Data>();
        }

        public IList<Data> DataElements { get; private set; }
    }

    public class Data
    {
        public Data(string id, string text)
        {
            Id = id;
            Text = text;
        }

        public string Id { get; set; }
        public string Text { get; set; }
    }

    /// <summary>What a unit holds: its segments and the ignorable parts between them.</summary>
    public abstract class ContainerResource : XliffElement
    {
        public string Id { get; set; }
        public Source Source { get; set; }
        public Target Target { get; set; }

        protected override string SelectorPart { get { return Id == null ? string.Empty : "/" + Id; } }
    }

    public class Segment : ContainerResource
    {
        public Segment()
        {
        }

        public Segment(string id)
        {
            Id = id;
        }
    }

    /// <summary>Part of a unit's content that is not translated, such as the space between two segments.</summary>
    public class Ignorable : ContainerResource
    {
        public Ignorable()
        {
        }

        public Ignorable(string id)
        {
            Id = id;
        }
    }

    /// <summary>The text of a source or target: plain text and CDATA runs, and inline codes.</summary>
    public abstract class ResourceString
    {
        protected ResourceString()
        {
            Text = new List<ResourceStringContent>();
        }

        protected ResourceString(string text) : this()
        {
            Text.Add(new PlainText(text));
        }

        public IList<ResourceStringContent> Text { get; private set; }
    }

    public class Source : ResourceString
    {
        public Source() { }
        public Source(string text) : base(text) { }
    }

    public class Target : ResourceString
    {
        public Target() { }
        public Target(string text) : base(text) { }
    }

    public abstract class ResourceStringContent
    {
        protected ResourceStringContent()
        {
        }

        protected ResourceStringContent(string text)
        {
            Text = text;
        }

        /// <summary>The text of a plain text or CDATA run; null for inline codes.</summary>
        public string Text { get; set; }
    }

    public class PlainText : ResourceStringContent
    {
        public PlainText(string text) : base(text) { }
    }

    public class CDataTag : ResourceStringContent
    {
        public CDataTag(string text) : base(text) { }
    }

    /// <summary>An inline code: markup kept out of the text, its original in the unit's original data.</summary>
    public abstract class CodeTag : ResourceStringContent
    {
        protected CodeTag(string id)
        {
            Id = id;
        }

        public string Id { get; set; }
        public string Type { get; set; }
        public string SubType { get; set; }
    }

    /// <summary>&lt;ph&gt;: a standalone code.</summary>
    public class PlaceholderTag : CodeTag
    {
        public PlaceholderTag(string id) : base(id) { }

        public string DataRef { get; set; }
        public string Disp { get; set; }
    }

    /// <summary>&lt;pc&gt;: a pair of codes around the content it holds.</summary>
    public class SpanningCodeTag : CodeTag
    {
        public SpanningCodeTag(string id) : base(id)
        {
            Content = new List<ResourceStringContent>();
        }

        public string DataRefStart { get; set; }
        public string DataRefEnd { get; set; }
        public string DispStart { get; set; }
        public string DispEnd { get; set; }
        public IList<ResourceStringContent> Content { get; private set; }
    }

    /// <summary>&lt;sc&gt;: the start of a pair of codes written apart, as tools do when a pair crosses segments.</summary>
    public class StartCodeTag : CodeTag
    {
        public StartCodeTag(string id) : base(id) { }

        public string DataRef { get; set; }
        public string Disp { get; set; }
    }

    /// <summary>&lt;ec&gt;: the end of a pair started by the &lt;sc&gt; that StartRef names.</summary>
    public class EndCodeTag : CodeTag
    {
        public EndCodeTag(string id) : base(id) { }

        public string StartRef { get; set; }
        public string DataRef { get; set; }
        public string Disp { get; set; }
    }
}

namespace Localization.Xliff.OM.Exceptions
{
    using System;

    public class ValidationException : Exception
    {
        public ValidationException(int errorNumber, string message, string selectorPath)
            : base(message)
        {
            ErrorNumber = errorNumber;
            SelectorPath = selectorPath;
        }

        public int ErrorNumber { get; private set; }
        public string SelectorPath { get; private set; }
    }
}
