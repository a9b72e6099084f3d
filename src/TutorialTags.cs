/// <summary>
/// Unity object tags that TutorialManager sets and searches by.
/// </summary>
public class TutorialTags
{
	public const string HIGHLIGHT = "Highlight";
	public const string LAST_CARD = "LastCard";
	public const string RESEARCH_CARD = "ResearchCard";
} // end TutorialTags
