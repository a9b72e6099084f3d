/*
 * Reads FusedUnitIndex from the "upgraded_unit_index" field, passing 0 as the fallback.
 */
#region using

using DorvaDex.Data;

#endregion

public class FuseCardResponse : GameServiceResponse
{
	public int FusedUnitIndex;

	public FuseCardResponse (JSONObject json) : base(json)
	{
		this.FusedUnitIndex = json.ToJSONInt ("upgraded_unit_index", 0);
	}
}
