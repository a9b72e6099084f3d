#region using


using System.Collections.Generic;
using DorvaDex.Data;

#endregion

/// <summary>
/// Auto deck reply. The commander and deck ID default to 0 when absent.
/// </summary>
public class AutoDeckResponse : GameServiceResponse
{
	// The ids of the cards of the lineup
	public List<int> AutoCards;

	// The id of the auto commander
	public int AutoCommanderId;

	// The id of auto deck
	public int AutoDeckId;

	public AutoDeckResponse (JSONObject json) : base(json)
	{
		// Get the lineup that has been set for the auto deck
		if (json.HasField ("auto_deck") && json.GetField ("auto_deck").HasField ("units")) {
			
			// Get the cards
			this.AutoCards = json.GetField ("auto_deck").ToJSONIntList ("units");

			// Get the commander
			if(json.GetField ("auto_deck").HasField ("commander_index")) {

				this.AutoCommanderId = json.GetField ("auto_deck").ToJSONInt ("commander_index", 0);
			}

			// Get the auto deck id
			if (json.GetField ("auto_deck").HasField ("deck_id")) {
				
				this.AutoDeckId = json.GetField ("auto_deck").ToJSONInt ("deck_id", 0);
			}
		
		
		// If the response doesn't have auto game info return an empty lineup
		} else {
			
			// AutoCards is never null. The two IDs stay 0 in this branch.
			AutoCards = new List<int> ();
		}
	}
}
