// Stand-in for 2D Toolkit's cameras and UI manager (tk2dCamera, tk2dCameraAnchor, tk2dUICamera, tk2dUIManager): no screen; raises OnInputUpdate each frame while input is enabled.
using System;
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
}

public class tk2dUICamera : MonoBehaviour
{
}

public class tk2dCameraAnchor : MonoBehaviour
{
	public Camera AnchorCamera { get; set; }
	public tk2dBaseSprite.Anchor AnchorPoint { get; set; }
	public Vector2 AnchorOffsetPixels { get; set; }

	public void ForceUpdateTransform() { }
}

public class tk2dUIManager : MonoBehaviour
{
	static tk2dUIManager instance;

	public static tk2dUIManager Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("tk2dUIManager");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<tk2dUIManager>();
			}
			return instance;
		}
	}

	public bool InputEnabled { get; set; } = true;

	public event Action OnInputUpdate;

	void Awake()
	{
		if (instance == null) instance = this;
	}

	void Update()
	{
		if (InputEnabled && OnInputUpdate != null) OnInputUpdate();
	}

	/// <summary>
	/// Ignores control here; 2D Toolkit picks the UI camera whose layer mask holds the control's
	/// layer.
	/// </summary>
	public Camera GetUICameraForControl(GameObject control)
	{
		tk2dUICamera uiCamera = FindObjectOfType<tk2dUICamera>();
		return uiCamera != null ? uiCamera.GetComponent<Camera>() : null;
	}
}
