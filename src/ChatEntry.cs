/*
 * Fills one chat line with sender, body and timestamp, places the timestamp just under the wrapped
 * body, and sizes the click collider to cover the whole entry. SetContents stores the sender id
 * and display name, which are later used when the entry is clicked and when a shared replay is
 * opened. When the extra XML holds a replay element with a key, the share button is shown, and
 * pressing it reads the replay attributes and asks PlayerManager to play that replay.
 */
using System;
using UnityEngine;

public class ChatEntry : MonoBehaviour
{
	public UILabel FromLabel;
	public UILabel BodyLabel;
	public UILabel TimestampLabel;

	public UnityEngine.BoxCollider ColliderObject;

	[HideInInspector]
	public string sourceUberId;
	[HideInInspector]
	public string sourceDisplayName;

	public GameObject ShareButton;

	public PriteRen.XMLElement ExtraData
	{
		get;
		protected set;
	}

	public void SetContents(string fromstr, string bodystr, string timestampstr, Color fromColor, Color bodyColor, string uberId, string userDisplayName, PriteRen.XMLElement extra)
	{
		sourceDisplayName = userDisplayName;

		FromLabel.text = fromstr;
		FromLabel.color = fromColor;
		// Only the body passes through the profanity filter. The sender and timestamp text are
		// shown as given.
		BodyLabel.text = ProfanityFilter.FilterText(bodystr);
		BodyLabel.color = bodyColor;
		TimestampLabel.text = timestampstr;

		var v2 = BodyLabel.relativeSize;
		var posNGUISpace = new Vector3(v2.x, v2.y, 0);
		// Multiplying by a Matrix4x4 turns the Vector3 into a direction with w = 0, so translation
		// is ignored. The result is the body's size in world units, which is then subtracted from
		// the body's y to reach its bottom edge.
		var posWorldSpace = BodyLabel.transform.localToWorldMatrix * posNGUISpace;

		TimestampLabel.transform.position =	new UnityEngine.Vector3(
			TimestampLabel.transform.position.x,
			BodyLabel.transform.position.y - posWorldSpace.y,
			TimestampLabel.transform.position.z);

		// Moves the timestamp 6 local units below the body's bottom edge.
		TimestampLabel.transform.localPosition += new UnityEngine.Vector3(0, -6, 0);

		var v = ColliderObject.size;
		// The collider height is the distance from the entry origin down to the timestamp.
		// Centering it at minus half that height makes the box hang down from the origin; for
		// example, a timestamp at local y -40 gives size.y 40 and center.y -20.
		v.y = -TimestampLabel.transform.localPosition.y;
		ColliderObject.size = v;

		v = ColliderObject.center;
		v.y = ColliderObject.size.y / -2.0f;
		ColliderObject.center = v;

		sourceUberId = uberId;

		SetExtraData(extra);
	}

	void OnEntryClicked()
	{
		print("Chat entry clicked! " + BodyLabel.text + " " + sourceUberId);
		
		// Entries with an empty sender id are not forwarded to the parent handler.
		if (sourceUberId != string.Empty)
		{
			SendMessageUpwards("ChatEntryClicked", this);
		}
	}

	void OnShareButton(GameObject obj)
	{
		if (ExtraData != null)
		{
			var replay = ExtraData.FindFirstChild("replay");
			if (replay != null)
			{
				try
				{
					// A missing timestamp, key or attackername attribute, or a timestamp that
					// cannot be parsed, throws and is logged, so no replay starts. The optional
					// image, quote and clan attributes stay null if they are absent.
					var timestamp = DateTime.Parse(replay.attributes["timestamp"]);
					string key = replay.attributes["key"];
					string attackerName = replay.attributes["attackername"];
					string defenderName = sourceDisplayName;

					string attackerpic, attackerquote, defenderpic, defenderquote;

					replay.attributes.TryGetValue("attackerImg", out attackerpic);
					replay.attributes.TryGetValue("attackerQuote", out attackerquote);
					replay.attributes.TryGetValue("defenderImg", out defenderpic);
					replay.attributes.TryGetValue("defenderQuote", out defenderquote);

					string attackerClan;
					string defenderClan;

					replay.attributes.TryGetValue("attackerClan", out attackerClan);
					replay.attributes.TryGetValue("defenderClan", out defenderClan);

					string defenderUberId;
					// The replay's own uberid attribute takes precedence. Otherwise the chat
					// sender is taken as the defender.
					if (!replay.attributes.TryGetValue("uberid", out defenderUberId))
					{
						defenderUberId = sourceUberId;
					}

					GameObject.Find("Player").GetComponent<PlayerManager>().WatchExternalReplay(defenderUberId, timestamp, key, defenderName, attackerName, attackerpic, attackerquote, defenderpic, defenderquote, attackerClan, defenderClan);
				}
				catch (Exception ex)
				{
					Debug.LogException(ex);
				}
			}
		}
	}

	private void SetExtraData(PriteRen.XMLElement extra)
	{
		ExtraData = extra;
		// The share button starts hidden and is shown only for a replay that has a key. Any other
		// extra data only logs a warning.
		ShareButton.SetActive(false);

		if (extra != null)
		{
			try
			{
				var replay = extra.FindFirstChild("replay");
				if (replay != null)
				{
					string key = replay.attributes["key"];
					if (key != null)
					{
						ShareButton.SetActive(true);
					}
				}
				else
				{
					Debug.LogWarning("Unknown extra data");
				}
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}
	}
}
