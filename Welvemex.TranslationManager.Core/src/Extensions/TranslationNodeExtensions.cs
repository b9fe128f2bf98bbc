/*
 * Reports whether a translation node has at least one property group; a null Groups counts as
 * none.
 */
using Welvemex.TranslationManager.Core.Models;

namespace Welvemex.TranslationManager.Core.Extensions
{
	public static class TranslationNodeExtensions
	{
		public static bool HasValues(this TranslationNode node)
		{
			return node.Groups != null && node.Groups.Count > 0;
		}

	}
}
