/*
 * Treats two translation nodes as equal when their Culture.Name strings match ordinally and
 * case-sensitively, hashing that same name; both nodes and their Culture must be non-null.
 */
using System.Collections;
using System.Collections.Generic;

namespace Welvemex.TranslationManager.Core.Models
{
    internal class NodeLanguageEqualityComparer : IEqualityComparer<TranslationNode>
    {
        public bool Equals(TranslationNode x, TranslationNode y)
        {
            return x.Culture.Name.Equals(y.Culture.Name);
        }

        public int GetHashCode(TranslationNode obj)
        {
            return obj.Culture.Name.GetHashCode();
        }
    }
}
