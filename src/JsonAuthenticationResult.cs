namespace CredentialForms
{
    /// <summary>
    /// Json.NET fills these public fields from matching JSON keys.
    /// </summary>
    class JsonAuthenticationResult
    {
        public string bannerMsg;
        public string errorMsg;
        public bool showLocales;
        public bool success;
        public string version;
        public JsonResource principal;
    }
}
