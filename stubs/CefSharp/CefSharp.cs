// Stand-in for CefSharp (the Chromium renderer, not served here): only the members CredentialForms uses, under
// CefSharp's namespaces and signatures. Its ChromiumWebBrowser is a plain WinForms control: it requests the page
// over HTTP (GET, or POST with the data given), shows the response's text, and raises FrameLoadEnd for the main
// frame, whose GetTextAsync gives that text. It runs no script, and has no certificates or context menus of its own.
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CefSharp
{
    public interface IWebBrowser { }
    public interface IBrowser { }
    public interface ISslInfo { }
    public interface IContextMenuParams { }
    public interface IRunContextMenuCallback { }
    public enum CefErrorCode { None = 0, CertCommonNameInvalid = -200, CertDateInvalid = -201, CertAuthorityInvalid = -202 }
    public enum CefMenuCommand { NotFound = -1 }
    public enum CefEventFlags { None = 0 }

    public interface IFrame
    {
        bool IsMain { get; }
        Task<string> GetTextAsync();
    }

    public interface IRequestCallback : IDisposable
    {
        bool IsDisposed { get; }
        void Continue(bool allow);
    }

    public interface IMenuModel
    {
        bool Clear();
    }

    public interface IRequestHandler
    {
        bool OnCertificateError(IWebBrowser chromiumWebBrowser, IBrowser browser, CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo, IRequestCallback callback);
    }

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);
        bool OnContextMenuCommand(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);
        void OnContextMenuDismissed(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame);
        bool RunContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
    }

    public static class Cef
    {
        public static bool IsInitialized { get; private set; }

        public static bool Initialize(WinForms.CefSettings settings)
        {
            return IsInitialized = true;
        }
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public FrameLoadEndEventArgs(IFrame frame)
        {
            Frame = frame;
        }

        public IFrame Frame { get; }
    }

    public static class WebBrowserExtensions
    {
        public static void LoadUrlWithPostData(this IWebBrowser browser, string url, byte[] postDataBytes, string contentType = null)
        {
            ((WinForms.ChromiumWebBrowser)browser).Load(url, postDataBytes, contentType);
        }
    }

    internal class Frame : IFrame
    {
        private readonly string text;

        internal Frame(string text)
        {
            this.text = text;
        }

        public bool IsMain => true;

        public Task<string> GetTextAsync() => Task.FromResult(text);
    }
}

namespace CefSharp.Handler
{
    public class RequestHandler : IRequestHandler
    {
        bool IRequestHandler.OnCertificateError(IWebBrowser chromiumWebBrowser, IBrowser browser, CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo, IRequestCallback callback)
        {
            return OnCertificateError(chromiumWebBrowser, browser, errorCode, requestUrl, sslInfo, callback);
        }

        protected virtual bool OnCertificateError(IWebBrowser chromiumWebBrowser, IBrowser browser, CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo, IRequestCallback callback)
        {
            callback.Dispose();
            return false;
        }
    }
}

namespace CefSharp.WinForms
{
    public class CefSettings
    {
    }

    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        private readonly TextBox view = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true };

        public ChromiumWebBrowser()
        {
            Controls.Add(view);
        }

        public IRequestHandler RequestHandler { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        internal void Load(string url, byte[] postData, string contentType)
        {
            Task.Run(() =>
            {
                string text;
                try
                {
                    using (var client = new WebClient())
                    {
                        if (postData == null)
                            text = client.DownloadString(url);
                        else
                        {
                            client.Headers[HttpRequestHeader.ContentType] = contentType;
                            text = Encoding.UTF8.GetString(client.UploadData(url, "POST", postData));
                        }
                    }
                }
                catch (WebException e)
                {
                    text = e.Message;
                }
                BeginInvoke((Action)(() => view.Text = text));
                FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs(new Frame(text)));
            });
        }
    }
}
