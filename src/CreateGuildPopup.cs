/*
 * Form for founding a guild. Awake builds the badge buttons once, in a seven-column grid in the
 * order of the guild icon list, and Init resets every field and shows the creation cost. The
 * CreateGuild coroutine checks the name and coins, creates the guild, and if the guild manager
 * then holds a guild, applies recruitment type, minimum rank, greeting and badge before closing.
 * minRank is kept between 0 and the player's PvP level by the arrow buttons.
 */
using LanviMex.Utils;
using System.Collections;
using UnityEngine;

public class CreateGuildPopup : Popup
{
	//  UI Elements
	public tk2dUITextInput GuildNameInputField;
	public tk2dUIToggleButtonGroup GuildType;
	public tk2dUITextInput GreetingInputField;
	public PVPTierBar MinRankPanel;
	public tk2dUIItem MinRankLeftButton;
	public tk2dUIItem MinRankRightButton;
	public TMPro.TextMeshPro[] CostTexts;

	public tk2dUIScrollableArea BadgeScrollArea;
	public tk2dUIToggleButtonGroup BadgeToggleGroup;
	public tk2dSprite SelectedBadge;
	public GameObject BadgePrefab;

	private int minRank;

	private void Awake()
	{
		tk2dUIToggleButton[] badge_btns = new tk2dUIToggleButton[Managers.Guild.GuildIcons.Count];

		for (int i = 0; i < badge_btns.Length; ++i)
		{
			var data = Managers.Guild.GuildIcons[i];
			var btn = (Instantiate(BadgePrefab) as GameObject).GetComponent<tk2dUIToggleButton>();
			btn.gameObject.SetActive(true);
			badge_btns[i] = btn;
			btn.transform.SetParent(BadgeScrollArea.contentContainer.transform, true);
			// Column is i % 7 and row is i / 7; for example, i = 9 gives column 2 and row 1, so x
			// = -2.7 + 1.8 = -0.9 and y = -0.6 - 0.9 = -1.5.
			btn.transform.localPosition = new Vector3(-2.7f + 0.9f * (i % 7), -0.6f - (int)(i / 7) * 0.9f, 0f);
			btn.transform.Find("On").Find("Badge").GetComponent<tk2dSprite>().SetSprite(data.Name);
			btn.transform.Find("Off").Find("Badge").GetComponent<tk2dSprite>().SetSprite(data.Name);
		}

		// Integer division counts full rows of seven; for example, 14 badges give 1.2 + 2 × 0.9 =
		// 3.0.
		BadgeScrollArea.ContentLength = 1.2f + (badge_btns.Length / 7) * 0.9f;
		BadgeToggleGroup.AddNewToggleButtons(badge_btns);
	}

	public CreateGuildPopup Init()
	{
		base.Init();

		foreach (TMPro.TextMeshPro costText in CostTexts)
		{
			costText.text = Managers.Guild.CreateGuildCost.ToString();
		}

		GuildNameInputField.Text = string.Empty;
		GuildType.SelectedIndex = 0;
		GreetingInputField.Text = string.Empty;
		// The buttons were added in GuildIcons order, so the selected index also indexes
		// GuildIcons when the icon ID is read in CreateGuild.
		BadgeToggleGroup.SelectedIndex = 0;
		minRank = 0;
		UpdateMinRankDisplay();

		return this;
	}

	public IEnumerator CreateGuild()
	{
		// Both checks return before anything is sent and leave touch enabled.
		if (GuildNameInputField.Text == string.Empty)
		{
			Managers.Popup.Message(LocalizationUtil.getLocalizedString("Messages/Enter Guild Name Message", ""));
			yield break;
		}
		else if (Managers.Player.SoftCurrency < Managers.Guild.CreateGuildCost)
		{
			Managers.Popup.Message(LocalizationUtil.getLocalizedString("Messages/Not Enough Coins Guild Message", ""));
			yield break;
		}

		int guildRecruitmentStatus = ServiceGuildData.RECRUITMENT_OPEN;

		// Index 0 means open, 1 invite-only and 2 closed; any other index stays open.
		if (GuildType.SelectedIndex == 1)
		{
			guildRecruitmentStatus = ServiceGuildData.RECRUITMENT_INVITE;
		}

		if (GuildType.SelectedIndex == 2)
		{
			guildRecruitmentStatus = ServiceGuildData.RECRUITMENT_CLOSED;
		}

		string message = GreetingInputField.Text;

		var iconID = Managers.Guild.GuildIcons[BadgeToggleGroup.SelectedIndex].IconId;

		IsTouchEnabled = false;

		yield return StartCoroutine(Managers.Guild.CreateGuild(GuildNameInputField.Text, (CreateGuildResponse response) =>
			{
			}));

		// Success is judged by whether the guild manager now holds a guild, not by the response;
		// on failure touch comes back so the player can retry.
		if (Managers.Guild.Guild != null)
		{
			yield return StartCoroutine(Managers.Guild.SetGuildSettings(Managers.Guild.Guild.Name, guildRecruitmentStatus, minRank, message, iconID));

			Hide();
		}
		else
		{
			IsTouchEnabled = true;
		}

		yield break;
	}

	public void DecrementMinRank()
	{
		if (minRank == 0)
		{
			return;
		}

		minRank--;
		UpdateMinRankDisplay();
	}

	public void IncrementMinRank()
	{
		// The upper bound is the player's own PvP level, so the minimum rank can't be set above
		// the founder's rank.
		if (minRank == Managers.Arena.PlayerPvPData.Level)
		{
			return;
		}

		minRank++;
		UpdateMinRankDisplay();
	}

	private void UpdateMinRankDisplay()
	{
		MinRankLeftButton.gameObject.SetActive(minRank > 0);
		MinRankRightButton.gameObject.SetActive(minRank < Managers.Arena.PlayerPvPData.Level);
		MinRankPanel.initialize(Managers.Arena.GetRankData(minRank), minRank);
	}

	public void OnBadgeSelect()
	{
		// The selected button's "On" badge sprite is copied to the preview.
		SelectedBadge.SetSprite(BadgeToggleGroup.SelectedToggleButton.transform.Find("On").Find("Badge").GetComponent<tk2dSprite>().spriteId);
	}
}
