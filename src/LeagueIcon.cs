using UnityEngine;

public class LeagueIcon : MonoBehaviour {
	

	public UILabel LeagueNumberLabel;//the label of the league "# 
	
	/// <summary>
	/// Called by BroadcastMessage from the rows and the experience bar.
	/// </summary>
	private void SetLeagueNumber(string str)
	{
		LeagueNumberLabel.text = str;	
	}
}
