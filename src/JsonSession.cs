namespace CredentialForms
{
    /// <summary>
    /// Json.NET sets the private fields through the public properties, matching id and csrfToken
    /// case-insensitively.
    /// </summary>
    class JsonSession
    {
        private string id;
        private string csrfToken;
        public string ID
        {
            get
            {
                return id;
            }

            set
            {
                id = value;
            }
        }

        public string CsrfToken
        {
            get
            {
                return csrfToken;
            }

            set
            {
                csrfToken = value;
            }
        }
    }
}
