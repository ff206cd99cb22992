using System;

namespace JalveVex.Framework.Licensing
{
	public class LicensingUtilities
	{
		/// <summary>
		/// The registration key as it is shown, from the key as it is stored.
		/// </summary>
		public static string DecodeLicenseKey(string key)
		{
			return key.Trim();
		}

		/// <summary>
		/// The licence that the key gives. No key is known to this build, so none checks and the
		/// licence stays as it was: a trial.
		/// </summary>
		public static JalveVexLicense CheckRegKey(JalveVexLicense license, string regKey)
		{
			if (license == null)
			{
				return new JalveVexLicense(true, String.Empty);
			}
			return license;
		}
	}
}
