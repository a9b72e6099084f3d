/*
 * Shows an event's name, points and rank, then claims its rewards when the player acts. OnAction
 * hides this popup, shows a loading popup and starts the cycling or plain claim request. A
 * successful response with rewards opens a RewardPopup and runs the claimed callback when that
 * popup hides. Any other response runs the callback at once.
 */
using LanviMex.Utils;
using TMPro;
using UnityEngine;

public class EventClaimRewardsPopup : Popup
{
	public TextMeshPro TitleText;
	public EventPointsDisplay PointsDisplay;
	public EventRankDisplay RankDisplay;
	
	/// <summary>
	/// Called without a null check, so setOnClaimed must be called before a claim response arrives.
	/// </summary>
	private System.Action _OnClaimed;
	
	ServiceEventData _event;
	
	public EventClaimRewardsPopup Init(int eventID, int cycleID=0)
	{
		base.Init();
		
		_event = Managers.Events.GetEvent(eventID, cycleID);

		TitleText.text = _event.Name;
		PointsDisplay.initialize(_event);
		RankDisplay.initialize(_event);

		return this;
	}
	
	public void setOnClaimed(System.Action callback) {
		_OnClaimed = callback;
	}
	
	public void OnAction()
	{
		Hide();
		
		LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.getLocalizedString("UI Text/Processing", "Processing..."));
		// Cycling events are claimed by event and cycle ID, other events by event ID alone.
		if (_event.IsCycling) {
			StartCoroutine(Managers.Events.ClaimCyclingEventRewards(_event.EventID, _event.CycleID, delegate(ClaimEventRewardsResponse response) {
				loading.Hide();

				// A successful result with null rewards takes the else branch, so no reward popup
				// is shown.
				if (response.Response.Result && response.rewards != null) {
					RewardPopup popup = Managers.Popup.Load<RewardPopup>().Init(response.rewards, null, true, "UI/lanvimex_crate_open", LocalizationUtil.LocalizeUI("Event Rewards"), true, true);
					popup.setOnHide(delegate(Popup arg) {
						_OnClaimed();
					});
					popup.Show();
					
				} else {
					
					_OnClaimed();
				}
			}));
		} else {
			StartCoroutine(Managers.Events.ClaimEventRewards(_event.EventID, delegate(ClaimEventRewardsResponse response) {
				loading.Hide();
				
				if (response.Response.Result && response.rewards != null) {
					RewardPopup popup = Managers.Popup.Load<RewardPopup>().Init(response.rewards, null, true, "UI/lanvimex_crate_open", LocalizationUtil.LocalizeUI("Event Rewards"), true, true);
					popup.setOnHide(delegate(Popup arg) {
						
						_OnClaimed();
					});
					popup.Show();
				} else {
					
					_OnClaimed();
				}
			}));
			
		}
	}
}
