/*
 * Shows the controlled objects while a Google Play Games user is signed in and hides them on
 * sign-out. Awake subscribes to the sign-in and sign-out events and applies the current state, and
 * OnDestroy unsubscribes the same handlers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GooglePlayButton : MonoBehaviour 
{
	public List<GameObject> controlledObjects;
	
	void Awake()
	{
		GPGManager.authenticationSucceededEvent += OnAuthSucceeded;
		GPGManager.userSignedOutEvent += OnSignOut;
		UberNet.GooglePlaySignoutEvent += OnSignOut;
		
		// Check in case we're already signed in
		if(PlayGameServices.isSignedIn())
			OnAuthSucceeded(String.Empty);
	}
	
	void OnDestroy()
	{
		GPGManager.authenticationSucceededEvent -= OnAuthSucceeded;
		GPGManager.userSignedOutEvent -= OnSignOut;
		UberNet.GooglePlaySignoutEvent -= OnSignOut;
	}
	
	void OnAuthSucceeded(string user_id)
	{
		foreach(GameObject obj in controlledObjects)
			obj.SetActive(true);
	}
	
	void OnSignOut()
	{
		foreach(GameObject obj in controlledObjects)
			obj.SetActive(false);
	}
}
