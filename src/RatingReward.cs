using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows a rank point change and sets up its bar to animate from the rank and points before the
/// change to the current ones.
/// </summary>
public class RatingReward : MonoBehaviour
{
    public TextMeshPro Text;
    public PvPXPProgressBar Progress;

    private int _points;
    private int _oldLevel;
    private int _oldPoints;
    private int _newLevel;
    private int _newPoints;

    public void init(int Points, ServicePVPPlayerData playerPvPData)
    {
        _points = Points;
        Text.text = ((Points >= 0) ? "+" : string.Empty) + Points;

        // set up anim params
        _newLevel = playerPvPData.Level;
        _newPoints = playerPvPData.Points;

        // The old total is found by undoing the change; a result below zero or above the next
        // level's threshold means the level changed.
        _oldPoints = _newPoints - _points; // points has been subtracted from new Points
        if (_oldPoints < 0)
        {
            // user has rolled over to a lower level
            _oldLevel = _newLevel - 1;
            // Example: at 10 points after losing 30, the old total is -20, so the old rank is one
            // lower, at that rank's MaxPoints minus 20.
            _oldPoints = Managers.Arena.GetRankData(_oldLevel).MaxPoints + _oldPoints;
        }
        else if (_oldPoints > playerPvPData.NextLevelPoints)
        {
            // user has rolled over to a higher level
            _oldLevel = _newLevel + 1;
            _oldPoints = _oldPoints - playerPvPData.NextLevelPoints;
        }
        else
        {
            // nothing special, user is still at the same level
            _oldLevel = _newLevel;
        }

        Progress.Init(_oldLevel, _oldPoints);
    }

    public IEnumerator AnimateRoutine()
    {
        yield return StartCoroutine(Progress.ValueTo(_newLevel, _newPoints));
    }
}
