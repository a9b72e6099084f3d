/*
 * Formats durations given in whole seconds as text, and maps month numbers to localized names.
 * Each time method splits the value into days or hours, minutes and seconds with floor division
 * and remainders. Each returns a fixed string for negative input and differs from the others only
 * in which parts it prints.
 */
using LanviMex.Utils;
using System;

public class FormatUtils {
	
	/// <summary>
	/// Clock style with zero padding: 3725 gives 01:02:05 and 125 gives 02:05. The hours field
	/// appears only when it is nonzero and is not capped at 24.
	/// </summary>
	public static string TimeDigital(long time) {
        
		var seconds = (double)time;
		
		const int secondsInHour = 60 * 60;
		const int secondsInMinute = 60;
		
		var hours = Math.Floor(seconds/secondsInHour);
		seconds %= secondsInHour;
		
		var minutes = Math.Floor(seconds/secondsInMinute);
		seconds %= secondsInMinute;
		
		var hoursStr = hours < 10 ? "0" + hours : "" + hours;
		var minutesStr = minutes < 10 ? "0" + minutes : "" + minutes;
		var secondsStr = seconds < 10 ? "0" + seconds : "" + seconds;
		
		// Negative durations print as 00:00 rather than as negative parts.
		if (time < 0)
			return "00:00";
		
		if (hours > 0)
			return hoursStr + ":" + minutesStr + ":" + secondsStr;
		else
			return minutesStr + ":" + secondsStr;
	}
	
	/// <summary>
	/// Lists every nonzero part: 90061 gives "1d, 1h, 1m, 1s" and 3600 gives "1h". Zero gives an
	/// empty string.
	/// </summary>
	public static string TimeFull(long time) {

        var seconds = (double)time;
		
		const int secondsInDay = 60 * 60 * 24;
		const int secondsInHour = 60 * 60;
		const int secondsInMinute = 60;
		
		var days = Math.Floor(seconds/secondsInDay);
		seconds %= secondsInDay;
		
		var hours = Math.Floor(seconds/secondsInHour);
		seconds %= secondsInHour;
		
		var minutes = Math.Floor(seconds/secondsInMinute);
		seconds %= secondsInMinute;
		
		if (time < 0)
			return "0s";
		
		var timeString = "";
		if (days > 0) {
			timeString += "" + days + "d";
		}
		
		if (hours > 0) {
			if (timeString.Length > 0)
				timeString += ", ";
			timeString += "" + hours + "h";
		}
		
		if (minutes > 0) {
			if (timeString.Length > 0)
				timeString += ", ";
			timeString += "" + minutes + "m";
		}
		
		if (seconds > 0) {
			if (timeString.Length > 0)
				timeString += ", ";
			timeString += "" + seconds + "s";
		}
		
		return timeString;

	}
	
	/// <summary>
	/// Works like TimeFull but stops after maxSigFigs nonzero parts, counted with sigFigs. With the
	/// default of 2, 90061 gives "1d, 1h", and 86461 gives "1d, 1m" because the zero hours part is
	/// skipped and not counted.
	/// </summary>
	public static string TimeConcise(long time, int maxSigFigs = 2) {

        var seconds = (double)time;
		
		const int secondsInDay = 60 * 60 * 24;
		const int secondsInHour = 60 * 60;
		const int secondsInMinute = 60;
		
		var days = Math.Floor(seconds/secondsInDay);
		seconds %= secondsInDay;
		
		var hours = Math.Floor(seconds/secondsInHour);
		seconds %= secondsInHour;
		
		var minutes = Math.Floor(seconds/secondsInMinute);
		seconds %= secondsInMinute;
		
		if (time < 0)
			return "0s";
		
		var timeString = "";
		
		int sigFigs = 1;
		
		if (days > 0) {
			timeString += "" + days + "d";
			if (sigFigs++ >= maxSigFigs)
				return timeString;
		}
		
		if (hours > 0) {
			// sigFigs above 1 means a part has already been written, so a separator is needed.
			if (sigFigs > 1)
				timeString += ", ";
			timeString += "" + hours + "h";
			if (sigFigs++ >= maxSigFigs)
				return timeString;
		}
		
		if (minutes > 0) {
			if (sigFigs > 1)
				timeString += ", ";
			timeString += "" + minutes + "m";
			if (sigFigs++ >= maxSigFigs)
				return timeString;
		}
		
		if (seconds > 0) {
			if (sigFigs > 1)
				timeString += ", ";
			timeString += "" + seconds + "s";
			if (sigFigs++ >= maxSigFigs)
				return timeString;
		}
		
		return timeString;
	}
	
	/// <summary>
	/// Shows only the largest nonzero unit, truncated: 7199 gives "1h", and anything under 60
	/// seconds gives "under 1m".
	/// </summary>
	public static string TimeBallpark(long time) {
        
		var seconds = (double)time;
		
		const int secondsInDay = 60 * 60 * 24;
		const int secondsInHour = 60 * 60;
		const int secondsInMinute = 60;
		
		var days = Math.Floor(seconds/secondsInDay);
		seconds %= secondsInDay;
		
		var hours = Math.Floor(seconds/secondsInHour);
		seconds %= secondsInHour;
		
		var minutes = Math.Floor(seconds/secondsInMinute);
		seconds %= secondsInMinute;
		
		if (time < 0)
			return "0s";
		
		if (days > 0)
			return "" + days + "d";
		else if (hours > 0)
			return "" + hours + "h";
		else if (minutes > 0)
			return "" + minutes + "m";
		
		return "under 1m";
	}
	
	/// <summary>
	/// Month numbers 1 to 12 map to localized names. Any other value returns an empty string.
	/// </summary>
	public static string MonthName(int month) {
		switch (month) {
			case 1 : return "January".LocalizeUI();
			case 2 : return "February".LocalizeUI();
			case 3 : return "March".LocalizeUI();
			case 4 : return "April".LocalizeUI();
			case 5 : return "May".LocalizeUI();
			case 6 : return "June".LocalizeUI();
			case 7 : return "July".LocalizeUI();
			case 8 : return "August".LocalizeUI();
			case 9 : return "September".LocalizeUI();
			case 10 : return "October".LocalizeUI();
			case 11 : return "November".LocalizeUI();
			case 12 : return "December".LocalizeUI();
		}
		
		return "";
	}
}
