namespace TalvoVia
{
	/// <summary>
	/// The game's wrap content for its pooled lists (heroes, rankings): NGUI's UIWrapContent, whose
	/// WrapContent(true) hands every row in range back to onInitializeItem.
	/// </summary>
	public class UIWrapContentExt : UIWrapContent
	{
	}
}
