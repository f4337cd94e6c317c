/*
 * Toast that announces a completed quest. Awake subscribes to the Player's QuestManager and stores
 * both a resting position and a shown position level with the mini quest UI. Each completion moves
 * the toast to the shown position, fills in the icon and name, and bounces it in. After 3 seconds
 * it shrinks and returns to the resting position.
 */
using UnityEngine;

public class QuestCompleteToast : MonoBehaviour {
	public UISprite QuestIcon;
	public UILabel QuestName;
	
	private QuestManager QuestMan;
	
	private Vector3 StartPos;
	private Vector3 EndPos;
	
	void Awake()
	{
		GameObject go = GameObject.Find ("Player");
		
		QuestMan = go.GetComponent<QuestManager>();
		QuestMan.AddEventListener(gameObject);
		
		StartPos = gameObject.transform.localPosition;
		EndPos = StartPos;
		EndPos.y = go.GetComponent<UIPanelReferences>().MiniQuestUI.transform.localPosition.y;
	}
	
	void OnQuestCompleted(QuestManager.QuestData quest)
	{
		gameObject.transform.localPosition = EndPos;
		QuestIcon.spriteName = quest.SpriteName;
		QuestName.text = quest.LocalizedDisplayName;
		
		TweenScale ts = GetComponent<TweenScale>();
		ts.method = UITweener.Method.BounceIn;
		ts.duration = 0.5f;
		ts.Play(true);

		Invoke("OnClose", 3.0f);
	}
	
	void OnClose()
	{
		TweenScale ts = GetComponent<TweenScale>();
		ts.method = UITweener.Method.EaseOut;
		ts.duration = 0.25f;
		ts.Play(false);

		Invoke("CloseUI", 0.25f);
	}
	
	void CloseUI()
	{
		gameObject.transform.localPosition = StartPos;
	}
}
