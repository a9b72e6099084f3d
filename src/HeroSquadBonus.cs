/*
 * Shows a hero's training bonuses at a training level. These are a rank label, a no-bonus note at
 * rank 0, and one row per boost up to the number of rows. When ResizeFrameToFit is set, the frame
 * shrinks when no boost has an IP bonus, or when there are not exactly two boosts.
 */
using UnityEngine;
using TMPro;
using LanviMex.Data;

public class HeroSquadBonus : MonoBehaviour
{
	public tk2dSlicedSprite Frame;
	public GameObject NoBonusText;
	public TextMeshPro LevelText;
	public HeroSquadBonusRow[] Rows;

	public bool ResizeFrameToFit = true;
	public bool CenterAlign = false;

	Vector2 frameDimensions;
	
	public void Init(ServiceDeckCommanderData commander, ServiceHeroTrainingData trainingData, int trainingLevel, bool highlighted = false)
	{
		if (LevelText != null)
		{
			LevelText.text = trainingLevel == 0 ? "No Rank" : "Rank " + trainingLevel;
			LevelText.color = highlighted ? Color.yellow : Color.white;
		}

		if (NoBonusText != null)
		{
			NoBonusText.SetActive(trainingLevel == 0);
		}

		// Rank 0 shows no rows; the frame stays visible only when it is not resized to fit.
		if (trainingLevel == 0)
		{
			Frame.gameObject.SetActive(!ResizeFrameToFit);
			for (int i = 0; i < Rows.Length; i++)
			{
				Rows[i].gameObject.SetActive(false);
			}
			return;
		}

		var trainingBonuses = Managers.HeroTraining.GetBoostsForLevel(commander.CardID, trainingLevel);
		// Set when any shown boost has a positive IPModifier; decides the frame width below.
		bool anyIPBonus = false;
		if(trainingBonuses.Count == 0)
		{
			Frame.gameObject.SetActive(false);
		}
		else
		{
			Frame.gameObject.SetActive(true);
			for(int i = 0; i < Rows.Length; i++)
			{
				if(i < trainingBonuses.Count)
				{
					Rows[i].gameObject.SetActive(true);
					if(trainingBonuses[i].IPModifier > 0)
					{
						anyIPBonus = true;
					}
					Rows[i].Init(trainingBonuses[i]);
				}
				else
				{
					Rows[i].gameObject.SetActive(false);
				}
			}
		}

        if(ResizeFrameToFit)
        {
            // Narrower by 90 without an IP bonus and shorter by 55 unless there are exactly two
            // bonuses.
            float xDim = anyIPBonus ? Frame.dimensions.x : Frame.dimensions.x - 90;
            float yDim = trainingBonuses.Count == 2 ? Frame.dimensions.y : Frame.dimensions.y - 55;
            Frame.dimensions = new Vector2(xDim, yDim);
        }

		// A lone bonus with CenterAlign sits at -0.6; otherwise the first row sits at -0.3 and the
		// second at -0.85. At least two rows must exist.
		Rows[0].transform.localPosition = new Vector3(Rows[0].transform.localPosition.x, CenterAlign && trainingBonuses.Count == 1 ? -0.6f : -0.3f, Rows[0].transform.localPosition.z);
		Rows[1].transform.localPosition = new Vector3(Rows[0].transform.localPosition.x, -0.85f, Rows[0].transform.localPosition.z);
	}
}
