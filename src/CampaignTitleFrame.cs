/*
 * Sizes and skins the banner that names a campaign or one of its missions. Start caches the panel
 * size and the layout's largest bounds. Init depends on those cached values for its width and
 * height. With a mission ID, the title reads "chapter-match: commander name". Without one, it
 * reads "Ch.N: campaign name", and the panel is reshaped to fit the text. In both cases the frame
 * and decoration sprites come from the campaign's FrameImage.
 */
using UnityEngine;
using TMPro;
using LanviMex.Data;
using LanviMex.Utils;

public class CampaignTitleFrame : MonoBehaviour
{
    public tk2dUILayout Layout;
    public tk2dSlicedSprite Panel;
    public TextMeshPro Title;
    public tk2dSprite LeftDecoration;
    public tk2dSprite RightDecoration;

    private float maxWidth;
    private float maxHeight;

    public Vector2 dimensions
    {
        get;
        private set;
    }

    public int CampaignID
    {
        get;
        private set;
    }

    void Start()
    {
        dimensions = Panel.dimensions;
        maxWidth = Layout.bMax.x;
        // bMin.y is negative, so it is negated here to store a positive height.
        maxHeight = -Layout.bMin.y;
    }

    public void Init(Campaign campaign, int missionID = 0)
    {
        CampaignID = campaign.ID;
        // IndexOf is zero-based, so the first campaign is chapter 1.
        int chapterNumber = Managers.Mission.GetCampaigns().IndexOf(campaign) + 1;
        // Takes the commander of the given mission, or of the campaign's first mission when
        // missionID is 0 or less.
        int commanderId = (missionID > 0) ? Managers.Mission.GetMission(missionID).CommanderID : Managers.Mission.CampaignMissions(campaign.ID)[0].CommanderID;
        Card commanderCard = Managers.Card.GetCardByID(commanderId);
        if (missionID > 0)
        {
            // This is the mission's one-based position within its campaign.
            int matchNum = Managers.Mission.CampaignMissions(campaign.ID).IndexOf(Managers.Mission.GetMission(missionID)) + 1;
            Title.text = chapterNumber + "-" + matchNum + ": " + commanderCard.Name;
        }
        else
        {
            Title.text = "Ch." + chapterNumber + ": " + campaign.Name;

            // line break algorithm adaptation
            Title.ForceMeshUpdate();
            // The usable text width is the container width less the margins, with the x and z
            // margins each counted twice.
            float textWidth = Title.textContainer.width - Title.textContainer.margins.x * 2 - Title.textContainer.margins.z * 2;
            // Uses the longest of the first two rendered lines as the actual text length.
            float textLength = (Title.textInfo.lineCount == 1) ? Title.textInfo.lineInfo[0].length : Mathf.Max(Title.textInfo.lineInfo[0].length, Title.textInfo.lineInfo[1].length);
            
            // width of the panel after fitting text
            float panelWidth = maxWidth - Mathf.Max(0, textWidth - textLength);
            // Example: maxWidth 10, textWidth 9 and textLength 6 give 10 - 3 = 7, which is raised
            // to 7.5.
            panelWidth = Mathf.Max(panelWidth, 7.5f); // min width of the panel

            // The panel shrinks evenly on both sides. With bMax.x 10 and panelWidth 7.5, xMin is
            // 1.25 and xMax is -1.25.
            float xMin = (Layout.bMax.x - panelWidth) * 0.5f;
            float xMax = (panelWidth - Layout.bMax.x) * 0.5f;
            
            // panel height = max height if only 1 line of text, otherwise adjust for the title frame eye shape
            float panelHeight = (Title.textInfo.lineCount == 1) ? maxHeight - 0.4f : maxHeight;
            // Since maxHeight equals -bMin.y, yMin is -0.4 for one line and 0 for two lines.
            float yMin = panelHeight + Layout.bMin.y;
            float yMax = 0;

            // fit decorations to the panel and the panel to the title text
            Vector3 min = new Vector3(xMin, yMax, 0);
            Vector3 max = new Vector3(xMax, yMin, 0);
            Layout.Reshape(min, max);
        }

        // Each sprite name is built from FrameImage, with the familyguy sprite as the fallback.
        ScreenUtil.SetSprite(Panel, "title_" + campaign.FrameImage + "_frame", "title_familyguy_frame");
        ScreenUtil.SetSprite(LeftDecoration, "title_" + campaign.FrameImage + "_left_decor", "title_familyguy_left_decor");
        ScreenUtil.SetSprite(RightDecoration, "title_" + campaign.FrameImage + "_right_decor", "title_familyguy_right_decor");
    }

}
