namespace Codice.CM.Common
{
    /// <summary>
    /// Reads the add-in's own strings, which OfficeFrontendTranslations holds.
    /// </summary>
    public static class Localization
    {
        public static string GetString(string key)
        {
            return OfficeFrontend.OfficeFrontendTranslations.ResourceManager.GetString(
                key, OfficeFrontend.OfficeFrontendTranslations.Culture);
        }

        /// <summary>
        /// A system error message made ready to stand inside another message: without the white
        /// space around it and its closing period.
        /// </summary>
        public static string GetCorrectExceptionMessage(string message)
        {
            return message.Trim().TrimEnd('.');
        }
    }
}
