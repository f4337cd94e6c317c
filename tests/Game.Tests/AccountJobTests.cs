/*
 * Each test starts a player on a named device, drives the game through clicks, key presses and
 * typing, and advances frames until a condition holds. It then checks the result on both sides:
 * the client's state (UberNet, PlayerPrefs, panels, currency) and the server's view, fetched by
 * plain HTTP calls made outside the client. The session ticket in PlayerPrefs is the shared link,
 * since the server queries use it to act as the same player. Boot must come first in each test,
 * and OpenLogin or OpenRegister must run before typing into their fields, because each step waits
 * for the controls the next one needs.
 */
using System;
using System.Net.Http;
using System.Text;
using UnityEngine;
using Xunit;

// Account and session jobs, each from the start's input down to its result.
public class AccountJobTests : IDisposable
{
    // Process-wide flags these jobs set; a new process starts without them.
    public void Dispose()
    {
        // xUnit makes a new instance for every test and calls Dispose after it, so flags that one
        // test sets do not carry into the next.
        UberNet.LoginForAccountTransfer = false;
        PlayerManager.DoNotCopyBase = false;
        // The chained assignment sets IsIdling to false first and then gives that same false to
        // bForceIdle.
        IdleMonitor.bForceIdle = IdleMonitor.IsIdling = false;
    }

    /// <summary>
    /// One client is shared by every Server call for the whole test class.
    /// </summary>
    static readonly HttpClient http = new HttpClient();

