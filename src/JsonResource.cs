namespace CredentialForms
{
    /// <summary>
    /// Type of the principal field in an authentication result.
    /// </summary>
    class JsonResource
    {
        public long id;
        public string name;
        public bool system;
    }
}
