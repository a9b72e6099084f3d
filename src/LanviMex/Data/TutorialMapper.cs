using System.Collections.Generic;
using System.Globalization;
using DorvaDex.Data;
using System.Xml;
using LanviMex.Utils;

namespace LanviMex.Data
{
	/// <summary>
	/// Builds Tutorial objects from XML, one per "tutorial" child of the document root, each with
	/// its "step" children in order.
	/// </summary>
	public class TutorialMapper : IDataMapper
	{
		public List<XmlObject> Map (XmlDocument doc) {
			List<XmlObject> list = new List<XmlObject> ();
			foreach (XmlNode node in doc.DocumentElement.SelectNodes("tutorial")) {
				list.Add(Map(node as XmlElement));
			}
			return list;
		}

		public XmlObject Map (XmlElement element) {
			Tutorial tutorial = new Tutorial () {
				ID = element.NodeToInt("id"),
				Name = element.NodeToString("name"),
				ABTest = element.NodeToString("abTest"),
			};
			foreach (XmlNode node in element.SelectNodes("step")) {
				tutorial.Steps.Add(MapStep(node as XmlElement));
			}
			return tutorial;
		}

		/// <summary>
		/// A step without a trigger, message or action element leaves that part null. A missing
		/// trigger field, or highlight name, tag or handler, stays null: a trigger field then
		/// matches anything and a highlight takes every object with the tag.
		/// </summary>
		private TutorialStep MapStep (XmlElement element) {
			TutorialStep step = new TutorialStep () {
				Arrows = new List<TutorialArrow> (),
				Highlights = new List<TutorialHighlight> (),
				Unhighlights = new List<string> (),
				TrackingDescription = element.NodeToString("trackingDescription"),
				TrackingStep = element.NodeToString("trackingStep"),
				TrackingFinal = element.NodeToBool("trackingFinal"),
			};
			XmlElement node = element["trigger"];
			if (node != null) {
				step.Trigger = new TutorialTrigger () {
					Scene = node.NodeToString("scene", null),
					Event = node.NodeToString("event", null),
					Value = node.NodeToString("value", null),
				};
			}
			node = element["message"];
			if (node != null) {
				step.Message = new TutorialMessage () {
					Text = node.NodeToString("text"),
					Character = node.NodeToString("character"),
					Position = node.NodeToString("position"),
					OffsetY = NodeToFloat(node, "offsetY"),
					SpeechBubbleOffsetY = NodeToFloat(node, "speechBubbleOffsetY"),
					TransitionIn = node.NodeToString("transitionIn"),
					TransitionOut = node.NodeToString("transitionOut"),
					Delay = NodeToFloat(node, "delay"),
					BundleID = node.NodeToInt("bundleID"),
				};
			}
			node = element["action"];
			if (node != null) {
				step.Action = new TutorialAction () {
					Name = node.NodeToString("name"),
					Args = new Dictionary<string, string> (),
				};
				foreach (XmlNode arg in node.NodeToChildren("args")) {
					if (arg is XmlElement)
						step.Action.Args[arg.Name] = arg.InnerText;
				}
			}
			foreach (XmlNode arrow in element.SelectNodes("arrow")) {
				step.Arrows.Add(new TutorialArrow () {
					ObjectID = arrow.NodeToString("objectID"),
					Position = arrow.NodeToString("position"),
					Delay = NodeToFloat(arrow, "delay"),
					OffsetX = NodeToFloat(arrow, "offsetX"),
					OffsetY = NodeToFloat(arrow, "offsetY"),
					ShowHighlight = arrow.NodeToBool("showHighlight", true),
				});
			}
			foreach (XmlNode highlight in element.SelectNodes("highlight")) {
				step.Highlights.Add(new TutorialHighlight () {
					Name = highlight.NodeToString("name", null),
					Tag = highlight.NodeToString("tag", null),
					Order = highlight.NodeToInt("order"),
					OnTap = highlight.NodeToString("onTap", null),
					OnDrag = highlight.NodeToString("onDrag", null),
					DragTarget = highlight.NodeToString("dragTarget", null),
					Delay = NodeToFloat(highlight, "delay"),
					ShowHighlight = highlight.NodeToBool("showHighlight", true),
				});
			}
			foreach (XmlNode unhighlight in element.SelectNodes("unhighlight")) {
				step.Unhighlights.Add(unhighlight.InnerText);
			}
			return step;
		}

		/// <summary>
		/// Reads a number such as "0.5" whatever the culture; a missing node gives 0.
		/// </summary>
		private static float NodeToFloat (XmlNode node, string selector) {
			return float.Parse(node.NodeToString(selector, "0"), CultureInfo.InvariantCulture);
		}
	}
}
