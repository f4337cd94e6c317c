/*
 * Adapts the Prime31 Facebook Android plugin to IFacebookWrapper, plus a serializable graph object
 * that picks between two ids. The constructor subscribes to the static FacebookManager events and
 * initializes the plugin. The login and reauthorization coroutines poll boolean flags, and the
 * matching event handlers clear those flags. Open Graph posts check the session permissions first
 * and reauthorize for publish_actions when it is missing. The friend list and the /me result
 * arrive asynchronously into fields that the getters read back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using static UberNet;

using UnityEngine;

using UberLogger;

using Prime31;

namespace GaldaDex
{
	#region Other Classes

	/// <summary>
	/// A base class for Facebook graph objects.  Contains only
	/// the string Facebook id, as well as whether the id is live or not.
	/// </summary>
	[Serializable]
	public class FacebookGraphObject
	{
		/// <summary>
		/// Static, so one switch changes ID for every FacebookGraphObject at once; the default
		/// false makes ID return DevID.
		/// </summary>
		public static bool bIsLive = false;
		public string DevID;
		public string LiveID;

		public string ID { get { return bIsLive ? LiveID : DevID; } }
	};

	#endregion Other Classes

	/// <summary>
	/// Our implementation of IFacebook wrapper,
	/// which uses the Prime31 Android plugin.
	/// </summary>
	public class FacebookPrimeiOS : IFacebookWrapper
	{
		/// <summary>
		/// Set by FacebookLogin and cleared by OnSessionOpen or OnLoginFailed; while it is true, a
		/// second FacebookLogin call sends no new request.
		/// </summary>
		private bool loginRequestInProgress = false;
		private bool loginWasSuccess = false;

		/// <summary>
		/// Same scheme for publish reauthorization: PostOpenGraphAuthImpl waits while
		/// reauthInProgress is true, then reads reauthSucceeded, which keeps the result of the
		/// latest attempt.
		/// </summary>
		private bool reauthInProgress = false;
		private bool reauthSucceeded = false;

		/// <summary>
		/// Stays null until OnFriendsList fills it, and RequestFriendList treats null as not yet
		/// fetched.
		/// </summary>
		private List<UberNet.FriendData> FriendList;

		/// <summary>
		/// Called by the wrapper delegate whenever the facebook login succeeds
		/// </summary>
		public event FacebookWrapperDelegates.LoginDelegate OnLogin;

		/// <summary>
		/// If a login is already pending, this coroutine ends at once without waiting. Otherwise it
		/// asks for the email read permission and yields every frame until a session-open or
		/// login-failed event clears the flag.
		/// </summary>
		public IEnumerator FacebookLogin()
		{
			if( !this.loginRequestInProgress )
			{
				this.loginRequestInProgress = true;
				FacebookAndroid.loginWithReadPermissions( new string[] { "email" } );

				MonoBehaviour.print( "Facebook login requested" );
				while( this.loginRequestInProgress )
				{
					yield return 0;
				}
			}
		}

		/// <summary>
		/// Waits one frame, then logs out only when IsLoggedIn is true; loginWasSuccess is left
		/// set, so IsLoggedIn then depends on the plugin's session check.
		/// </summary>
		public IEnumerator FacebookLogout()
		{
			yield return 0;

			if( IsLoggedIn )
				FacebookAndroid.logout();
		}

		/// <summary>
		/// Requires both a success event seen by this instance and a session the plugin still
		/// reports as valid.
		/// </summary>
		public bool IsLoggedIn
		{
			get
			{
				return this.loginWasSuccess && isSessionValid;
			}
		}

		/// <summary>
		/// Gives an empty string, not null, when not logged in.
		/// </summary>
		public string AccessToken
		{
			get
			{
				return IsLoggedIn ? FacebookAndroid.getAccessToken() : string.Empty;
			}
		}

		private bool isSessionValid { get { return FacebookAndroid.isSessionValid(); } }

		/// <summary>
		/// Handlers are attached before init is called, so plugin events raised from then on reach
		/// this instance.
		/// </summary>
		public FacebookPrimeiOS()
		{
			FacebookManager.sessionOpenedEvent += OnSessionOpen;
			FacebookManager.loginFailedEvent += OnLoginFailed;
			FacebookManager.graphRequestCompletedEvent += OnGraphCompleted;
			FacebookManager.graphRequestFailedEvent += OnGraphFailed;
			FacebookManager.reauthorizationFailedEvent += OnReauthFailed;
			FacebookManager.reauthorizationSucceededEvent += OnReauthSucceeded;

			FacebookAndroid.init( false );
		}


		/// <summary>
		/// Clearing the flag ends the FacebookLogin wait. After OnLogin, /me is requested, and
		/// onMeData later sets MeRequestComplete.
		/// </summary>
		private void OnSessionOpen()
		{
			this.loginWasSuccess = true;
			this.loginRequestInProgress = false;

			if( this.OnLogin != null )
			{
				this.OnLogin( true, string.Empty );
			}

			Facebook.instance.graphRequest( "/me", HTTPVerb.GET, onMeData );
		}

		/// <summary>
		/// Clears both flags so FacebookLogin stops waiting, and hands the plugin's error text to
		/// OnLogin.
		/// </summary>
		private void OnLoginFailed( P31Error message )
		{
			this.loginWasSuccess = false;
			this.loginRequestInProgress = false;

			if( this.OnLogin != null )
			{
				this.OnLogin( false, message.message );
			}
		}

		/// <summary>
		/// Names and values are paired by index, so paramValues needs at least paramNames.Count
		/// entries, and a repeated name keeps its last value. The post goes out at once if the
		/// session already holds publish_actions; otherwise requester hosts a coroutine that
		/// reauthorizes first.
		/// </summary>
		public void PostOpenGraph( MonoBehaviour requester, string action, string type, IList<string> paramNames, IList<string> paramValues, bool me )
		{
			Dictionary<string, string> dict = new Dictionary<string, string>();

			for( int i = 0; i < paramNames.Count; ++i )
			{
				dict[ paramNames[ i ] ] = paramValues[ i ];
			}


			// Entries that are not strings become null through the as cast and are skipped.
			List<object> permissions = FacebookAndroid.getSessionPermissions();
			foreach( object o in permissions )
			{
				string perm = o as string;
				if( perm != null && perm == "publish_actions" )
				{
					// We have permissions
					PostOpenGraphImpl( action, type, dict, me );
					return;
				}
			}

			requester.StartCoroutine( PostOpenGraphAuthImpl( action, type, dict, me ) );
		}

		/// <summary>
		/// With me true, an action "x" becomes the path "me/x"; the result reaches only
		/// OnGraphCompleted or OnGraphFailed, which just log.
		/// </summary>
		private void PostOpenGraphImpl( string action, string type, Dictionary<string, string> table, bool me )
		{
			MonoBehaviour.print( "Posting to open graph " + action );
			FacebookAndroid.graphRequest( ( ( me ) ? "me/" : string.Empty ) + action, type, table );
		}

		/// <summary>
		/// Only the first caller starts reauthorization, while later concurrent callers wait on the
		/// same flag. Each caller posts only if reauthSucceeded is true once the wait ends.
		/// </summary>
		private IEnumerator PostOpenGraphAuthImpl( string action, string type, Dictionary<string, string> table, bool me )
		{
			if( !this.reauthInProgress )
			{
				this.reauthInProgress = true;
				FacebookAndroid.reauthorizeWithPublishPermissions( new string[] { "publish_actions" }, FacebookSessionDefaultAudience.Friends );
			}

			MonoBehaviour.print( "Waiting for reauth" );
			while( this.reauthInProgress )
			{
				yield return 0;
			}

			if( this.reauthSucceeded )
			{
				PostOpenGraphImpl( action, type, table, me );
			}
		}

		/// <summary>
		/// The fetch callback receives only the texture, so ProfileImageContext carries userId
		/// along to the caller's ImageDelegate.
		/// </summary>
		public void GetProfileImage( string userId, FacebookWrapperDelegates.ImageDelegate callback )
		{
			Facebook.instance.fetchProfileImageForUserId( userId, new ProfileImageContext( userId, callback ).Callback );
		}

		private class ProfileImageContext
		{
			public string userId;
			public FacebookWrapperDelegates.ImageDelegate callback;
			public ProfileImageContext( string UserId, FacebookWrapperDelegates.ImageDelegate Callback )
			{
				userId = UserId;
				callback = Callback;
			}

			/// <summary>
			/// With no callback, nothing takes the texture, so it is destroyed here.
			/// </summary>
			public void Callback( Texture2D img )
			{
				if( callback != null )
				{
					callback( userId, img );
				}
				else
				{
					UnityEngine.Object.Destroy( img );
				}
			}
		}

		/// <summary>
		/// Only logs each key and value of a dictionary result; nothing is passed back to callers.
		/// </summary>
		private void OnGraphCompleted( object someDecodedJsonThing )
		{
			MonoBehaviour.print( "graph completed " );
			Hashtable str = someDecodedJsonThing as Hashtable;
			if( str == null )
			{
				MonoBehaviour.print( "Not a hashtable!" );
			}
			else
			{
				foreach( var key in str.Keys )
				{
					MonoBehaviour.print( key + " " + str[ key ] );
				}
			}
		}

		private void OnGraphFailed( P31Error str )
		{
			MonoBehaviour.print( "graph failed " + str.message );
		}

		/// <summary>
		/// Clearing reauthInProgress ends the PostOpenGraphAuthImpl wait with no post.
		/// </summary>
		private void OnReauthFailed( P31Error str )
		{
			MonoBehaviour.print( "Reauth failed " + str.message );
			this.reauthInProgress = false;
			this.reauthSucceeded = false;
		}

		/// <summary>
		/// Clearing reauthInProgress ends the wait, and the pending post then goes out.
		/// </summary>
		private void OnReauthSucceeded()
		{
			MonoBehaviour.print( "Reauth succeeded " );
			this.reauthInProgress = false;
			this.reauthSucceeded = true;
		}

		/// <summary>
		/// Waits one frame and returns if the list is already cached. Otherwise it requests friends
		/// and yields until OnFriendsList assigns FriendList.
		/// </summary>
		public IEnumerator RequestFriendList( MonoBehaviour coroutineHost )
		{
			yield return 0;
			if( FriendList == null )
			{
				Facebook.instance.getFriends( OnFriendsList );
				while( FriendList == null )
				{
					yield return 0;
				}
			}
		}

		/// <summary>
		/// Expects a dictionary whose "data" entry is a list of dictionaries with "name" and "id";
		/// each friend gets those two fields and empty strings for the other two. If "data" is not
		/// a list, friends.Count throws before FriendList is assigned.
		/// </summary>
		void OnFriendsList( string message, object newFriendListObject )
		{
			MonoBehaviour.print( "OnFriendsList: " + message );
			// The friends are found in the "data" key of the returned dictionary
			IList friends = ( ( IDictionary )newFriendListObject )[ "data" ] as IList;
			FriendList = new List<UberNet.FriendData>( friends.Count );
			foreach( IDictionary friend in friends )
			{
				var fd = new UberNet.FriendData( friend[ "name" ] as string, string.Empty, friend[ "id" ] as string, string.Empty );
				FriendList.Add( fd );
			}
		}

		/// <summary>
		/// Returns null before the fetch completes, and afterwards the cached list itself.
		/// </summary>
		public List<UberNet.FriendData> GetFriendList()
		{
			return FriendList;
		}

		public void OpenFacebookUI( string type, Dictionary<string, string> parms )
		{
			FacebookAndroid.showDialog( type, parms );
		}

		/// <summary>
		/// Holds the /me response, or null when it was not a dictionary.
		/// </summary>
		IDictionary MeData;
		/// <summary>
		/// MeRequestComplete is set even when the result is not a dictionary, so completion does
		/// not promise that data exists.
		/// </summary>
		void onMeData( string str, object result )
		{
			MeData = result as IDictionary;
			MeRequestComplete = true;
		}

		/// <summary>
		/// Returns null while MeData is missing or lacks the field; for example, GetMeInfo("email")
		/// is null until /me has arrived.
		/// </summary>
		public object GetMeInfo( string field )
		{
			if( MeData != null && MeData.Contains( field ) )
			{
				return MeData[ field ];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Only onMeData sets this to true.
		/// </summary>
		public bool MeRequestComplete
		{
			get;
			protected set;
		}
	}
}
