using UnityEngine;

using UberLogger;

using Card;

namespace Twitter
{
	/// <summary>
	/// Twitter settings for this particular game
	/// </summary>
	public class TwitterSettings
	{
		// BEGIN MANUAL MAINTENANCE
		public static readonly string key = "YOUR_TWITTER_CONSUMER_KEY";
		/// <summary>
		/// These values are kept by hand between the maintenance markers.
		/// </summary>
		public static readonly string cs = "YOUR_TWITTER_CONSUMER_SECRET";
		// END MANUAL MAINTENANCE
	}
}
