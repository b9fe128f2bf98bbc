/*
 * Builds slash-separated property paths from an alias or a numeric index, so
 * "root".AppendPath("items").AppendPath(2) gives "root/items/2".
 */
namespace Welvemex.TranslationManager.Core.Extensions
{
    public static class StringPropertyPathExtensions
    {
        public static string AppendPath(this string path, string alias)
        {
            return path + "/" + alias;
        }

        public static string AppendPath(this string path, int count)
        {
            return string.Format("{0}/{1}", path, count);
        }
    }
}
