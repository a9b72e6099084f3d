/*
 * Shows a sale item's name, picture and a countdown to its end time. The time left is kept in
 * whole seconds and lowered once per elapsed second.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using LanviMex.Utils;

public class SaleItemView : MonoBehaviour 
{
	public TextMeshPro ItemName;
	public TextMeshPro TimeRemainingText;
	public Image ItemImage;

    public ServiceStoreItemData model { get; private set; }

    /// <summary>
    /// The setter only acts when the state changes, turning the `BoxCollider` that receives touches
    /// on or off.
    /// </summary>
    public bool touchEnabled
    {
        get { return _touchEnabled; }
        set
        {
            if (value) { OnTouchEnable(); }
            else { OnTouchDisable(); }
        }
    }

    private void OnTouchEnable()
    {
        if (!_touchEnabled)
        {
            GetComponent<BoxCollider>().enabled = true;
            _touchEnabled = true;
        }
    }

    private void OnTouchDisable()
    {
        if (_touchEnabled)
        {
            GetComponent<BoxCollider>().enabled = false;
            _touchEnabled = false;
        }
    }

	private int timeRemaining;
	private float elapsedTime;
    private bool _touchEnabled;

	// Use this for initialization
	void Start () 
	{
		elapsedTime = 0;
		showTimeRemaining();
	}

	// Update is called once per frame
	void Update () 
	{
		// Counting stops at zero.
		if (timeRemaining > 0)
		{
			elapsedTime += Time.deltaTime;
			// Carries the leftover fraction forward, e.g. 1.02 s elapsed lowers the time by one
			// and leaves 0.02, so drift does not build up.
			if (elapsedTime > 1)
			{
				timeRemaining--;
				elapsedTime--;
				showTimeRemaining();
			}
		}
	}

	public void init(ServiceStoreItemData item)
	{
        model = item;
        ItemName.text = model.Name;
		ItemImage.sprite = Managers.Sprite.getSpriteByName(model.Picture);
        // Whole seconds between the item's end time and the current game time, with any fraction
        // cut off. `init` has to run before `Start` for the first countdown text to use it.
        timeRemaining = (int)(item.EndTime - DorvaDex.AbstractManagers.GameTime.seconds);
	}

	void showTimeRemaining()
	{
        ScreenUtil.ShowCountdown(TimeRemainingText, timeRemaining, LocalizationUtil.LocalizeUI("Ended"));
	}
}
