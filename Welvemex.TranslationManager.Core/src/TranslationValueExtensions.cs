/*
 * Walks and tidies a tree of translation values, where each value may hold text and a dictionary
 * of keyed inner values. Key lookups fall back to a case-insensitive search, and blank detection
 * drives the pruning of empty branches.
 */
using System.Collections.Generic;
using System.Linq;

using Welvemex.TranslationManager.Core.Models;
using Umbraco.Core;

namespace Welvemex.TranslationManager.Core
{
    public static class TranslationValueExtensions
    {
        public static TranslationValue GetInnerValue(this TranslationValue value, string key)
        {
            if (value is null) return null;
            if (!value.HasChildValues()) return null;

            // The exact key is tried first; only on a miss is the first case-insensitive match
            // used, or null when none exists.
            if (!value.InnerValues.ContainsKey(key))
            {
                // can't believe i needed to do a case test
                string foundKey = value.InnerValues.Keys.FirstOrDefault(x => x.InvariantEquals(key));
                if (foundKey != null) return value.InnerValues[foundKey];
                return null;
            }
            return value.InnerValues[key];
        }

        /// <summary>
        /// Integer keys are looked up as their decimal string, so 3 becomes "3".
        /// </summary>
        public static TranslationValue GetInnerValue(this TranslationValue value, int key)
            => value.GetInnerValue(key.ToString());


        /// <summary>
        /// Work out if we have a value in this or any children or not.
        /// </summary>
        public static bool HasValue(this TranslationValue value)
        {
            // A value counts as having content when any descendant has non-whitespace text, even
            // if its own Value is empty.
            if (value.HasChildValues())
            {
                if (value.InnerValues.Any(x => x.Value.HasValue())) return true;
            }
            if (!string.IsNullOrWhiteSpace(value.Value)) return true;
            return false;
        }

        public static void RemoveBlanks(this TranslationValue value)
        {
            // Pruning is depth-first: each child clears its own blanks before it is tested. Keys
            // are collected first because a dictionary can't be changed while it is being
            // enumerated. A value with no content at all is left untouched.
            if (value.HasValue() && value.HasChildValues())
            {
                List<string> removeKeys = new List<string>();
                foreach (var item in value.InnerValues)
                {
                    // remove any inner blanks 
                    item.Value.RemoveBlanks();

                    if (!item.Value.HasValue()) removeKeys.Add(item.Key);
                }

                // remove 
                foreach (string key in removeKeys)
                {
                    value.InnerValues.Remove(key);
                }
            }
        }
    }
}
