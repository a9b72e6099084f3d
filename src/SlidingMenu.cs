/*
 * Slides a container of menu buttons open or shut with a tab. The state is stored in PlayerPrefs
 * "main_menu_collapsed", with 0 meaning open and 1 meaning collapsed. Start hides unavailable
 * buttons, closes the gaps they leave, shrinks Length and the frame to match, and then applies the
 * saved state. While collapsed, a notification dot shows when there are new achievements, items or
 * mail.
 */
using System.Linq;
using UnityEngine;

public class SlidingMenu : MonoBehaviour
{
	public Transform Container;
	public tk2dUIToggleButton Tab;
	public float Length;
	public float ButtonSpacing = 0.9f;
	public BoxCollider Blocker;
	public GameObject Notification;
	public tk2dSlicedSprite InnerFrame;

	private void Start()
	{
		// A missing key reads as 0, so the menu starts open.
		Tab.IsOn = PlayerPrefs.GetInt("main_menu_collapsed") == 0;
		Tab.OnToggle += OnToggle;

		var offset = 0;
		// The Blocker's direct children are walked from highest to lowest local x. Each hidden
		// button increments offset, and each later visible button moves by offset * ButtonSpacing.
		// For example, with a spacing of 0.9, two hidden buttons move the next visible one by 1.8.
		foreach (var button in Blocker.GetComponentsInChildren<Transform>(true).Where(x => x.parent == Blocker.transform).OrderByDescending(x => x.localPosition.x))
		{
			if(button.parent != Blocker.transform)
				continue;

			if(button.name == "Mailbox Button" && !Managers.Mailbox.IsMailEnabled) {
				button.gameObject.SetActive(false);
			}

			if(button.name == "DailyRewardsButton") {
				if(Managers.Player.Level < 3 || Managers.LoginBonus.WeeklyLoginBonus == null) {
					button.gameObject.SetActive(false);
				}
			}

			if(button.gameObject.activeSelf) {
				// NOTE: Assumption here is that the first available (active) button is in the default spot
				// and all subsequent visible buttons are moved from there
				if(offset > 0) {
					button.transform.Translate(offset * ButtonSpacing, 0, 0, Space.Self);
				}
			}
			else {
				offset++;
			}
		}
		// The frame width is the shortened Length in pixels (x100) minus 20.
		Length -= (offset*ButtonSpacing);
		InnerFrame.dimensions = new Vector2(Length * 100.0f - 20.0f, InnerFrame.dimensions.y);

		OnUpdate();
		OnToggle(Tab);

		Messenger.AddListener("ACHIEVEMENTS_UPDATED", OnUpdate);
		Messenger.AddListener("ITEM_INVENTORY_UPDATED", OnUpdate);
		Messenger.AddListener("MAILBOX_UPDATED", OnUpdate);
	}

	private void OnDestroy() {
		Messenger.RemoveListener("ACHIEVEMENTS_UPDATED", OnUpdate);
		Messenger.RemoveListener("ITEM_INVENTORY_UPDATED", OnUpdate);
		Messenger.RemoveListener("MAILBOX_UPDATED", OnUpdate);
	}

	private void OnToggle(tk2dUIToggleButton toggle)
	{
		PlayerPrefs.SetInt("main_menu_collapsed", toggle.IsOn ? 0 : 1);
		
		// Stops any running slide so the new chain starts from the current position.
		Go.killAllTweensWithTarget(Container);
		OnUpdate();

		if(toggle.IsOn) {
			var chain = new GoTweenChain();
			chain.autoRemoveOnComplete = true;
			// Opening dips to -0.3, overshoots to Length + 0.5 and settles at Length. Closing
			// mirrors this and settles at 0.
			chain.append(new GoTween(Container, 0.1f, new GoTweenConfig().localPosition(new Vector3(-0.3f, 0, 0), false).setEaseType(GoEaseType.QuadOut)));
			chain.append(new GoTween(Container, 0.2f, new GoTweenConfig().localPosition(new Vector3(Length + 0.5f, 0, 0), false).setEaseType(GoEaseType.QuadIn)));
			chain.append(new GoTween(Container, 0.1f, new GoTweenConfig().localPosition(new Vector3(Length, 0, 0), false).setEaseType(GoEaseType.QuadOut)));
			chain.play();

			Blocker.enabled = false;
		}
		else {
			var chain = new GoTweenChain();
			chain.autoRemoveOnComplete = true;
			chain.append(new GoTween(Container, 0.1f, new GoTweenConfig().localPosition(new Vector3(Length + 0.5f, 0, 0), false).setEaseType(GoEaseType.QuadOut)));
			chain.append(new GoTween(Container, 0.2f, new GoTweenConfig().localPosition(new Vector3(-0.3f, 0, 0), false).setEaseType(GoEaseType.QuadIn)));
			chain.append(new GoTween(Container, 0.1f, new GoTweenConfig().localPosition(new Vector3(0, 0, 0), false).setEaseType(GoEaseType.QuadOut)));
			chain.play();

			// The blocker collider is enabled only while the menu is collapsed.
			Blocker.enabled = true;
		}
	}

	private void OnUpdate() {
		Notification.SetActive(!Tab.IsOn && (Managers.Achievement.UnseenAchievementCount() + Managers.Achievement.UnseenProgressCount() > 0 || Managers.Items.HasNewItems || Managers.Mailbox.HasNewMail));
	}
}
