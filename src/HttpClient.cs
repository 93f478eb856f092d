using CredentialForms;
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace SolneTro.CredentialProvider
{
    public static class HttpClient
    {
        public static string ReadString(string url)
        {
            int attempts = Common.GetNetworkRetryAttempts();
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    var request = WebRequest.Create(url);
                    request.Timeout = Common.GetNetworkTimeout();
                    using (var response = request.GetResponse())
                    using (var reader = new StreamReader(response.GetResponseStream()))
                        return reader.ReadToEnd();
                }
                catch (Exception e) when (attempt < attempts)
                {
                    Logger.Write(string.Format("Request {0} failed ({1}), attempt {2} of {3}", url, e.Message, attempt, attempts));
                    Thread.Sleep(Common.GetNetworkRetryPeriod());
                }
            }
        }
    }
}
