/*
 * Defines the base for every popup: Init hides the object and sets default animation, backdrop
 * colour, sounds and pattern, while Show, ShowOrQueue, ShowNext and Hide hand the popup to the
 * shared popup manager. The lifecycle hooks OnShow, OnAfterShow, OnBeforeHide and OnHide advance
 * State through Showing, Visible, Hiding and Hidden, toggle touch input and fire one optional
 * callback each. Touch input is switched by moving the object between two named layers, so input
 * state lives in the layer rather than in a field. Subclasses call base.Init first and then
 * override defaults, for example clearing the backdrop.
 */
using System;
using UnityEngine;
using LanviMex.Utils;

public abstract class Popup : MonoBehaviour
{
	public enum TPopAnimation
	{
		None,
		PopSettle,
		Custom
	}

	public enum TState
	{
		Hidden,
		Visible,
		Hiding,
		Showing
	}

	/// <summary>
	/// Both names must exist as layers in the project; NameToLayer returns -1 for a missing name,
	/// and IsTouchEnabled would then always read false.
	/// </summary>
	public const string ENABLED_LAYER = "Popups";
	public const string DISABLED_LAYER = "Disabled Popups";
	
	public bool CanClose = true;
	public bool Stackable = false;

	public TPopAnimation PopAnimation { get; protected set; }
	public Color Background { get; set; }
	public string BackgroundPattern { get; set; }
	public string ShowSound { get; protected set; }
	public string HideSound { get; protected set; }
	public bool DontDestroyOnHide { get; set; }

	public TState State { get; set; }

	/// <summary>
	/// Visibility comes from the object's active flag, not from State, so a popup still animating
	/// out counts as visible until something deactivates it.
	/// </summary>
	public bool IsVisible { get { return gameObject.activeSelf; } } 
	public bool IsHidden { get { return !IsVisible; } } 

	/// <summary>
	/// Input is controlled by layer membership. The setter moves the object to one of the two
	/// layers through ScreenUtil, and the getter checks only this object's own layer against the
	/// enabled one.
	/// </summary>
	public bool IsTouchEnabled
	{
		set { ScreenUtil.SetLayer(gameObject, value ? ENABLED_LAYER : DISABLED_LAYER); }
		get { return gameObject.layer == LayerMask.NameToLayer(ENABLED_LAYER); }
	}

	/// <summary>
	/// Deactivates the object so it stays hidden until shown, then resets all defaults. Any
	/// subclass value set before base.Init is overwritten, so subclasses assign their overrides
	/// afterwards.
	/// </summary>
	public virtual Popup Init()
	{
		gameObject.SetActive(false);

		PopAnimation = Popup.TPopAnimation.PopSettle;
		Background = new Color(0f, 0f, 0f, 0.8f);
		BackgroundPattern = string.Empty;
		ShowSound = "UI/lanvimex_popup_open";
		HideSound = "UI/lanvimex_popup_close";

		return this;
	}

	/// <summary>
	/// A null result from either animation hook means the subclass supplies no custom tween.
	/// </summary>
	public virtual AbstractGoTween PopInAnimation() { return null; }

	public virtual AbstractGoTween PopOutAnimation() { return null; }

	public virtual void Show()
	{
		Managers.Popup.Show(this);
	}

	public void ShowOrQueue()
	{
		Managers.Popup.ShowOrQueue(this);
	}

	public void ShowNext()
	{
		Managers.Popup.ShowNext(this);
	}

	public virtual void Hide()
	{
		Managers.Popup.Hide(this);
	}

	public virtual void OnShow()
	{
		State = Popup.TState.Showing;
		if (_OnShow != null) _OnShow(this);
	}

	/// <summary>
	/// Touch is enabled only here, so the popup ignores input during its show animation, and
	/// OnBeforeHide turns it off again before hiding starts.
	/// </summary>
	public virtual void OnAfterShow()
	{
		IsTouchEnabled = true;
		State = Popup.TState.Visible;
		if (_OnAfterShow != null) _OnAfterShow(this);
	}

	public virtual void OnBeforeHide() {
		IsTouchEnabled = false;
		State = Popup.TState.Hiding;
		if (_OnBeforeHide != null) _OnBeforeHide(this);
	}

	public virtual void OnHide()
	{
		State = Popup.TState.Hidden;
		if (_OnHide != null) _OnHide(this);
	}

	/// <summary>
	/// Each event has a single slot; calling a setter again replaces the earlier callback instead
	/// of adding another.
	/// </summary>
	private Action<Popup> _OnShow;
	private Action<Popup> _OnAfterShow;
	private Action<Popup> _OnHide;
	private Action<Popup> _OnBeforeHide;
	
	public void setOnShow(Action<Popup> callback) { _OnShow = callback; }
	public void setOnHide(Action<Popup> callback) { _OnHide = callback; }
	public void setOnAfterShow(Action<Popup> callback) { _OnAfterShow = callback; }
	public void setOnBeforeHide(Action<Popup> callback) { _OnBeforeHide = callback; }
}
