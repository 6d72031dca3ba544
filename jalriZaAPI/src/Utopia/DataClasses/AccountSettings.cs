/*
 * Account-level settings as JSON: a name, usage totals and a list of email settings, with a
 * nullable active email setting id that may be left unset.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace jalriZa.API.Utopia.DataClasses
{
	public class AccountSettings
	{
		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("accountUsage")]
		public AccountUsage AccountUsage { get; set; }

		[JsonProperty("activeEmailSettingID")]
		public int? ActiveEmailSettingID { get; set; }

		[JsonProperty("emailSettings")]
		public List<EmailSetting> EmailSettings { get; set; }

		[JsonProperty("overrideUserEmailSettings")]
		public bool OverrideUserEmailSettings { get; set; }
	}
}
