/*
 * Shows a training level as pips. Setting Level turns on the first Level pips and turns off the
 * rest, so values above the pip count show all of them and zero or below shows none.
 */
using UnityEngine;

public class HeroSquadTrainingLevel : MonoBehaviour {

    public GameObject[] Pips;

    int _level;

    public int Level {
        get { return _level; }
        set {
            _level = value;
            updateLevelDisplay();
        }
    }

	public void Init(int level)
	{
		Level = level;
	}

    void updateLevelDisplay()
    {
        for (int i = 0; i < Pips.Length; i++)
        {
            Pips[i].SetActive(i < _level);
        }
    }
}
