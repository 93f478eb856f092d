using System;
using Microsoft.Win32;
using Xunit;

namespace CredentialForms.Tests
{
    public class LogonTests : IClassFixture<Server>
    {
        private readonly Server server;
        private readonly SolneTroCredentialsHelper helper = new SolneTroCredentialsHelperImpl();

        public LogonTests(Server server)
        {
            this.server = server;
        }

        [Fact]
        public void GetLogonStateTakesTheServersStateAndFallsBackToThePolicyWhenUnreachable()
        {
            Common.UpdateNetworklessPolicy(true);
            var state = helper.GetLogonState(0, "connected", "ACME", "alice");
            Assert.True(state.Connected);
            Assert.Equal("Unlock your account", state.AccountUnlockText);
            Assert.Equal("Connect to the office VPN", state.VPNLoginText);
            Assert.False(state.PasswordRequired);
            Assert.True(state.AutoStartPasswordless);
            Assert.True(state.SolneTroDirectory);
            Assert.False(Common.GetNetworklessPolicy());
            Assert.Same(state, helper.GetLogonState(0, "connected", "ACME", "alice"));

            Common.UpdateNetworklessPolicy(true);
            Registry.SetValue(Server.Settings, "Url", "http://127.0.0.1:1/");
            try
            {
                state = helper.GetLogonState(0, "unreachable", null, null);
            }
            finally
            {
                Registry.SetValue(Server.Settings, "Url", server.Url);
            }
            Assert.False(state.Connected);
            Assert.True(state.AllowPasswordOnly);
            Assert.Equal("Reset Password", state.ResetPasswordText);
            Assert.True(helper.GetLogonState(0, "unreachable", null, null).Connected);
        }

        [Fact]
        public void IsMultiFactorAuthenticationRequiredFollowsTheUsersPolicy()
        {
            Assert.True(helper.IsMultiFactorAuthenticationRequired("logon", "ACME", "alice"));
            Assert.False(helper.IsMultiFactorAuthenticationRequired("logon", "ACME", "bob"));
        }

        [Fact]
        public void ShowMFADialogLogsOnThroughTheServerWhenMFAIsRequired()
        {
            var result = helper.ShowMFADialog(null, "logon", "ACME", "alice", "alice-secret");
            Assert.True(result.MFARequired);
            Assert.True(result.Success);
            Assert.Equal("alice", result.Username);

            Assert.False(helper.ShowMFADialog(null, "logon", "ACME", "alice", "wrong").Success);

            int posts = server.Requests.FindAll(r => r.StartsWith("POST")).Count;
            result = helper.ShowMFADialog(null, "logon", "ACME", "bob", "bob-secret");
            Assert.True(result.Connected);
            Assert.False(result.MFARequired);
            Assert.Equal(posts, server.Requests.FindAll(r => r.StartsWith("POST")).Count);
        }

        [Fact]
        public void UnlockAndResetOpenTheServersFlows()
        {
            helper.ShowAccountUnlockDialog(0);
            helper.ShowPasswordResetDialog(IntPtr.Zero);
            Assert.Contains(server.Requests, r => r.StartsWith("POST /app/api/logon/accountUnlock "));
            Assert.Contains(server.Requests, r => r.StartsWith("POST /app/api/logon/passwordReset "));
        }
    }
}
