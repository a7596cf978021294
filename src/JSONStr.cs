/*
 * Collects key=value pairs in the order added and joins them with & into a POST body, leaving
 * values unescaped.
 */
using System.Collections.Generic;

namespace SimpleJSON
{
	//POST参数串 k=v&k=v (值由调用者转义)
	public class JSONStr
	{
		private List<string> pars = new List<string>();

		public void Add(string key, string value)
		{
			pars.Add(key + "=" + value);
		}

		public string ToUrlPar()
		{
			return string.Join("&", pars);
		}
	}
}
