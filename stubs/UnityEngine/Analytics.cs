// Stand-in for Unity Analytics (UnityEngine.Analytics.Analytics.CustomEvent): nothing is sent anywhere;
// each event is written as one line to standard output, "Analytics: name {key=value, ...}".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult
	{
		Ok,
		NotInitialized,
		AnalyticsDisabled,
		TooManyItems,
		SizeLimitReached,
		TooManyRequests,
		InvalidData,
		UnsupportedPlatform
	}

	public static class Analytics
	{
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("Analytics: ").Append(customEventName).Append(" {");
			if (eventData != null)
			{
				bool first = true;
				foreach (KeyValuePair<string, object> kv in eventData)
				{
					if (!first)
						sb.Append(", ");
					first = false;
					sb.Append(kv.Key).Append('=').Append(Convert.ToString(kv.Value, CultureInfo.InvariantCulture));
				}
			}
			sb.Append('}');
			Console.WriteLine(sb.ToString());
			return AnalyticsResult.Ok;
		}
	}
}
