/*
 * A click sends this button's quest category up the hierarchy as "SelectQuestCategory".
 */
using UnityEngine;

public class QuestCategoryButton : MonoBehaviour 
{
	public QuestManager.QuestData.QuestCategory Category;
	
	void OnClick() // Category button clicked
	{
		this.SendMessageUpwards("SelectQuestCategory", Category);
	}
}
