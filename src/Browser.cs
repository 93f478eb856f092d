using CefSharp;
using CefSharp.WinForms;
using Newtonsoft.Json;
using SolneTro.CredentialProvider;
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace CredentialForms
{
    public class Browser : Form
    {
        private readonly string url;
        private readonly ChromiumWebBrowser browser;
        private JsonLogonResult result;

        public string Scheme { get; set; }
        public string Domain { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        public static void Initialize()
        {
            if (!Cef.IsInitialized)
                Cef.Initialize(new CefSettings());
        }

        public Browser(string url)
        {
            this.url = url;
            StartPosition = FormStartPosition.CenterScreen;
            Size = Common.CalculateDPIAwareSize(480, 640);
            BackColor = ColorTranslator.FromHtml(Common.GetBackgroundColor());
            browser = new ChromiumWebBrowser
            {
                Dock = DockStyle.Fill,
                RequestHandler = new CertificateHandler(),
                MenuHandler = new DisableMenuHandler()
            };
            browser.FrameLoadEnd += OnFrameLoadEnd;
            Controls.Add(browser);
        }

        public bool isAuthenticated()
        {
            return result != null && result.success;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            string form = "username=" + Uri.EscapeDataString(Username ?? "")
                + "&password=" + Uri.EscapeDataString(Password ?? "")
                + "&domain=" + Uri.EscapeDataString(Domain ?? "");
            Logger.Write("Opening " + url + "app/api/logon/" + Scheme);
            browser.LoadUrlWithPostData(url + "app/api/logon/" + Scheme, Encoding.UTF8.GetBytes(form), "application/x-www-form-urlencoded");
        }

        private async void OnFrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            if (!e.Frame.IsMain)
                return;
            JsonLogonResult logonResult;
            try
            {
                logonResult = JsonConvert.DeserializeObject<JsonLogonResult>(await e.Frame.GetTextAsync());
            }
            catch (JsonException)
            {
                return; // A page of the flow, not its result yet
            }
            if (logonResult == null)
                return;
            result = logonResult;
            if (!result.success)
                Logger.Write("Logon failed: " + result.errorMsg);
            BeginInvoke((Action)Close);
        }
    }
}
