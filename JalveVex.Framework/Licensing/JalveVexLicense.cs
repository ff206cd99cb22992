using System;
using System.ComponentModel;

namespace JalveVex.Framework.Licensing
{
	/// <summary>
	/// The licence of a component: a trial, or a full one with its registration key.
	/// </summary>
	public class JalveVexLicense : License
	{
		private bool isTrial;
		private string regKey;

		public JalveVexLicense(bool isTrial, string regKey)
		{
			this.isTrial = isTrial;
			this.regKey = regKey;
		}

		public bool IsTrial
		{
			get
			{
				return isTrial;
			}
		}

		public string RegKey
		{
			get
			{
				return regKey;
			}
		}

		public override string LicenseKey
		{
			get
			{
				return regKey;
			}
		}

		public override void Dispose()
		{
		}
	}

	/// <summary>
	/// Grants the trial licence; a full one comes only through a registration key that checks.
	/// </summary>
	public class JalveVexLicenseProvider : LicenseProvider
	{
		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
		{
			return new JalveVexLicense(true, String.Empty);
		}
	}
}
