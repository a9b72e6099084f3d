/*
 * Card definition loaded as an XmlObject: asset references, rarity, type and set numbers,
 * per-level stats, flags, traits and hero data. Every hero image name is built from Picture by
 * lowering its first letter and adding a fixed suffix, rarity numbers map to text labels, and
 * getLevel and GetSkills both read the stats list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorvaDex.Data;

namespace LanviMex.Data
{
	public class Card : XmlObject
	{
		public Card ()
		{
		}

		public int BundleID { get; set; }
		public int CharacterBustBundleID { get; set; }
		public ServiceAssetPrefabData FightPoseAsset { get; set; }
		public ServiceAssetPrefabData FightPoseAssetFlipped { get; set; }

		public String Picture { get; set; }
		public String Video { get; set; }
		
		public int Rarity { get; set; }
		public int Type { get; set; }
		public int CardSet { get; set; }

		public List <CardLevelStats> stats { get; set; }

		public int maxLevel { get; set; }
		public bool IsCommander { get; set; }
		public bool IsCombo { get; set; }
		public bool IsFinalForm { get; set; }
		public bool IsUpgradeBoost { get; set; }

		public bool IsHidden { get; set; }

		public int Salvage_Amount { get; set; }
		
		public List <string> Traits { get; set; }
		public int DefenseCardID { get; set; }
		public int ReleaseTime { get; set; }

		#region Hero Data
		public bool LeaderNoPVPDrop { get; set; }
		public string LeaderGreetingSound { get; set; }
		public string LeaderHappySound { get; set; }
		public string LeaderSadSound { get; set; }
		
		/// <summary>
		/// Only the first character is lowered: "Zed" gives "zed", so LeaderPicture is "zed_card"
		/// and LeaderPictureBustFlipped is "zed_bust_flipped". Picture must be non-null and at
		/// least one character long, or Substring throws.
		/// </summary>
		private string LeaderPictureLowFirst => Picture.Substring(0, 1).ToLower () + Picture.Substring (1);

		public string LeaderPicture => LeaderPictureLowFirst + "_card";
		public string LeaderPictureHUD => LeaderPictureLowFirst + "_hud";
		public string LeaderPictureNode => LeaderPictureLowFirst + "_node";
		public string LeaderPictureFull => LeaderPictureLowFirst + "_full";
		public string LeaderPictureVictoryFull => LeaderPictureLowFirst + "_victory_full";
		public string LeaderPictureDefeatFull => LeaderPictureLowFirst + "_defeat_full";
		public string LeaderPictureDialog => LeaderPictureLowFirst + "_dialog";
		public string LeaderPictureDialogFlipped => LeaderPictureLowFirst + "_dialog_flipped";
		public string LeaderPictureVictoryDialog => LeaderPictureLowFirst + "_victory_dialog";
		public string LeaderPictureDefeatDialog => LeaderPictureLowFirst + "_defeat_dialog";
		public string LeaderPictureToken => LeaderPictureLowFirst + "_token";
		public string LeaderPictureTokenSmall => LeaderPictureLowFirst + "_token_small";
		public string LeaderPictureBust => LeaderPictureLowFirst + "_bust";
		public string LeaderPictureBustFlipped => LeaderPictureLowFirst + "_bust_flipped";
		public string LeaderPictureFight => LeaderPictureLowFirst + "_fight";
		public string LeaderPictureFightFlipped => LeaderPictureLowFirst + "_fight_flipped";
		#endregion

		/// <summary>
		/// Rarity 1 to 5 maps to common through mythic; any other value, 0 included, gives "???".
		/// </summary>
		public String RarityDescription
		{
			get
			{
				switch (Rarity)
				{
					case 1:
						return "common";
					case 2:
						return "rare";
					case 3:
						return "epic";
					case 4:
						return "legendary";
					case 5:
						return "mythic";
					default:
						return "???";
				}
			}
		}

		/// <summary>
		/// Same mapping as RarityDescription with capitalised labels; the two switches must be kept
		/// in step.
		/// </summary>
		public String RarityDescriptionCamelCase
		{
			get
			{
				switch (Rarity)
				{
					case 1:
						return "Common";
					case 2:
						return "Rare";
					case 3:
						return "Epic";
					case 4:
						return "Legendary";
					case 5:
						return "Mythic";
					default:
						return "???";
				}
			}
		}

		public override String ToString()
		{
			return base.ToString() + String.Format("[Card: ID={0}, Picture={1}]", String.Empty + ID, Picture);
		}

		/// <summary>
		/// Scans stats in order and returns the first entry whose Level equals level, or null when
		/// none matches.
		/// </summary>
		public CardLevelStats getLevel(int level)
		{
			foreach (CardLevelStats stat in stats)
			{
				if (stat.Level == level)
				{
					return stat;
				}
			}
			return null;
		}

		public List<string> GetSkills(int? level = null)
		{
			List<string> ret = new List<string>();
			// Here level is a position in stats, not matched against each entry's Level as
			// getLevel does, so it must lie between 0 and stats.Count - 1 or the indexer throws;
			// repeated skills in that entry are all kept, and empty SkillIDs are always skipped.
			if (level != null)
			{
				foreach (ServiceSkillData skill in stats [(int)level].Skills) {
					
					if (skill.SkillID == string.Empty)
						continue;
						
					ret.Add (skill.SkillID);
				}
			}
			else
			{
				// Without a level, skills from every entry are merged in first-seen order with
				// duplicates dropped: entries [a, b] and [a, c] give [a, b, c].
				foreach (var st in stats)
				{
					foreach (ServiceSkillData skill in st.Skills) {
						
						if (skill.SkillID == string.Empty)
							continue;

						if (!ret.Contains (skill.SkillID))
							ret.Add (skill.SkillID);
					}
				}
			}

		
			return ret;
		}

	}
}
