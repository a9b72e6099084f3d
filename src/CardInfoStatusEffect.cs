using System;
using UnityEngine;
using UnityEngine.UI;

public class CardInfoStatusEffect : MonoBehaviour
{ 
    private Action _OnTap;

    public void SetOnTap(Action onTap)
    {
        _OnTap = onTap;
    }

    // Tap to display status effect info text
    public void OnTap()
    {
        if (_OnTap != null)
            _OnTap();
    }
}
