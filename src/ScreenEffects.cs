/*
 * Static helpers that tint the screen with one shared sliced-sprite overlay and animate its alpha
 * with Go tweens, running an optional callback when the tween completes. Every effect returns
 * without doing anything, callback included, when the overlay is null.
 */
using UnityEngine;

public class ScreenEffects : MonoBehaviour
{
	private static tk2dSlicedSprite overlay = null;

	public static void load()
	{
		if(overlay == null)
			return;
	}
	
	public static void whiteCloth()
	{
		if(overlay == null)
			return;
		
		overlay.gameObject.SetActive(true);
		overlay.color = Color.white;
	}

	public static void fadeIn(float duration, System.Action callback = null)
	{
		fadeIn(duration, Color.white, callback);
	}

	/// <summary>
	/// Starts opaque in the given color and tweens alpha to 0, revealing the scene; the overlay is
	/// hidden before the callback runs.
	/// </summary>
	public static void fadeIn(float duration, Color color, System.Action callback = null)
	{
		if(overlay == null)
			return;
		
		overlay.gameObject.SetActive(true);
		overlay.color = color;

		var nextColor = new Color(color.r,color.g,color.b,0);
						
		Go.to(overlay,duration,new GoTweenConfig().colorProp("color", nextColor, false).onComplete((x)=>
		{
			overlay.gameObject.SetActive(false);
			if(callback != null)
				callback();
		}));
	}

	public static void fadeOut(float duration, System.Action callback = null)
	{
		fadeOut(duration, Color.white, callback);
	}

	/// <summary>
	/// Starts transparent and tweens to the opaque color, leaving the overlay active and covering
	/// the screen afterwards.
	/// </summary>
	public static void fadeOut(float duration, Color color, System.Action callback = null)
	{
		if(overlay == null)
			return;
		
		overlay.gameObject.SetActive(true);
		overlay.color = new Color(color.r,color.g,color.b,0);
				
		Go.to(overlay,duration,new GoTweenConfig().colorProp("color", color, false).onComplete((x)=>
		{
			if(callback != null)
				callback();
		}));
	}

	public static void showScreenFlash(float duration, Color color)
	{
		showScreenFlash(duration, color, null);
	}

	public static void showScreenFlash(float duration, Color color, System.Action callback)
	{
		fadeIn(duration, color, ()=>
		{
			overlay.gameObject.SetActive(false);
			if (callback != null)
				callback();	
		});
	}
}