    // What another device or the server's own view answers: a plain request to the game server.
    static string Server(string path, string body = null, string ticket = null)
    {
        // The request is a GET when there is no body and a POST when there is one, sent to the
        // server base URL plus the given path.
        var req = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, Servers.GameServerUrl + path);
        if (body != null) req.Content = new StringContent(body, Encoding.UTF8, "application/json");
        if (ticket != null) req.Headers.Add("x-authorization", ticket);
        // Send and Result block until the reply arrives. A non-success status does not throw here,
        // so error replies come back as text that tests can match, such as "ErrorCode".
        return http.Send(req).Content.ReadAsStringAsync().Result;
    }

    /// <summary>
    /// This is the ticket the client stores after login, so server queries made with it see this
    /// player's account.
    /// </summary>
    static string Ticket { get { return PlayerPrefs.GetString("ticket_live"); } }
    /// <summary>
    /// The prefix is followed by the first eight hex digits of a new GUID. For example, "Ann"
    /// becomes an eleven-character name such as "Ann3f9a0c1b", so names differ on every run against
    /// the same server.
    /// </summary>
    static string Unique(string prefix) { return prefix + Guid.NewGuid().ToString("N").Substring(0, 8); }
    /// <summary>
    /// The login UI is reached through the Player's panel references rather than found by its own
    /// name.
    /// </summary>
    static LoginUI Login { get { return GameObject.Find("Player").GetComponent<UIPanelReferences>().LoginPanel.GetComponent<InGameLoginUI>(); } }

    static PlayerManager Boot(string device)
    {
        // Disposing a throwaway instance clears the static flags at every boot, which matters in
        // tests that boot two devices in one run.
        new AccountJobTests().Dispose();
        Servers.Fresh(device);
        Servers.NewProcess();
        // An empty stored ticket makes the boot log in by device rather than try an old ticket.
        PlayerPrefs.SetString("ticket_live", "");
        return Servers.Boot();
    }

    static void Run(string command, Func<bool> done)
    {
        // The command runs, and then one frame of 0.05 s lets it take effect before polling
        // starts. If polling times out, the failure message holds the command and the full log.
        Scenes.Run(command);
        Engine.Frame(0.05f);
        Assert.True(Servers.RunUntil(done), command + "\n" + Servers.LogText);
    }

    // Options → Change user: the login panel opens in its default mode.
    static void OpenLogin()
    {
        Run("click ButtonOptions", () => GameObject.Find("ButtonChangeUser") != null);
        Run("click ButtonChangeUser", () => GameObject.Find("InputDisplayName") != null);
    }

    static void Type(string field, string text)
    {
        // Forty backspaces come first to clear whatever the field holds, up to 40 characters, so
        // the text replaces it instead of being appended.
        Commands.Run("type " + field + " " + new string('\b', 40) + text);
    }

    [Fact]
    public void AutomaticSignInLogsInByDeviceAndConnectsChat()
    {
        Boot("autologin");
        Assert.True(UberNet.IsLoggedIn);
        Assert.NotEqual("", Ticket);
        // The server's user info for the client's ticket must name the same UberId that the client
        // reports.
        Assert.Contains("\"UberIdString\":\"" + UberNet.GetUberId() + "\"", Server("/GC/UserInfo?ticket=" + Ticket));
        Assert.True(UberNet.HasSession);
        Assert.False(UberNet.HasDisplayName);
        // Chat connects after login, so this step waits for it instead of asserting at once.
        Assert.True(Servers.RunUntil(() => UberNet.newxmpp.IsReady), Servers.LogText);
    }

    [Fact]
    public void RejectedStoredTicketFallsBackToDeviceLogin()
    {
        Servers.Fresh("stale-ticket");
        Servers.NewProcess();
        // A ticket the server will refuse is stored before boot. After boot, the ticket must have
        // been replaced through device login.
        PlayerPrefs.SetString("ticket_live", "stale");
        Servers.Boot();
        Assert.True(UberNet.IsLoggedIn);
        Assert.NotEqual("stale", Ticket);
    }

    [Fact]
    public void EscapeOpensExitPanelAndExitQuits()
    {
        Boot("exit");
        GameObject exit = GameObject.Find("Player").GetComponent<UIPanelReferences>().ExitPanel;
        // The first load may show the league panel; while it is open Escape does not offer to exit.
        if (GameObject.Find("LeaguePanel") != null)
            Run("click LeaguePanel/ButtonClose", () => GameObject.Find("LeaguePanel") == null);
        Run("key Escape", () => exit.activeSelf);
        Run("click ButtonExitCancel", () => !exit.activeSelf);
        Assert.False(Engine.QuitRequested);

        // With another panel open, Escape leaves the exit panel closed.
        Run("click ButtonOptions", () => GameObject.Find("ButtonChangeUser") != null);
        Commands.Run("key Escape");
        // The condition never holds, so this only runs 0.3 s of frames to give Escape a chance to
        // act. Its result is ignored on purpose.
        Servers.RunUntil(() => false, 0.3f);
        Assert.False(exit.activeSelf);
        Run("click OptionsPanel/ButtonClose", () => GameObject.Find("ButtonChangeUser") == null);

        Run("key Escape", () => exit.activeSelf);
        Run("click ButtonExit", () => Engine.QuitRequested);
    }

    [Fact]
    public void DisplayNameSetFromTheLoginPanel()
    {
        Boot("name-set");
        string name = Unique("Ann");
        OpenLogin();
        // The field shows the default name: typing replaces it.
        Commands.Run("type InputDisplayName " + name);
        Run("click ButtonDisplayNameSet", () => UberNet.DisplayName == name);
        Assert.Contains("\"DisplayName\":\"" + name + "\"", Server("/GC/UserInfo?ticket=" + Ticket));
    }

    [Fact]
    public void TakenNameIsRefusedBySetAndSuffixedByJustPlay()
    {
        string name = Unique("Bob");
        Boot("name-owner");
        OpenLogin();
        Type("InputDisplayName", name);
        Run("click ButtonDisplayNameSet", () => UberNet.DisplayName == name);

        Boot("name-clash");
        OpenLogin();
        Type("InputDisplayName", name);
        // A second device asking for the same name gets the "DisplayNameConflict" status key, and
        // no name is set.
        Run("click ButtonDisplayNameSet", () => Login.LblNameStatus.text == "DisplayNameConflict");
        Assert.False(UberNet.HasDisplayName);
        Type("InputDisplayName", name);
        // Just Play with a taken name still ends with a name. The two asserts below check that it
        // starts with the asked name but differs from it.
        Run("click ButtonJustPlay", () => UberNet.HasDisplayName && !Login.gameObject.activeSelf);
        Assert.StartsWith(name, UberNet.DisplayName);
        Assert.NotEqual(name, UberNet.DisplayName);
    }

    static void OpenRegister()
    {
        OpenLogin();
        Run("click UberNetButton", () => GameObject.Find("InputEmail") != null);
    }

    [Fact]
    public void RegisterTheGuestAccountFromTheLoginPanel()
    {
        Boot("register");
        string id = UberNet.GetUberId();
        string name = Unique("reg");
        OpenRegister();
        Type("InputName", name);
        Type("InputPassword", "secret1");
        Type("InputRepeatPassword", "secret1");
        Type("InputEmail", name + "@example.com");
        Run("click ButtonRegister", () => UberNet.UberName == name && !Login.gameObject.activeSelf);
        // The UberId is unchanged, so registering turned the guest account into the named one
        // instead of making a new account.
        Assert.Equal(id, UberNet.GetUberId());
        Assert.True(UberNet.HasPersistentLogin && UberNet.HasDisplayName);
        // Logging in directly on the server with the new name and password must return a session
        // ticket.
        Assert.Contains("SessionTicket", Server("/GC/Authenticate", "{\"UberName\":\"" + name + "\",\"Password\":\"secret1\"}"));
    }

    [Fact]
    public void RegistrationFieldsAreCheckedServerErrorsShownAndResetOpensTheBrowser()
    {
        string taken = Unique("tkn");
        // Registering the name directly on the server first makes the client's attempt with it
        // fail on the server side.
        Server("/GameClient/RegisterUser", "{\"UserName\":\"" + taken + "\",\"Password\":\"secret1\",\"ConfirmPassword\":\"secret1\",\"Email\":\"a@b.cd\"}");
        Boot("register-check");
        OpenRegister();
        UIButton register = Login.ButtonRegister;
        Type("InputName", "bad name");
        // Validation runs as each field is typed, so the status label is checked with no frame in
        // between. Every later check relies on the earlier fields already being valid.
        Assert.Equal("RegisterInvalidUsername", Login.LblStatus.text);
        Type("InputName", "ab");
        Assert.Equal("RegisterUsernameMinLength", Login.LblStatus.text);
        Type("InputName", taken);
        Type("InputPassword", "12345");
        Assert.Equal("RegisterPasswordMinLength", Login.LblStatus.text);
        Type("InputPassword", "secret1");
        Type("InputRepeatPassword", "secret2");
        Assert.Equal("RegisterPasswordMatch", Login.LblStatus.text);
        Type("InputRepeatPassword", "secret1");
        Type("InputEmail", "nobody");
        Assert.Equal("RegisterEmailInvalid", Login.LblStatus.text);
        // The register button stays disabled while any field is invalid. It is enabled for the
        // email in both mixed case and lower case.
        Assert.False(register.isEnabled);
        Type("InputEmail", "Me@Example.com");
        Assert.True(register.isEnabled);
        Type("InputEmail", "me@example.com");
        Assert.True(register.isEnabled);
        // The server's refusal of the taken name shows as the status key "RegisterError1001", and
        // the client keeps no account name.
        Run("click ButtonRegister", () => Login.LblStatus.text == "RegisterError1001");
        Assert.Equal("", UberNet.UberName);

        Run("click TabLogin", () => GameObject.Find("ButtonResetPassword") != null);
        Scenes.Run("click ButtonResetPassword");
        // No frame wait is needed here: the asserted log line shows the recovery page the click
        // asked to open.
        Assert.Contains("Application.OpenURL: " + Servers.GameServerUrl + "/User/RecoverAccountDialog?TitleId=5", Servers.LogText);
    }

    static string NewAccount(string name)
    {
        string reply = Server("/GameClient/RegisterUser", "{\"UserName\":\"" + name + "\",\"Password\":\"secret1\",\"ConfirmPassword\":\"secret1\",\"Email\":\"a@b.cd\"}");
        // The regex pulls the UberId out of the registration reply. With no match, Groups[1].Value
        // is an empty string.
        return System.Text.RegularExpressions.Regex.Match(reply, "\"UberId\":\"(\\w+)\"").Groups[1].Value;
    }

    static void LogInAs(string name, Func<bool> done)
    {
        // The login tab is selected first, because the login button only exists in that mode.
        Run("click TabLogin", () => GameObject.Find("ButtonLogIn") != null);
        Type("InputName", name);
        Type("InputPassword", "secret1");
        Run("click ButtonLogIn", done);
    }

    [Fact]
    public void LogInByNameMovesTheGuestBaseToTheAccountThenSwitchUser()
    {
        string name = Unique("acct"), other = Unique("othr");
        string account = NewAccount(name), otherId = NewAccount(other);
        Boot("name-login");
        string guestTicket = Ticket;
        OpenRegister();
        // The login counts as done only when the client's id is the account's, the login panel is
        // closed and no blocking dialog remains.
        LogInAs(name, () => UberNet.GetUberId() == account && !Login.gameObject.activeSelf && !PanelBlockingDialog.IsOpen());
        Assert.Equal(name, UberNet.UberName);
        // The account the guest logged into now holds a base on the server.
        Assert.Contains("BuildingInstances", Server("/GameClient/UserCustomData", null, Ticket));
        // The guest's account is left with a pointer to the account it moved to.
        Assert.Matches("\"NextAccountId\": ?\"" + account + "\"", Server("/GameClient/UserCustomData", null, guestTicket));

        // Switch user (once the login has closed the options under it): a named account goes straight to the login mode.
        Assert.True(Servers.RunUntil(() => GameObject.Find("OptionsPanel") == null), Servers.LogText);
        OpenLogin();
        Run("click UberNetButton", () => GameObject.Find("ButtonLogIn") != null);
        LogInAs(other, () => UberNet.GetUberId() == otherId && !Login.gameObject.activeSelf && !PanelBlockingDialog.IsOpen());
        Assert.True(UberNet.HasSession);
    }

    [Fact]
    public void TransferToAnAccountWithABaseAsksBeforeOverwriting()
    {
        string name = Unique("full");
        PlayerManager pm = Boot("transfer-owner");
        string account = UberNet.GetUberId();
        // The booted device's own guest account is named by the server using its ticket. Its save
        // is then awaited until the server holds a base for it.
        Server("/GameClient/CompleteUserRegistration", "{\"UserName\":\"" + name + "\",\"Password\":\"secret1\",\"ConfirmPassword\":\"secret1\",\"Email\":\"a@b.cd\"}", Ticket);
        pm.Save();
        Assert.True(Servers.RunUntil(() => Server("/GameClient/UserCustomData", null, Ticket).Contains("BuildingInstances")));

        Boot("transfer-guest");
        // The card marks the guest's base, so after the overwrite the account's data must contain
        // it.
        CardInventory.instance.GiveCard(CardLibrary.StringToCardChecked("CardStructHouseTech1"));
        OpenRegister();
        // Here the login stops at a confirm dialog instead of finishing, because the account
        // already has a base.
        LogInAs(name, () => PanelConfirmDialog.IsOpen());
        Assert.Equal("AccountTransferOverwriteTitle", GameObject.Find("PanelConfirmDialog").GetComponent<PanelConfirmDialog>().TitleLabel.text);
        Run("click PanelConfirmDialog/ButtonConfirm", () => UberNet.GetUberId() == account && !Login.gameObject.activeSelf && !PanelBlockingDialog.IsOpen());
        Assert.Contains("CardStructHouseTech1", Server("/GameClient/UserCustomData", null, Ticket));
    }

    [Fact]
    public void SignInStandInsEndInTheirFailurePaths()
    {
        PlayerManager pm = Boot("signin-fail");
        // The currency is read before the failed sign-in, so the later equality check proves that
        // no reward was paid.
        int caps = pm.getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.CREDITS).Amount;
        OpenLogin();
        Run("click FacebookButton", () => Login.LblStatus.text == "Facebook auth Failed");
        Assert.True(Login.FacebookButton.GetComponent<UIButton>().isEnabled);
        Assert.False(pm.TutorialMan.GetComponent<TutorialManager>().FacebookCapsGiven);
        Assert.Equal(caps, pm.getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.CREDITS).Amount);
        Run("click ButtonGameCenter", () => Login.LblStatus.text == "GameCenter auth Failed");
        Run("click ButtonTwitter", () => Login.LblStatus.text == "Twitter auth Failed" && !PanelConfirmDialog.IsOpen());
        // The flag is reset to 0 so that its change to 1 shows the Google Play click ended in its
        // no-login path.
        PlayerPrefs.SetInt("GooglePlayNoLogin", 0);
        Run("click GooglePlayButton", () => PlayerPrefs.GetInt("GooglePlayNoLogin", 0) == 1);
        Assert.Equal("GooglePlaySignIn", Login.GooglePlayText.text);
        Assert.True(Login.GooglePlayButton.GetComponent<UIButton>().isEnabled);
    }

    [Fact]
    public void StartOverResetsTheBaseAndCurrency()
    {
        PlayerManager pm = Boot("start-over");
        CardInfo house = CardLibrary.StringToCardChecked("CardStructHouseTech1");
        CardInventory.instance.GiveCard(house);
        Run("click ButtonOptions", () => GameObject.Find("ButtonStartOver") != null);
        Run("click ButtonStartOver", () => PanelConfirmDialog.IsOpen());
        // Start over counts as done when the blocking dialog is gone and the card given above is
        // no longer held.
        Run("click PanelConfirmDialog/ButtonConfirm", () => !PanelBlockingDialog.IsOpen() && CardInventory.instance.GetCardCount(house) == 0);
        Assert.Equal(8, pm.Buildings.Count);
        // The condition waits until the server's user info shows exactly the currency values in
        // the string. If it times out, the failure message is that reply.
        Assert.True(Servers.RunUntil(() => Server("/GC/UserInfo?ticket=" + Ticket).Contains("\"VirtualCurrency\":{\"TK\":0,\"BC\":1000}")), Server("/GC/UserInfo?ticket=" + Ticket));
        Assert.Equal(1000, pm.getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.CREDITS).Amount);
    }

    static PanelConfirmDialog Dialog { get { return GameObject.Find("Player").GetComponent<UIPanelReferences>().ConfirmDialog.GetComponent<PanelConfirmDialog>(); } }

    // The idle check fires (idle time, a lost keep-alive or an XMPP conflict set this flag) and the player confirms.
    static void GoIdle()
    {
        IdleMonitor.bForceIdle = true;
        // The helper waits for the idle timeout dialog by its title key before confirming it.
        Assert.True(Servers.RunUntil(() => PanelConfirmDialog.IsOpen() && Dialog.TitleLabel.text == "DialogIdleTimeoutTitle"), Servers.LogText);
        Scenes.Run("click PanelConfirmDialog/ButtonConfirm");
    }

    [Fact]
    public void IdleRecoveryExtendsTheLiveSession()
    {
        Boot("idle");
        string session = UberNet.SessionTicket;
        GameObject wait = GameObject.Find("Player").GetComponent<UIPanelReferences>().SessionWaitPanel;
        // The idle time made short (the interaction flag restarts its clock): a player who only taps does not go idle...
        GameObject.Find("IdleMonitor").GetComponent<IdleMonitor>().MaxIdleSeconds = 2;
        IdleMonitor.Interaction = true;
        // Each round takes at least half a second of frames, so six rounds last well past the
        // two-second limit. Staying non-idle therefore shows that the taps keep resetting the
        // clock.
        for (int i = 0; i < 6; i++)
        {
            Run("click ButtonOptions", () => GameObject.Find("OptionsPanel") != null);
            Servers.RunUntil(() => false, 0.25f);
            Run("click OptionsPanel/ButtonClose", () => GameObject.Find("OptionsPanel") == null);
            Servers.RunUntil(() => false, 0.25f);
        }
        Assert.False(IdleMonitor.IsIdling || PanelConfirmDialog.IsOpen(), Servers.LogText);
        // ...until the taps stop.
        Assert.True(Servers.RunUntil(() => PanelConfirmDialog.IsOpen() && Dialog.TitleLabel.text == "DialogIdleTimeoutTitle"), Servers.LogText);
        Scenes.Run("click PanelConfirmDialog/ButtonConfirm");
        Assert.True(Servers.RunUntil(() => !IdleMonitor.IsIdling && !wait.activeSelf), Servers.LogText);
        // The same session ticket after recovery shows the live session was extended rather than
        // replaced.
        Assert.Equal(session, UberNet.SessionTicket);
    }

    // Another device opens a session on this account; the idle recovery asks before taking it back.
    static void TakeSession()
    {
        // A second session opened on the server with this player's ticket takes the session away
        // from the client.
        Server("/ToyRush/BeginSession", "{\"UberNetTicket\":\"" + Ticket + "\"}");
        GoIdle();
        // After the idle confirm, recovery finds that the session is no longer its own and asks
        // for it by this dialog.
        Assert.True(Servers.RunUntil(() => PanelConfirmDialog.IsOpen() && Dialog.TitleLabel.text == "ConfirmGetSessionTitle"), Servers.LogText);
    }

    [Fact]
    public void TakenSessionIsTakenBackAndPlayResumes()
    {
        Boot("take-back");
        string old = UberNet.SessionTicket;
        TakeSession();
        Run("click PanelConfirmDialog/ButtonConfirm", () => UberNet.HasSession && !IdleMonitor.IsIdling);
        Assert.NotEqual(old, UberNet.SessionTicket);
        // The new ticket must be one the server accepts for extension, so its reply contains no
        // error code.
        Assert.DoesNotContain("ErrorCode", Server("/ToyRush/ExtendSession?SessionTicket=" + UberNet.SessionTicket, "{}"));
    }

    [Fact]
    public void SaveWrittenElsewhereMakesRecoveryReloadTheBase()
    {
        Boot("save-elsewhere");
        // The probe counts base loads, so a higher count after recovery shows the base was
        // reloaded.
        Servers.LoadProbe probe = GameObject.Find("Player").GetComponent<Servers.LoadProbe>();
        int loads = probe.loads;
        string theirs = System.Text.RegularExpressions.Regex.Match(Server("/ToyRush/BeginSession", "{\"UberNetTicket\":\"" + Ticket + "\"}"), "\"SessionTicket\":\"(\\w+)\"").Groups[1].Value;
        // A save written through the other session gives the server data that the client did not
        // write.
        Server("/ToyRush/UpdateCurrentPlayerData?SessionTicket=" + theirs, "{\"Data\":{\"Timestamp\":\"1\"}}");
        TakeSession();
        Run("click PanelConfirmDialog/ButtonConfirm", () => probe.loads > loads && UberNet.HasSession && !PanelBlockingDialog.IsOpen());
    }

    [Fact]
    public void DecliningToTakeTheSessionBackQuits()
    {
        Boot("decline-quit");
        TakeSession();
        // Cancelling the take-back request ends in a quit request instead of resumed play.
        Run("click PanelConfirmDialog/ButtonCancel", () => Engine.QuitRequested);
    }

    [Fact]
    public void StateChangeIsSavedToTheServerAfterTheThrottle()
    {
        PlayerManager pm = Boot("autosave");
        pm.Save();
        // The first save must finish before the change is made, so that the next upload carries
        // the change.
        Assert.True(Servers.RunUntil(() => UberNet.performingSaveCount == 0));
        CardInventory.instance.GiveCard(CardLibrary.StringToCardChecked("CardStructHouseTech1"));
        pm.AutoSave();
        // AutoSave does not save at once. It schedules Save through Invoke, and the server is then
        // polled for up to 15 s.
        Assert.True(pm.IsInvoking("Save"));
        Assert.True(Servers.RunUntil(() => Server("/GameClient/UserCustomData", null, Ticket).Contains("CardStructHouseTech1"), 15), Servers.LogText);
    }

    [Fact]
    public void LoggedOutSaveGoesToTheDevice()
    {
        PlayerManager pm = Boot("logged-out");
        UberNet.LogOut();
        // The key is cleared first, so the check below only sees what this save wrote.
        PlayerPrefs.SetString("SAVEGAME0", "");
        pm.Save();
        Assert.Contains("BuildingInstances", PlayerPrefs.GetString("SAVEGAME0"));
    }
}
