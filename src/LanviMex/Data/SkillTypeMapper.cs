using System.Collections.Generic;
using DorvaDex.Data;
using System.Xml;
using LanviMex.Utils;

namespace LanviMex.Data
{
	/// <summary>
	/// Builds SkillType objects from XML, one per "skill_type" child of the document root.
	/// </summary>
	public class SkillTypeMapper : IDataMapper
	{
		public List<XmlObject> Map (XmlDocument doc) {
			List<XmlObject> list = new List<XmlObject> ();
			foreach (XmlNode node in doc.DocumentElement.SelectNodes("skill_type")) {
				list.Add(Map(node as XmlElement));
			}
			return list;
		}

		/// <summary>
		/// Desc and shortDesc may hold {x}, {y} and {s} placeholders for the skill's values.
		/// </summary>
		public XmlObject Map (XmlElement element) {
			return new SkillType () {
				SkillTypeID = element.NodeToString("skillTypeID"),
				Name = element.NodeToString("name"),
				Desc = element.NodeToString("desc"),
				ShortDesc = element.NodeToString("shortDesc"),
				Icon = element.NodeToString("icon"),
				Order = element.NodeToInt("order"),
				Sound = element.NodeToString("sound"),
				Anim = element.NodeToString("anim"),
				TargetAnim = element.NodeToString("targetAnim"),
				ActorAnim = element.NodeToString("actorAnim"),
				Projectile = element.NodeToString("projectile"),
				Hidden = element.NodeToBool("hidden"),
			};
		}
	}
}
