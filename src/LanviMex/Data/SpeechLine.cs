/*
 * Parses one speech line from JSON through Map, which runs the base ServiceData mapping first and
 * then reads picture, bundle, text and enemy flag.
 */
using System;
using DorvaDex.Data;

namespace LanviMex.Data
{
	public class SpeechLine : ServiceData
	{
		public SpeechLine()
		{
		}

		public SpeechLine(JSONObject json)
		{
			Map (json);
		}

		public string Picture { get; set; }
		public int BundleID { get; set; }
		public Boolean IsEnemy { get; set; }
		public string Text { get; set; }

		public override void Map(JSONObject json)
		{
			base.Map (json);

			// Absent text fields fall back to an empty string and absent numbers to 0.
			Picture = json.ToJSONString ("commander", string.Empty);
			BundleID = json.ToJSONInt ("asset_bundle", 0);
			Text = json.ToJSONString("text", string.Empty);
			// Any "enemy" value above 0 counts as enemy: 1 or 2 give true, 0 or a negative give
			// false.
			IsEnemy = (json.ToJSONInt ("enemy", 0) > 0);

		}

	}

}
