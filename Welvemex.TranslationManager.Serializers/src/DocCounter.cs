/*
 * Builds ids by appending one running count, shared by every prefix, to a prefix.
 */
namespace Welvemex.TranslationManager.Serializers
{
    class DocCounter
    {
        private int counter = 0;
        public string GetId(string prefix)
        {
            counter++;
            return $"{prefix}{counter}";
        }
    }
}
