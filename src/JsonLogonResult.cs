namespace CredentialForms
{
    /// <summary>
    /// A logon result adds the session to the authentication fields.
    /// </summary>
    class JsonLogonResult : JsonAuthenticationResult
    {
        public JsonSession session;
    }
}
