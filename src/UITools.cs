using UnityEngine;

/// <summary>
/// Static methods that use our 2d UI system
/// </summary>
public static class UITools
{
	/// <summary>
	/// Returns an "Xd Yh Zm Ws" string based on the number of seconds that are input
	/// Doesnt' do months or year since it gets ambiguous when you consider leap years
	/// </summary>
	public static string GetTimeLeftString( int dt )
	{
		// The added second rounds the countdown up, so 3599 reads as 1 hour rather than 59 minutes
		// 59 seconds. There is no guard against negative input here.
		dt++;
		// Units are peeled off largest first, and each remainder feeds the next unit.
		int days = dt / 86400;                  dt -= ( days * 86400 ); // how many full days are encoded here
		int hours = dt / ( 60 * 60 );           dt -= ( hours * 60 * 60 ); // how man full hours are encoed here
		int minutes = dt / 60;                  dt -= minutes * 60;
		int seconds = dt;

		string text = string.Empty;

		if( days > 0 )
		{
			text += days + Localization.instance.Get( "DayShortString" );
			if( hours > 0 )
			{
				text += " " + hours + Localization.instance.Get( "HourShortString" );
			}

			if( minutes > 0 )
			{
				text += " " + minutes + Localization.instance.Get( "MinuteShortString" );
			}
		}
		else if( hours > 0 )
		{
			text += hours + Localization.instance.Get( "HourShortString" );

			if( minutes > 0 )
			{
				text += " " + minutes + Localization.instance.Get( "MinuteShortString" );
			}
		}
		else if( minutes > 0 )
		{
			text += minutes + Localization.instance.Get( "MinuteShortString" );

			// This is always true, so seconds are always appended, even when they are zero: 60
			// gives "1m 1s" and 59 gives "1m 0s".
			if( seconds >= 0 )
			{
				text += " " + seconds + Localization.instance.Get( "SecondShortString" );
			}
		}
		else
		{
			text += seconds + Localization.instance.Get( "SecondShortString" );
		}

		return text;
	}

	/// <summary>
	/// Returns one unit with a tenths digit, or an empty string for a negative input.
	/// </summary>
	public static string GetTimeLeftShortString( int dt )
	{
		if( dt < 0 )
		{
			return string.Empty;
		}

		dt++;
		int days = dt / 86400;                  dt -= ( days * 86400 ); // how many full days are encoded here
		int hours = dt / ( 60 * 60 );           dt -= ( hours * 60 * 60 ); // how man full hours are encoed here
		int minutes = dt / 60;                  dt -= minutes * 60;
		int seconds = dt;

		string text = string.Empty;

		if( days > 0 )
		{
			// The tenths digit truncates hours over 24: 129599 becomes 129600, which is 1 day 12
			// hours, giving "1.5" plus the day suffix. An exact day shows no decimal.
			text = days + ( ( ( hours > 0 ) && ( hours < 24 ) ) ? "." + ( ( int ) ( ( hours * 10 ) / ( 24f ) ) ) : string.Empty ) + Localization.instance.Get( "DayShortString" );
		}
		else if( hours > 0 )
		{
			// 5399 becomes 5400, which is 1 hour 30 minutes, giving "1.5" plus the hour suffix.
			text = hours + ( ( ( minutes > 0 ) && ( minutes < 60 ) ) ? "." + ( ( int ) ( ( minutes * 10 ) / ( 60f ) ) ) : string.Empty ) + Localization.instance.Get( "HourShortString" );
		}
		else if( minutes > 0 )
		{
			text = minutes + ( ( ( seconds > 0 ) && ( seconds < 60 ) ) ? "." + ( ( int ) ( ( seconds * 10 ) / ( 60f ) ) ) : string.Empty ) + Localization.instance.Get( "MinuteShortString" );
		}
		else
		{
			text = seconds + Localization.instance.Get( "SecondShortString" );
		}

		return text;
	}

	/// <summary>
	/// Always shows the top unit and the one below it, even when the lower one is zero: 3599 gives
	/// "1h 0m".
	/// </summary>
	public static string GetTimeLeftTwoUnitString( int dt )
	{
		if( dt < 0 )
		{
			return string.Empty;
		}

		dt++;
		int days = dt / 86400;
		dt -= ( days * 86400 ); // how many full days are encoded here
		int hours = dt / ( 60 * 60 ); dt -= ( hours * 60 * 60 ); // how man full hours are encoed here
		int minutes = dt / 60;
		dt -= minutes * 60;
		int seconds = dt;

		string text = string.Empty;

		if( days > 0 )
		{
			text = days + Localization.instance.Get( "DayShortString" ) + " " + hours + Localization.instance.Get( "HourShortString" );
		}
		else if( hours > 0 )
		{
			text = hours + Localization.instance.Get( "HourShortString" ) + " " + minutes + Localization.instance.Get( "MinuteShortString" );
		}
		else if( minutes > 0 )
		{
			text = minutes + Localization.instance.Get( "MinuteShortString" ) + " " + seconds + Localization.instance.Get( "SecondShortString" );
		}
		else
		{
			text = seconds + Localization.instance.Get( "SecondShortString" );
		}

		return text;
	}

	/// <summary>
	/// Shows only the largest nonzero unit, truncated: 5399 gives "1h".
	/// </summary>
	public static string GetTimeLeftOneUnitString( int dt )
	{
		if( dt < 0 )
		{
			return string.Empty;
		}

		dt++;
		int days = dt / 86400;
		dt -= ( days * 86400 ); // how many full days are encoded here
		int hours = dt / ( 60 * 60 ); dt -= ( hours * 60 * 60 ); // how man full hours are encoed here
		int minutes = dt / 60;
		dt -= minutes * 60;
		int seconds = dt;

		string text = string.Empty;

		if( days > 0 )
		{
			text = days + Localization.instance.Get( "DayShortString" );
		}
		else if( hours > 0 )
		{
			text = hours + Localization.instance.Get( "HourShortString" );
		}
		else if( minutes > 0 )
		{
			text = minutes + Localization.instance.Get( "MinuteShortString" );
		}
		else
		{
			text = seconds + Localization.instance.Get( "SecondShortString" );
		}

		return text;
	}
}
