using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class NotificationManager : MonoBehaviour 
{
	public struct NotificationData
	{
		public string title;
		public string body;
		public string launchImage;
		public DateTime fireDateUtc;
		public bool hasAction;
		public IDictionary userInfo;
		public string id;
	}
	
	const string projectNumber = "YOUR_GCM_PROJECT_NUMBER";
	
	bool bRegisteredForNotifications = false;
	
	private static NotificationManager internalInstance = null;
	
	/// <summary>
	/// Creates the manager on first access, so it always exists once asked for.
	/// </summary>
	public static NotificationManager instance
	{
		get
		{
			if(internalInstance == null)
			{
				create();	
			}
			
			return internalInstance;
		}
	}
	
	public static void create()
	{
		GameObject obj = new GameObject("NotificationManager");
		internalInstance = obj.AddComponent<NotificationManager>();
		internalInstance.GetInitialNotifications();
	}
	
	/// <summary>
	/// Queued notifications are checked before all notifications are cancelled while the app runs.
	/// </summary>
	void GetInitialNotifications()
	{
		// Check if we have any notifications queued.
		GoogleCloudMessaging.checkForNotifications();
		
		// Cancel any notifications since we're already running the app
		GoogleCloudMessaging.cancelAll();
	}
	
	#region Public Functions
	
	public void RegisterForRemoteNotifications()
	{
		
	}
	
	public void CancelAll()
	{
	}
	
	void ClearAll()
	{
	}
	
	public void ClearBadges()
	{
	}
	
	public void ScheduleNotification(NotificationData data)
	{
	}
	
	public void CancelNotification(string id)
	{
	}
	
	#endregion
	
	#region Event callbacks
	
	void OnApplicationPause(bool pauseStatus)
	{
		// If we are coming out of pause from the home button or a notification, clear all the local
		// notifications so we don't hurt the players feelings if we were closed from a local notification
		if(!pauseStatus)
		{
			GoogleCloudMessaging.cancelAll();	
		}
	}
	
	void Start()
	{
		GoogleCloudMessagingManager.registrationFailedEvent += OnGCMRegistrationFailed;
		GoogleCloudMessagingManager.registrationSucceededEvent += OnGCMRegistrationSucceeded;
		
		Debug.Log("CheckForDeviceToken");
		// Handlers are subscribed before registering so they receive the registration result.
		GoogleCloudMessaging.register(projectNumber);
	}
	
	void OnGCMRegistrationFailed(string reason)
	{
		Debug.Log("GCM Registration failed " + reason);
	}
	
	void OnGCMRegistrationSucceeded(string id)
	{
		Debug.Log("GCM Registration succeeded");
	}
	
	#endregion
}
