/*
 * Kinds of HTML node: document, tag, end tag, text or comment, with None as zero.
 */
namespace Ease.Helpers
{
	public enum HtmlNodeType
	{
		None,
		Document,
		Tag,
		EndTag,
		Text,
		Comment,
	}
}
