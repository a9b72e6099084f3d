/*
 * Turns card XML into Card objects. The document-level Map passes each card element to the
 * element-level Map, which reads the scalar fields, then the trait IDs, then one CardLevelStats
 * per stats child with its skills. MapAsset builds the two optional fight pose prefab
 * descriptions.
 */
using System.Collections.Generic;
using System.Globalization;
using DorvaDex.Data;
using System.Xml;
using LanviMex.Utils;

namespace LanviMex.Data
{
	/// <summary>
	/// Builds Card objects from XML, one per "card" child of the document root, with their traits
	/// and per-level stats.
	/// </summary>
	public class CardMapper : IDataMapper
	{
		public List<XmlObject> Map (XmlDocument doc) {
			List<XmlObject> list = new List<XmlObject> ();
			foreach (XmlNode node in doc.DocumentElement.SelectNodes("card")) {
				list.Add(Map(node as XmlElement));
			}
			return list;
		}

		/// <summary>
		/// Each "stats" child is one level with its skills; each "trait" child one trait ID. A
		/// missing fight pose element leaves that asset null.
		/// </summary>
		public XmlObject Map (XmlElement element) {
			// Traits and stats start as empty lists, so a card with no trait or stats children
			// still has empty lists rather than null.
			Card card = new Card () {
				ID = element.NodeToInt("id"),
				Name = element.NodeToString("name"),
				Desc = element.NodeToString("desc"),
				BundleID = element.NodeToInt("bundleID"),
				CharacterBustBundleID = element.NodeToInt("characterBustBundleID"),
				FightPoseAsset = MapAsset(element["fightPoseAsset"]),
				FightPoseAssetFlipped = MapAsset(element["fightPoseAssetFlipped"]),
				Picture = element.NodeToString("picture"),
				Video = element.NodeToString("video"),
				Rarity = element.NodeToInt("rarity"),
				Type = element.NodeToInt("type"),
				CardSet = element.NodeToInt("cardSet"),
				stats = new List<CardLevelStats> (),
				maxLevel = element.NodeToInt("maxLevel"),
				IsCommander = element.NodeToBool("isCommander"),
				IsCombo = element.NodeToBool("isCombo"),
				IsFinalForm = element.NodeToBool("isFinalForm"),
				IsUpgradeBoost = element.NodeToBool("isUpgradeBoost"),
				IsHidden = element.NodeToBool("isHidden"),
				Salvage_Amount = element.NodeToInt("salvageAmount"),
				Traits = new List<string> (),
				DefenseCardID = element.NodeToInt("defenseCardID"),
				ReleaseTime = element.NodeToInt("releaseTime"),
				LeaderNoPVPDrop = element.NodeToBool("leaderNoPVPDrop"),
				LeaderGreetingSound = element.NodeToString("leaderGreetingSound"),
				LeaderHappySound = element.NodeToString("leaderHappySound"),
				LeaderSadSound = element.NodeToString("leaderSadSound"),
			};
			// Trait IDs are kept as the raw inner text of each trait element, in document order.
			foreach (XmlNode node in element.SelectNodes("trait")) {
				card.Traits.Add(node.InnerText);
			}
			// One entry per stats element in document order, each with the level number read from
			// that element.
			foreach (XmlNode node in element.SelectNodes("stats")) {
				CardLevelStats stats = new CardLevelStats () {
					Level = node.NodeToInt("level"),
					Attack = node.NodeToInt("attack"),
					Health = node.NodeToInt("health"),
				};
				foreach (XmlNode skill in node.SelectNodes("skill")) {
					// Only X is parsed as a number; Y and S are kept as the strings written.
					stats.Skills.Add(new ServiceSkillData () {
						SkillID = skill.NodeToString("skillID"),
						X = skill.NodeToInt("x"),
						Y = skill.NodeToString("y"),
						S = skill.NodeToString("s"),
					});
				}
				card.stats.Add(stats);
			}
			return card;
		}

		/// <summary>
		/// A missing assetScale reads "1", and the invariant culture lets "0.75" parse under any
		/// locale.
		/// </summary>
		private ServiceAssetPrefabData MapAsset (XmlElement element) {
			if (element == null)
				return null;
			return new ServiceAssetPrefabData () {
				assetName = element.NodeToString("assetName"),
				assetBundleID = element.NodeToInt("assetBundleID"),
				assetCardID = element.NodeToInt("assetCardID"),
				assetCardLevel = element.NodeToInt("assetCardLevel"),
				assetScale = float.Parse(element.NodeToString("assetScale", "1"), CultureInfo.InvariantCulture),
			};
		}
	}
}
