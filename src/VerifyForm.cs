using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace CredentialForms
{
    public class VerifyForm : Form
    {
        private readonly Label label;

        public Action<Form> Operation { get; set; }

        public VerifyForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            TopMost = true;
            Size = Common.CalculateDPIAwareSize(320, 160);
            BackColor = ColorTranslator.FromHtml(Common.GetBackgroundColor());
            ForeColor = ColorTranslator.FromHtml(Common.GetForegroundColor());
            label = new Label { Dock = DockStyle.Bottom, Height = Height / 3, TextAlign = ContentAlignment.MiddleCenter };
            Controls.Add(label);
            Controls.Add(new PictureBox
            {
                Dock = DockStyle.Fill,
                SizeMode = PictureBoxSizeMode.Zoom,
                Image = Common.GetBrandImage() ?? Common.GetDefaultImage()
            });
        }

        public void SetText(string text)
        {
            if (InvokeRequired)
                BeginInvoke((Action)(() => label.Text = text));
            else
                label.Text = text;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            new Thread(() =>
            {
                var watch = Stopwatch.StartNew();
                try
                {
                    Operation?.Invoke(this);
                }
                catch (Exception ex)
                {
                    SolneTro.CredentialProvider.Logger.Write(ex.ToString());
                }
                int remaining = Common.GetUIDelay() - (int)watch.ElapsedMilliseconds;
                if (remaining > 0)
                    Thread.Sleep(remaining);
                BeginInvoke((Action)Close);
            }) { IsBackground = true }.Start();
        }
    }
}
