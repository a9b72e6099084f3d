/*
 * NewComboStats is built from the "new_combo_stats" object when the reply has it and stays null
 * otherwise.
 */
using DorvaDex.Data;

public class CompleteResearchResponse : GameServiceResponse
{

	// combo stats including level increase
	public ServiceCardStatsData NewComboStats { get; set; }

	public CompleteResearchResponse (JSONObject json) : base(json)
	{
		if(json.HasField("new_combo_stats"))
			NewComboStats = new ServiceCardStatsData(json.GetField("new_combo_stats"));	
	}	

}
