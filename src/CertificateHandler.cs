using CefSharp;
using CefSharp.Handler;
using System.Threading.Tasks;

namespace CredentialForms
{
    /// <summary>
    /// Rejects every certificate error so pages with an invalid certificate never load.
    /// </summary>
    internal class CertificateHandler : RequestHandler
    {
        protected override bool OnCertificateError(IWebBrowser chromiumWebBrowser, IBrowser browser, CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo, IRequestCallback callback)
        {
            // Returning true takes ownership of the callback; it is answered and disposed off the
            // calling thread, so check IsDisposed first.
            Task.Run(() => {
                if (!callback.IsDisposed)
                {
                    using (callback)
                    {
                        callback.Continue(false);
                    }
                }
            });
            return true;
        }
    }
}
