namespace I2.Loc
{
	/// <summary>
	/// This class contains the translation for all Keys on the different languages
	/// using this class ensured the Keys are always spelled correctly and nonexistent keys are marked as compilation errors
	/// This is a centralized class where all scripts can request localize terms
	/// </summary>
	public static class ScriptLocalization
	{
		/// <summary>
		/// Table:share Term:"(share) Title"; 
		///     English = "Hot Pie : Christmas Match 3"
		/// </summary>
		public static string _share__Title
		{
			// Each read calls GetTranslation again, so the text follows the current language.
			// Cache it and it will stay in the old language after a switch.
			get { return LocalizationManager.GetTranslation("(share) Title", true, 0, true, false, null, null); }
		}

		/// <summary>
		/// Table:share Term:"(share) Description"; 
		///     English = "Hot Pie : Christmas Match 3 is a new showstopper of amazing candy-matching mania. Create fantastic combinations and make your world full of sparkles! Fast and furious. Enjoy the holidays with..."
		/// </summary>
		public static string _share__Description
		{
			get { return LocalizationManager.GetTranslation("(share) Description", true, 0, true, false, null, null); }
		}

		/// <summary>
		/// Table:privacy Term:"(privacy) FetchingSettings"; 
		///     English = "fetching..."
		/// </summary>
		public static string _privacy__FetchingSettings
		{
			// The privacy terms below follow the same rule. Each getter is bound to one exact term
			// name in the privacy table, so a renamed term needs the same change here.
			get { return LocalizationManager.GetTranslation("(privacy) FetchingSettings", true, 0, true, false, null, null); }
		}

		/// <summary>
		/// Table:privacy Term:"(privacy) Enabled"; 
		///     English = "Enabled"
		/// </summary>
		public static string _privacy__Enabled
		{
			get { return LocalizationManager.GetTranslation("(privacy) Enabled", true, 0, true, false, null, null); }
		}

		/// <summary>
		/// Table:privacy Term:"(privacy) Disabled"; 
		///     English = "Disabled"
		/// </summary>
		public static string _privacy__Disabled
		{
			get { return LocalizationManager.GetTranslation("(privacy) Disabled", true, 0, true, false, null, null); }
		}

		/// <summary>
		/// Table:privacy Term:"(privacy) Restart"; 
		///     English = "Restart the application to apply changes."
		/// </summary>
		public static string _privacy__Restart
		{
			get { return LocalizationManager.GetTranslation("(privacy) Restart", true, 0, true, false, null, null); }
		}

		/// <summary>
		/// Table:privacy Term:"(privacy) ChangeSystem"; 
		///     English = "Please, change settings in your phone"
		/// </summary>
		public static string _privacy__ChangeSystem
		{
			get { return LocalizationManager.GetTranslation("(privacy) ChangeSystem", true, 0, true, false, null, null); }
		}
	}
}
