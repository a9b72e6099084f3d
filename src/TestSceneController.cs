/*
 * Minimal test screen: touchEnabled toggles a CanvasGroup's interactable flag, and Escape returns
 * home.
 */
using UnityEngine;

public class TestSceneController : MonoBehaviour {

	public CanvasGroup MainCanvas;

	private bool _touchEnabled;
	/// <summary>
	/// The setter acts only on a change, so repeated sets leave MainCanvas untouched.
	/// </summary>
	public bool touchEnabled { 
		get {
			return _touchEnabled;
		}
		set {
			if(value)
				OnTouchEnable();
			else
				OnTouchDisable();
		}
	}
	private void OnTouchEnable(){
		if(!_touchEnabled){
			MainCanvas.interactable = true;
			_touchEnabled = true;
		}
	}

	private void OnTouchDisable(){
		if(_touchEnabled){
			MainCanvas.interactable = false;
			_touchEnabled = false;
		}
	}
	
	// Use this for initialization
	void Start () {
		touchEnabled = true;
	}

	// Update is called once per frame
	void Update () {
		if(Input.GetKeyDown(KeyCode.Escape)){
			GoBack();
		}
	}

	void OnDestroy(){
		touchEnabled = false;
	}

	public void GoBack(){
		Managers.Screen.NavigateTo(TScreen.Home);
	}
}
