/*
 * Shows one reward tier or milestone row, keeping its data so a tap, wired in Start, passes it to
 * the callback that SetOnTap stored.
 */
using System;
using LanviMex.Utils;
using TMPro;
using UnityEngine;

/// <summary>
/// One row of an event's reward tiers or milestones: its title, highlighted when the player
/// qualifies and framed when selected.
/// </summary>
public class EventRewardTier : MonoBehaviour
{
	public TextMeshPro TitleText;
	public GameObject HighlightFrame;
	public GameObject SelectedFrame;
	public tk2dUIItem Button;

	public ServiceEventRewardData model { get; private set; }

	/// <summary>
	/// Highlight and selection live only in the frames' active flags; there is no separate field.
	/// </summary>
	public bool IsHighlighted
	{
		get { return HighlightFrame.activeSelf; }
		set { HighlightFrame.SetActive(value); }
	}

	public bool IsSelected
	{
		get { return SelectedFrame.activeSelf; }
		set { SelectedFrame.SetActive(value); }
	}

	private Action<ServiceEventRewardData> _onTap;

	void Start()
	{
		if (Button != null)
		{
			Button.OnClick += OnTap;
		}
	}

	public void init(ServiceEventRewardData data, bool isMilestone)
	{
		model = data;
		TitleText.text = LocalizationUtil.LocalizeUI(isMilestone ? "Milestone" : "Tier") + " " + data.Tier;
		// init resets both flags, so a highlight or selection has to be set after init.
		IsHighlighted = false;
		IsSelected = false;
	}

	public void SetOnTap(Action<ServiceEventRewardData> callback)
	{
		_onTap = callback;
	}

	void OnTap()
	{
		if (_onTap != null)
		{
			_onTap(model);
		}
	}
}
