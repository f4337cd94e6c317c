/*
 * Client side of the game's web service calls. Each public coroutine serializes its arguments to
 * JSON, posts them to a path under protocol + host and passes the reply through
 * ProcessResponseHeaders. After a transport error reported by WWWExt.IsError it waits two seconds
 * and retries. Results come back through holders the caller owns (output dictionaries, lists,
 * BoolWrapper, StringWrapper, result objects), so callers run these with StartCoroutine and read
 * the holders afterwards. BeginSession stores the session ticket and expiry on the shared
 * instance, where the leaderboard, extend, end and attack calls read them; AutoExtendSession and
 * AutoExtendAttack call ExtendSession and ExtendAttack shortly before each expiry.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using MiniJSON;

public partial class UberNet
{
	#region Event
	/// <summary>
	/// Sends one event and never reads the reply body. Only a transport error is checked, and the
	/// caller learns nothing about success. The timestamp defaults to UtcNow and is sent as
	/// DateTime.ToString(), so its text follows the current culture.
	/// </summary>
	public static IEnumerator PutEvent(string context, string message, DateTime? optionalTimestamp = null)
	{
		DateTime timestamp = UtcNow;
		if ( optionalTimestamp.HasValue ) {
			timestamp = optionalTimestamp.Value;
		}

		// Slashes inside the OS and device strings become backslashes, so the ' / ' joining them
		// is the only forward slash in the value.
		string platform = SystemInfo.operatingSystem.Replace("/", "\\") + " / " + SystemInfo.deviceModel.Replace("/", "\\");

		string URL = protocol + host + "/EventLog/PutEvent";
		Dictionary<string, string> dict = new Dictionary<string, string>();
		dict.Add("TitleId", TitleId.ToString());
		dict.Add("Context", context);
		dict.Add("Message", message);
		dict.Add("ClientVersion", ClientVersion.ToString());
		dict.Add("Platform", platform);
		dict.Add("Timestamp", timestamp.ToString());

		string jsonText = Json.Serialize(dict);
		// The JSON length is used as the content length. ASCIIEncoding writes one byte per
		// character, turning unencodable characters into '?', so this matches the byte array
		// below.
		Hashtable header = CreatePostHeader(jsonText.Length);
		ASCIIEncoding encoding = new ASCIIEncoding();

		byte[] bytes = encoding.GetBytes(jsonText);
		// failCount starts at 3 and the test is a post-decrement >= 0, so the loop allows up to
		// five posts: the checks see 3, 2, 1 and 0, then stop at -1.
		int failCount = 3;
		bool bRetry;

		do
		{
			bRetry = false;
			WWW w = new WWW(URL, bytes, header);
			yield return w;

			string responseText;
			ProcessResponseHeaders(w, out responseText);

			if (WWWExt.IsError(w))
			{
				bRetry = true;
				MonoBehaviour.print("PutEvent protocol error");
				yield return new WaitForSeconds(2.0f);
			}

			// Any reply that is not a transport error ends the loop, whatever its body says.
			if ( !bRetry ) {
				break;
			}
		} while (failCount-- >= 0);
    }
	#endregion    

	#region Ensure that the client is usable
	/// <summary>
	/// Sets versionOk.val to true only when the server returns an integer no greater than
	/// ClientVersion. For example, with client 11 a server value of 12 leaves it unchanged, while
	/// 11 or 10 sets it. The caller should pass it in as false, because a true value that is never
	/// touched skips the quit path.
	/// </summary>
	public static IEnumerator CheckDesiredClientVersion(BoolWrapper versionOk)
	{
		string URL = protocol + host + "/Launcher/ClientVersion?TitleId=" + TitleId.ToString();
		// This loop has no attempt limit: it repeats until a reply arrives, and failCount only
		// paces the retry dialog.
		int failCount = 0;
		bool bRetry;
		do
		{
			bRetry = false;

			WWW w = new WWW(URL);
			yield return w;

			string responseText;
			ProcessResponseHeaders(w, out responseText);

			if (WWWExt.IsError(w))
			{
				bRetry = true;

				MonoBehaviour.print("ClientVersion protocol error");
				yield return new WaitForSeconds(2.0f);
				failCount++;

				// After every third consecutive failure (3, 6, 9...) it waits for the player to
				// dismiss a localized retry dialog before trying again.
				if (failCount % 3 == 0)
				{
					yield return instance.MainCoroutineHost.StartCoroutine(
						PanelConfirmDialog.OpenLocalized("LogInTroubleRetry", null, true, false));
				}
			}
			else
			{
				int versionNumber = 0;

				// A body that is not an integer is treated the same as a version that is too new.
				if (Int32.TryParse(responseText, out versionNumber) && versionNumber <= ClientVersion)
				{
					versionOk.val = true;
				}
			}
		} while (bRetry);

		// An out-of-date or unreadable version shows a blocking dialog and then quits the
		// application; the dialog's response is not inspected.
		if (!versionOk.val)
		{
			PanelConfirmDialog.DialogResponse resp = new PanelConfirmDialog.DialogResponse();
			yield return instance.MainCoroutineHost.StartCoroutine(
                PanelConfirmDialog.OpenLocalized("VersionOutOfDate", resp, true, true));

            Application.Quit();
		}
	}
	#endregion

	#region Fetch Title Data
	/// <summary>
	/// Merges the values for the requested keys into outDict, overwriting existing entries; a value
	/// that is not a JSON string is stored as null. Only transport errors are retried, with up to
	/// five posts as in PutEvent. A reply without Data, or one that fails to parse, is logged and
	/// ends the call with outDict unchanged, so the caller cannot tell that failure from an empty
	/// result.
	/// </summary>
	public static IEnumerator GetTitleData(IList<string> Keys, Dictionary<string, string> outDict)
	{
		string URL = protocol + host + "/GameClient/GetTitleData";

		string jsonText = Json.Serialize(new Dictionary<string, object>
			{
				{"Keys", Keys}
			});

		Hashtable header = CreatePostHeader(jsonText.Length);
		ASCIIEncoding encoding = new ASCIIEncoding();

		byte[] bytes = encoding.GetBytes(jsonText);
		int failCount = 3;
		bool bRetry;
		do
		{
			bRetry = false;

			WWW w = new WWW(URL, bytes, header);
			yield return w;

			string responseText;
			ProcessResponseHeaders(w, out responseText);

			if (WWWExt.IsError(w))
			{
				bRetry = true;

				MonoBehaviour.print("GetTitleData protocol error");
				yield return new WaitForSeconds(2.0f);
			}
			else
			{
				try
				{
					IDictionary dataWrapper = Json.Deserialize(responseText) as IDictionary;
					// If the body parses to something other than an object, dataWrapper is null
					// and the exception this raises is caught and logged below.
					if (dataWrapper.Contains("Data"))
					{
						IDictionary data = dataWrapper["Data"] as IDictionary;
						if (data != null) {
							foreach (string key in data.Keys)
							{
								outDict[key] = data[key] as string;
							}
						}
					}
					else
					{
						Debug.LogError("Data missing in GetTitleData response");
					}
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			
			if (!bRetry)
				break;

		} while (failCount-- >= 0);
	}

	/// <summary>
	/// Same request and merge rules as GetTitleData, sent to the large-data endpoint. The optional
	/// bSucceeded becomes true whenever Data is an object, even an empty one, and is never set back
	/// to false.
	/// </summary>
	public static IEnumerator GetLargeTitleData(IList<string> Keys, Dictionary<string, string> outDict, BoolWrapper bSucceeded = null)
	{
		string URL = protocol + host + "/GameClient/GetLargeTitleData";

		string jsonText = Json.Serialize(new Dictionary<string, object>
			{
				{"Keys", Keys}
			});

		Hashtable header = CreatePostHeader(jsonText.Length);
		ASCIIEncoding encoding = new ASCIIEncoding();

		byte[] bytes = encoding.GetBytes(jsonText);
		int failCount = 3;
		bool bRetry;
		do
		{
			bRetry = false;

			WWW w = new WWW(URL, bytes, header);
			yield return w;

			string responseText;
			ProcessResponseHeaders(w, out responseText);

			if (WWWExt.IsError(w))
			{
				bRetry = true;

				MonoBehaviour.print("GetLargeTitleData protocol error");
				yield return new WaitForSeconds(2.0f);
			}
			else
			{
				try
				{
					IDictionary dataWrapper = Json.Deserialize(responseText) as IDictionary;
					if (dataWrapper.Contains("Data"))
					{
						IDictionary data = dataWrapper["Data"] as IDictionary;
						if (data != null) {
							foreach (string key in data.Keys)
							{
								outDict[key] = data[key] as string;
							}

							if (bSucceeded != null) {
								bSucceeded.val = true;
							}
						}
					}
					else
					{
						Debug.LogError("Data missing in GetLargeTitleData response");
					}
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}

			if (!bRetry)
				break;

		} while (failCount-- >= 0);
	}

	// only for in-editor testing tools!!
	public static void GetTitleDataEditor(IList<string> Keys, Dictionary<string, string> outDict, HostTypes hostOverride = HostTypes.DEFAULT)
	{
	}

	// only for in-editor testing tools!!
	public static void GetLargeTitleDataEditor(IList<string> Keys, Dictionary<string, string> outDict, HostTypes hostOverride = HostTypes.DEFAULT)
	{
	}

	// only for in-editor testing tools!!
	public static void SetTitleData(string datakey, string val, string keyOverride, HostTypes hostOverride = HostTypes.DEFAULT)
	{
	}

	// only for in-editor testing tools!!
	public static void SetLargeTitleData(string datakey, string val, string keyOverride, HostTypes hostOverride = HostTypes.DEFAULT)
	{
	}		
	#endregion

	#region Leaderboards
	public static IEnumerator GetGlobalClanLeaderboard(string statName, List<LeaderboardEntryData> outLeaderboard, int position=0, string clanId=null, int maxResults=50)
	{
		// Two modes. Without clanId the server pages the ranking from position; with clanId it
		// returns the entries around that clan, and position is not sent.
		string URL = protocol + host + ((clanId == null) ? "/toyrush/GetClanLeaderboard" : "/toyrush/GetLeaderboardAroundClan");
		
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("StatName", statName);

		if (clanId == null) {
			dict.Add("Position", position);
		} else {
			dict.Add("ClanId", clanId);
		}
		// Needs the ticket from BeginSession; an empty ticket is still sent as it is.
		dict.Add("SessionTicket", instance.toyRushSessionTicket);
		dict.Add("MaxResults", maxResults);
		
		string jsonText = Json.Serialize(dict);
		Hashtable header = CreatePostHeader(jsonText.Length);
		ASCIIEncoding encoding = new ASCIIEncoding();

		byte[] bytes = encoding.GetBytes(jsonText);
		int failCount = 3;
		bool bRetry;
		do
		{
			bRetry = false;

			WWW w = new WWW(URL, bytes, header);
			yield return w;

			string responseText;
			ProcessResponseHeaders(w, out responseText);

			if (WWWExt.IsError(w))
			{
				bRetry = true;

				MonoBehaviour.print("GetGlobalClanLeaderboard protocol error");
				yield return new WaitForSeconds(2.0f);
			}
			else
			{
				try
				{
					IDictionary dataWrapper = Json.Deserialize(responseText) as IDictionary;

					if (dataWrapper.Contains("Leaderboard"))
					{
						IList LeaderboardList = dataWrapper["Leaderboard"] as IList;
						if ( LeaderboardList != null ) {
							// Entries are appended, so the caller must clear outLeaderboard
							// between calls; elements that are not objects are skipped.
							for (int i = 0; i < LeaderboardList.Count; ++i) {
								IDictionary leaderboardDict = LeaderboardList[i] as IDictionary;

								if ( leaderboardDict != null ) {
									LeaderboardEntryData newData = new LeaderboardEntryData();
									newData.DisplayName = leaderboardDict["DisplayName"] as string;
									newData.Id = leaderboardDict["ClanId"] as string;
									// MiniJSON returns whole numbers as long, hence the double
									// cast. A missing or non-integer StatValue or Position throws,
									// the exception is caught below, and entries already added
									// stay in the list.
									newData.Value = (int)(long)leaderboardDict["StatValue"];
									newData.index = (int)(long)leaderboardDict["Position"];
									newData.leaderboardType = PanelLeaderboard.LeaderboardType.GLOBALCLANS;
									
									outLeaderboard.Add(newData);
								}
							}
						}
					}
					else
					{
						Debug.LogError("Data missing in GetGlobalClanLeaderboard response");
					}
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}


			}
			if (!bRetry)
				break;

		} while (failCount-- >= 0);
	}

	/// <summary>
	/// Player version of GetGlobalClanLeaderboard. uberId picks the around-player endpoint instead
	/// of the paged one, and entries carry the UberId and the GLOBAL type.
	/// </summary>
	public static IEnumerator GetGlobalLeaderboard(string statName, List<LeaderboardEntryData> outLeaderboard, int position=0, string uberId=null, int maxResults=50)
	{
		string URL = protocol + host + ((uberId == null) ? "/toyrush/GetLeaderboard" : "/toyrush/GetLeaderboardAroundPlayer");

		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("StatName", statName);

		if (uberId == null) {
			dict.Add("Position", position);
		} else {
			dict.Add("UberId", uberId);
		}
		dict.Add("SessionTicket", instance.toyRushSessionTicket);
		dict.Add("MaxResults", maxResults);
		
		string jsonText = Json.Serialize(dict);
		Hashtable header = CreatePostHeader(jsonText.Length);
		ASCIIEncoding encoding = new ASCIIEncoding();

		byte[] bytes = encoding.GetBytes(jsonText);
		int failCount = 3;
		bool bRetry;
		do
		{
			bRetry = false;

			WWW w = new WWW(URL, bytes, header);
			yield return w;

			string responseText;
			ProcessResponseHeaders(w, out responseText);

			if (WWWExt.IsError(w))
			{
				bRetry = true;

				MonoBehaviour.print("GetGlobalLeaderboard protocol error");
				yield return new WaitForSeconds(2.0f);
			}
			else
			{
				try
				{
					IDictionary dataWrapper = Json.Deserialize(responseText) as IDictionary;

					if (dataWrapper.Contains("Leaderboard"))
					{
						IList LeaderboardList = dataWrapper["Leaderboard"] as IList;
						if ( LeaderboardList != null ) {
							for (int i = 0; i < LeaderboardList.Count; ++i) {
								IDictionary leaderboardDict = LeaderboardList[i] as IDictionary;

								if ( leaderboardDict != null ) {
									LeaderboardEntryData newData = new LeaderboardEntryData();
									newData.DisplayName = leaderboardDict["DisplayName"] as string;
									newData.Id = leaderboardDict["UberId"] as string;
									newData.Value = (int)(long)leaderboardDict["StatValue"];
									// Here index holds the server's Position; GetClanLeaderboard
									// stores Position in rank instead.
									newData.index = (int)(long)leaderboardDict["Position"];
									newData.leaderboardType = PanelLeaderboard.LeaderboardType.GLOBAL;

									outLeaderboard.Add(newData);
								}
							}
						}
					}
					else
					{
						Debug.LogError("Data missing in GetGlobalLeaderboard response");
					}
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}


			}
			if (!bRetry)
				break;

		} while (failCount-- >= 0);
	}

	/// <summary>
	/// Sends only the stat and the clan, with no session ticket and no result limit.
	/// </summary>
	public static IEnumerator GetClanLeaderboard(string statName, string clanId, List<LeaderboardEntryData> outLeaderboard)
	{
		string URL = protocol + host + "/toyrush/GetClanMembersLeaderboard";

		string jsonText = Json.Serialize(
			new Dictionary<string, object> {
				{ "StatName", statName },
				{ "ClanId", clanId }
			});

		Hashtable header = CreatePostHeader(jsonText.Length);
		ASCIIEncoding encoding = new ASCIIEncoding();

		byte[] bytes = encoding.GetBytes(jsonText);
		int failCount = 3;
		bool bRetry;
		do
		{
			bRetry = false;

			WWW w = new WWW(URL, bytes, header);
			yield return w;

			string responseText;
			ProcessResponseHeaders(w, out responseText);

			if (WWWExt.IsError(w))
			{
				bRetry = true;

				MonoBehaviour.print("GetClanLeaderboard protocol error");
				yield return new WaitForSeconds(2.0f);
			}
			else
			{
				try
				{
					IDictionary dataWrapper = Json.Deserialize(responseText) as IDictionary;

					if (dataWrapper.Contains("Leaderboard"))
					{
						IList LeaderboardList = dataWrapper["Leaderboard"] as IList;
						if ( LeaderboardList != null ) {
							for (int i = 0; i < LeaderboardList.Count; ++i) {
								IDictionary leaderboardDict = LeaderboardList[i] as IDictionary;
								if ( leaderboardDict != null ) {
									LeaderboardEntryData newData = new LeaderboardEntryData();
									newData.DisplayName = leaderboardDict["DisplayName"] as string;
									newData.Id = leaderboardDict["UberId"] as string;
									newData.Value = (int)(long)leaderboardDict["StatValue"];
									// The server's Position goes to rank, while index is the slot
									// in the reply list, counting skipped elements. The third
									// element gets index 2 whatever its rank.
									newData.rank = (int)(long)leaderboardDict["Position"];
									newData.index = i;
									newData.leaderboardType = PanelLeaderboard.LeaderboardType.MYCLAN;

									outLeaderboard.Add(newData);
								}
							}
						}
					}
					else
					{
						Debug.LogError("Data missing in GetClanLeaderboard response");
					}
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}

			if (!bRetry)
				break;

		} while (failCount-- >= 0);
	}
	#endregion

	#region Session
	/// <summary>
	/// Runs only when no other BeginSession is in flight. A concurrent second call returns at once
	/// without waiting, so callers should check HasSession afterwards.
	/// </summary>
	public static IEnumerator BeginSession(MonoBehaviour requester)
	{
		if (!instance.BeginSessionInProgress)
		{
			// The old ticket is cleared before the request, so anything reading the ticket in the
			// meantime finds it empty.
			instance.toyRushSessionTicket = string.Empty;
			instance.BeginSessionInProgress = true;

			int failCount = 3;
			string URL = protocol + host + "/ToyRush/BeginSession";

			Dictionary<string, object> loginParams = new Dictionary<string, object>();
			loginParams["UberNetTicket"] = instance.ticket;
			AddPlatformInfo(loginParams);
			string jsonParams = Json.Serialize(loginParams);

			// Unlike the other posts, this header is built by hand and carries the device
			// identifier.
			Hashtable header = new Hashtable();
			header.Add("Content-Type", "application/json; charset=us-ascii");
			header.Add("Device-Identifier", instance.DeviceId);

			ASCIIEncoding encoding = new ASCIIEncoding();
			byte[] bytes = encoding.GetBytes(jsonParams);
			// The loop test post-decrements first, so a count of 3 allows up to four posts before
			// giving up.
			bool bRetry;
			do
			{
				bRetry = false;

				WWW w = new WWW(URL, bytes, header);
				yield return w;

				string responseText;
				ProcessResponseHeaders(w, out responseText);

				if (WWWExt.IsError(w))
				{
					MonoBehaviour.print("BeginSession protocol error: " + (w.error ?? w.text));
					bRetry = true;
					yield return new WaitForSeconds(2.0f);
				}
				else
				{
					try
					{
						IDictionary dict = Json.Deserialize(responseText) as IDictionary;
						// A reply without SessionTicket is logged but not retried, and the ticket
						// stays empty.
						if (dict.Contains("SessionTicket"))
						{
							instance.toyRushSessionTicket = (string)dict["SessionTicket"];
							string expireStr = (string)dict["Expires"];
							// Dots in the expiry text become spaces before DateTime.Parse reads
							// it; the same step is used wherever Expires is parsed.
							expireStr = expireStr.Replace(".", " ");
							instance.toyRushSessionExpires = DateTime.Parse(expireStr);
						}
						else
						{
							Debug.Log("BeginSession data incorrect " + responseText);
						}
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
			} while (failCount-- > 0 && bRetry);

			// If bRetry is still true here, every attempt ended in a transport error.
			if (bRetry)
			{
				instance.toyRushSessionTicket = string.Empty;
			}

			instance.BeginSessionInProgress = false;

			// The refresh loop is hosted on the requester, so it stops if that behaviour is
			// destroyed or deactivated.
			if (HasSession)
			{
				requester.StartCoroutine(instance.AutoExtendSession(requester));
			}
		}
	}

	/// <summary>
	/// Asks whether the ticket from login already has a session, without creating one. bHasSession
	/// is written only when a reply parses; after up to four failed posts, or a parse exception, it
	/// keeps its previous value.
	/// </summary>
	public static IEnumerator GetSession(BoolWrapper bHasSession, StringWrapper session = null)
	{
		int failCount = 3;
		string URL = protocol + host + "/ToyRush/GetSession?UberNetTicket=" + instance.ticket;
		bool bRetry;
		do
		{
			bRetry = false;

			WWW w = new WWW(URL, EmptyPostData, EmptyPostDataHeader);
			yield return w;

			string responseText;
			ProcessResponseHeaders(w, out responseText);

			if (WWWExt.IsError(w))
			{
				MonoBehaviour.print("GetSession protocol error: " + (w.error ?? w.text));
				bRetry = true;
				yield return new WaitForSeconds(2.0f);
			}
			else
			{
				try
				{
					IDictionary dict = Json.Deserialize(responseText) as IDictionary;
					if (dict.Contains("SessionTicket"))
					{
						bHasSession.val = true;
						if (session != null)
						{
							session.str = (string)dict["SessionTicket"];
						}
					}
					else
					{
						bHasSession.val = false;
						Debug.Log("GetSession data incorrect " + responseText);
					}
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		} while (failCount-- > 0 && bRetry);
	}

	/// <summary>
	/// Keeps the session alive by calling ExtendSession a minute before each expiry. Only one loop
	/// runs at a time: a second call exits at once, but its first line still clears any pending
	/// cancel. The loop ends when the session is lost or CancelExtendSession is raised.
	/// </summary>
	private IEnumerator AutoExtendSession(MonoBehaviour requester)
	{
		CancelExtendSession = false;
		if (!AutoExtendSessionRunning)
		{
			CancelExtendSession = false;
			AutoExtendSessionRunning = true;

			while (HasSession && !CancelExtendSession)
			{
				TimeSpan span = toyRushSessionExpires - UtcNow;
				// Example: an expiry 600 s away gives a 540 s wait. If less than a minute remains,
				// the wait is negative and the extension runs on the next pass. A failed extension
				// leaves the expiry unchanged, so the following pass calls ExtendSession again
				// without waiting.
				float secondsToWait = (float)span.TotalSeconds - 60.0f;
				float finalTime = Time.realtimeSinceStartup + secondsToWait;
				Debug.Log(UtcNow + " Waiting to extend session for " + secondsToWait);

				// Polls once per frame against realtimeSinceStartup, which keeps counting when
				// timeScale is zero, so a cancel is noticed within a frame.
				while (Time.realtimeSinceStartup < finalTime && !CancelExtendSession)
				{
					yield return 0;
				}

				if (!CancelExtendSession)
				{
					yield return requester.StartCoroutine(ExtendSession(null));
				}
			}

			if (!CancelExtendSession)
			{
				// Reached when HasSession turned false without a cancel, for example after
				// ExtendSession cleared the ticket on InvalidSession.
				IdleMonitor.bForceIdle = true;
			}

			CancelExtendSession = false;
			AutoExtendSessionRunning = false;
		}
	}

	/// <summary>
	/// Keeps the current attack reserved by calling ExtendAttack a minute before it expires. It
	/// stops as soon as CurrentAttackClosestMatchingPlayerResult is cleared.
	/// </summary>
	private static IEnumerator AutoExtendAttack()
	{
		while (HasSession && instance.CurrentAttackClosestMatchingPlayerResult != null)
		{
			TimeSpan span = instance.CurrentAttackClosestMatchingPlayerResult.Expires - UtcNow;
			float secondsToWait = (float)span.TotalSeconds - 60.0f;
			// The wait is never below five seconds. With 30 s left, 30 - 60 = -30 is raised to 5,
			// so a failing extension is not repeated every frame.
			if (secondsToWait <= 5.0f)
			{
				secondsToWait = 5.0f;
			}
			float finalTime = Time.realtimeSinceStartup + secondsToWait;
			Debug.Log(UtcNow + " Waiting to extend attack for " + secondsToWait);

			while (Time.realtimeSinceStartup < finalTime && instance.CurrentAttackClosestMatchingPlayerResult != null)
			{
				yield return 0;
			}

			if (instance.CurrentAttackClosestMatchingPlayerResult != null)
			{
				yield return instance.MainCoroutineHost.StartCoroutine(ExtendAttack());
			}
		}
	}

	/// <summary>
	/// Pushes the session expiry forward. If another extension is running, or there is no session,
	/// the else branch waits for any running one and reports success only if the expiry changed in
	/// the meantime. With no session and nothing running, it returns without touching success.
	/// </summary>
	public static IEnumerator ExtendSession(BoolWrapper success = null)
	{
		if (!ExtendSessionInProgress && HasSession)
		{
			ExtendSessionInProgress = true;

			int failCount = 3;
			// The ticket is read once here, so every retry uses the same ticket.
			string URL = protocol + host + "/ToyRush/ExtendSession?SessionTicket=" + instance.toyRushSessionTicket;
			bool bRetry;
			do
			{
				bRetry = false;

				WWW w = new WWW(URL, EmptyPostData, EmptyPostDataHeader);
				yield return w;

				string responseText;
				ProcessResponseHeaders(w, out responseText);

				if (WWWExt.IsError(w))
				{
					MonoBehaviour.print("ExtendSession protocol error: " + (w.error ?? w.text));
					bRetry = true;
					yield return new WaitForSeconds(2.0f);
				}
				else
				{
					try
					{
						IDictionary dict = Json.Deserialize(responseText) as IDictionary;
						int errorCode = GetErrorCode(dict);
						// InvalidSession clears the ticket and is not retried, which ends the loop
						// in AutoExtendSession.
						if (errorCode == ErrorCodes.InvalidSession)
						{
							instance.toyRushSessionTicket = string.Empty;
						}
						else if (dict.Contains("Expires"))
						{
							string expireStr = (string)dict["Expires"];
							expireStr = expireStr.Replace(".", " ");
							instance.toyRushSessionExpires = DateTime.Parse(expireStr);

							if (success != null)
							{
								success.val = true;
							}

							// Starts the refresh loop if none is running. If one is, the new
							// coroutine only clears CancelExtendSession and exits.
							instance.MainCoroutineHost.StartCoroutine(instance.AutoExtendSession(instance.MainCoroutineHost));
						}
						else
						{
							Debug.Log("ExtendSession data incorrect " + responseText);
						}
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
			} while (failCount-- > 0 && bRetry);

			if (bRetry)
			{
				Debug.LogWarning("ExtendSession Failed: Giving up");
			}

			ExtendSessionInProgress = false;
		}
		else
		{
			// The expiry is saved before waiting; comparing it afterwards shows whether the other
			// extension succeeded.
			DateTime currentExpire = instance.toyRushSessionExpires;
			while (ExtendSessionInProgress)
			{
				yield return 0;
			}

			if (currentExpire != instance.toyRushSessionExpires && success != null)
			{
				success.val = true;
			}
		}
	}

	/// <summary>
	/// Makes a single attempt with no retry. The ticket is cleared only when the server is reached,
	/// so after a transport error it stays set.
	/// </summary>
	public static IEnumerator EndSession()
	{
		if (HasSession)
		{
			string URL = protocol + host + "/ToyRush/EndSession?SessionTicket=" + instance.toyRushSessionTicket;

			WWW w = new WWW(URL, EmptyPostData, EmptyPostDataHeader);
			yield return w;

			string responseText;
			ProcessResponseHeaders(w, out responseText);

			if (WWWExt.IsError(w))
			{
				MonoBehaviour.print("EndSession protocol error: " + (w.error ?? w.text));
			}
			else
			{
				instance.toyRushSessionTicket = string.Empty;
			}
		}
	}
	#endregion

	#region Attack
	/// <summary>
	/// Only one attack can be pending: the call does nothing when a result is already current or
	/// there is no session. The result object is claimed as the current attack before the request
	/// and released on every failure path. On success it holds AttackId, TargetUberId, Expires and,
	/// when the server sends it, DisplayName.
	/// </summary>
	public static IEnumerator AttackClosestMatchingPlayer(AttackClosestMatchingPlayerResult result, IList<string> IdsToAvoid)
	{
		if (instance.CurrentAttackClosestMatchingPlayerResult == null && HasSession)
		{
			instance.CurrentAttackClosestMatchingPlayerResult = result;
			result.AttackId = string.Empty;
			result.TargetUberId = string.Empty;

			string URL = protocol + host + "/ToyRush/AttackClosestMatchingPlayer";

			Dictionary<string, object> attackParams = new Dictionary<string, object>();
			attackParams["SessionTicket"] = instance.toyRushSessionTicket;
			attackParams["StatName"] = "MatchmakeValue";
			// The ids in IdsToAvoid are passed to the server as players not to match.
			attackParams["PlayersToAvoid"] = IdsToAvoid;
			string jsonParams = Json.Serialize(attackParams);

			Hashtable header = CreatePostHeader(jsonParams.Length);
			ASCIIEncoding encoding = new ASCIIEncoding();
			byte[] bytes = encoding.GetBytes(jsonParams);

			// Sent once; a transport error releases the claim without retrying.
			WWW w = new WWW(URL, bytes, header);
			yield return w;

			string responseText;
			ProcessResponseHeaders(w, out responseText);

			if (WWWExt.IsError(w))
			{
				MonoBehaviour.print("AttackClosestMatchingPlayer protocol error: " + (w.error ?? w.text));
				instance.CurrentAttackClosestMatchingPlayerResult = null;
			}
			else
			{
				try
				{
					IDictionary dict = Json.Deserialize(responseText) as IDictionary;
					if (dict.Contains("AttackId") && dict.Contains("TargetUberId"))
					{
						result.AttackId = (string)dict["AttackId"];
						result.TargetUberId = (string)dict["TargetUberId"];
						if (dict.Contains("TargetDisplayName"))
						{
							result.DisplayName = (string)dict["TargetDisplayName"];
						}

						// Expires is read without a Contains check. If it is absent or cannot be
						// parsed, the catch below releases the claim, even though AttackId and
						// TargetUberId were already written.
						string expireStr = (string)dict["Expires"];
						expireStr = expireStr.Replace(".", " ");
						result.Expires = DateTime.Parse(expireStr);

						instance.MainCoroutineHost.StartCoroutine(AutoExtendAttack());
					}
					else
					{
						instance.CurrentAttackClosestMatchingPlayerResult = null;
						int errorCode = GetErrorCode(dict);
						// Error dialogs appear only when IdsToAvoid is empty; with a non-empty
						// list the player sees nothing on failure.
						if (IdsToAvoid.Count == 0)
						{
							instance.HandleAttackError(errorCode);
						}
					}
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					instance.CurrentAttackClosestMatchingPlayerResult = null;
				}
			}
		}
	}

	/// <summary>
	/// Maps a server error code to a localization key, logs it as an event named 'AttackError.'
	/// followed by the key, and shows it in a dialog. For example, NoAvailablePlayerToAttack logs
	/// 'AttackError.AttackErrorNoOneAvailable'. Code 0 shows nothing, and any code not listed gets
	/// the generic unexpected key.
	/// </summary>
	private void HandleAttackError(int errorCode)
	{
		string errorKey = null;
		switch (errorCode)
		{
			case ErrorCodes.PlayerAlreadyAttacking:
				errorKey = "AttackErrorAlreadyAttacking";
				break;
			case ErrorCodes.NoAvailablePlayerToAttack:
				errorKey = "AttackErrorNoOneAvailable";
				break;
			case ErrorCodes.PlayerIsShielded:
				errorKey = "AttackErrorPlayerIsShielded";
				break;
			case ErrorCodes.TargetAlreadyUnderAttack:
				errorKey = "AttackErrorTargetUnderAttack";
				break;
			case ErrorCodes.InvalidSession:
				errorKey = "AttackErrorInvalidSession";
				break;
			case 0:
				break;
			default:
				errorKey = "AttackErrorUnexpected";
				break;
		}

		if (errorKey != null)
		{
			PutEventExternal("AttackError." + errorKey, string.Empty, null);
			MainCoroutineHost.StartCoroutine(PanelConfirmDialog.OpenLocalized(errorKey, null, true, false));
		}
	}
	#endregion
}
