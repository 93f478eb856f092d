namespace CredentialForms
{
    class CredentialProviderStatus : ResourceStatus<CredentialProviderResource>
    {
    }

    class CredentialProviderResource
    {
        public string cachedPasswordText;
        public string resetText;
        public string unlockText;
        public string loginText;
        public bool providePassword;
        public bool autoStartPasswordless;
        public bool allowPasswordOnly;
        public bool solneTroDirectory;
    }
}
