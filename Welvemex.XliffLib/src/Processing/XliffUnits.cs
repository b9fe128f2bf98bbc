using System;
using System.Collections.Generic;
using System.Linq;
using Localization.Xliff.OM.Core;

namespace Welvemex.XliffLib
{
    /// <summary>
    /// What the processing steps share: walking a document's units, making ids that are free in a
    /// unit, the unit's original data, and joining split segments back into one.
    /// </summary>
    internal static class XliffUnits
    {
        public static IEnumerable<Unit> All(XliffDocument document)
        {
            return document.Files.SelectMany(f => All(f.Containers));
        }

        private static IEnumerable<Unit> All(IEnumerable<TranslationContainer> containers)
        {
            foreach (var container in containers)
            {
                var group = container as Group;
                if (group != null)
                {
                    foreach (var unit in All(group.Containers))
                    {
                        yield return unit;
                    }
                }

                var found = container as Unit;
                if (found != null)
                    yield return found;
            }
        }

        /// <summary>True for ids a step made with its prefix: the prefix and a number, e.g. p3.</summary>
        public static bool IsOwnId(string id, string prefix)
        {
            return id != null && id.Length > prefix.Length && id.StartsWith(prefix) && id.Substring(prefix.Length).All(char.IsDigit);
        }

        /// <summary>Ids of the unit's segments, ignorables and inline codes, which share one id space.</summary>
        public static IdGenerator ResourceIds(Unit unit)
        {
            var ids = new List<string>();
            foreach (var resource in unit.Resources)
            {
                ids.Add(resource.Id);
                ids.AddRange(CodeIds(resource.Source));
                ids.AddRange(CodeIds(resource.Target));
            }

            return new IdGenerator(ids);
        }

        private static IEnumerable<string> CodeIds(ResourceString text)
        {
            return text == null ? Enumerable.Empty<string>() : CodeIds(text.Text);
        }

        private static IEnumerable<string> CodeIds(IEnumerable<ResourceStringContent> content)
        {
            foreach (var code in content.OfType<CodeTag>())
            {
                yield return code.Id;
                var spanning = code as SpanningCodeTag;
                if (spanning != null)
                {
                    foreach (var id in CodeIds(spanning.Content))
                    {
                        yield return id;
                    }
                }
            }
        }

        public static IdGenerator DataIds(Unit unit)
        {
            return new IdGenerator(unit.OriginalData == null ? Enumerable.Empty<string>() : unit.OriginalData.DataElements.Select(d => d.Id));
        }

        /// <summary>The id of the data holding text, added to the unit's original data if no data of this prefix holds it yet.</summary>
        public static string AddData(Unit unit, IdGenerator dataIds, string prefix, string text)
        {
            if (unit.OriginalData == null)
                unit.OriginalData = new OriginalData();

            var data = unit.OriginalData.DataElements.FirstOrDefault(d => IsOwnId(d.Id, prefix) && d.Text == text);
            if (data == null)
            {
                data = new Data(dataIds.Next(prefix), text);
                unit.OriginalData.DataElements.Add(data);
            }

            return data.Id;
        }

        /// <summary>The unit's data made with this prefix, by id; empty when there is none.</summary>
        public static Dictionary<string, string> OwnData(Unit unit, string prefix)
        {
            if (unit.OriginalData == null) return new Dictionary<string, string>();
            return unit.OriginalData.DataElements.Where(d => IsOwnId(d.Id, prefix)).ToDictionary(d => d.Id, d => d.Text);
        }

        public static void RemoveData(Unit unit, string prefix)
        {
            foreach (var data in unit.OriginalData.DataElements.Where(d => IsOwnId(d.Id, prefix)).ToList())
            {
                unit.OriginalData.DataElements.Remove(data);
            }

            if (unit.OriginalData.DataElements.Count == 0)
                unit.OriginalData = null;
        }

        public static void Replace(Unit unit, ContainerResource resource, IEnumerable<ContainerResource> resources)
        {
            var index = unit.Resources.IndexOf(resource);
            unit.Resources.RemoveAt(index);
            foreach (var item in resources)
            {
                unit.Resources.Insert(index++, item);
            }
        }

        /// <summary>
        /// Joins each run of resources between boundaries into one segment, keeping the id of the
        /// run's first segment. Ignorables join with their target, or their source when they have
        /// none; if any segment of a run has no target, the joined segment has none either.
        /// </summary>
        public static void Join(Unit unit, Func<ContainerResource, bool> isBoundary)
        {
            var joined = new List<ContainerResource>();
            var run = new List<ContainerResource>();
            foreach (var resource in unit.Resources)
            {
                if (isBoundary(resource))
                {
                    joined.AddRange(Join(run));
                    run.Clear();
                    joined.Add(resource);
                }
                else
                {
                    run.Add(resource);
                }
            }
            joined.AddRange(Join(run));

            if (joined.Count == unit.Resources.Count) return;

            unit.Resources.Clear();
            foreach (var resource in joined)
            {
                unit.Resources.Add(resource);
            }
        }

        private static IEnumerable<ContainerResource> Join(List<ContainerResource> run)
        {
            if (run.Count < 2 || !run.OfType<Segment>().Any()) return run.ToList();

            var source = new ContentBuilder();
            var target = new ContentBuilder();
            var hasTarget = true;
            foreach (var resource in run)
            {
                source.AddRange(resource.Source.Text);
                if (resource is Ignorable)
                    target.AddRange((resource.Target ?? (ResourceString)resource.Source).Text);
                else if (resource.Target == null)
                    hasTarget = false;
                else
                    target.AddRange(resource.Target.Text);
            }

            var segment = new Segment(run.OfType<Segment>().First().Id) { Source = new Source() };
            source.CopyTo(segment.Source.Text);
            if (hasTarget)
            {
                segment.Target = new Target();
                target.CopyTo(segment.Target.Text);
            }

            return new[] { segment };
        }
    }

    /// <summary>Gives ids from one running count, skipping those already used.</summary>
    internal class IdGenerator
    {
        private readonly HashSet<string> used;
        private int counter;

        public IdGenerator(IEnumerable<string> used)
        {
            this.used = new HashSet<string>(used.Where(id => id != null));
        }

        public string Next(string prefix)
        {
            string id;
            do
            {
                counter++;
                id = prefix + counter;
            }
            while (!used.Add(id));

            return id;
        }
    }
}
