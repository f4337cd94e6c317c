using UnityEngine;
using Xunit;

// The joined names: the client broadcasts its login result under the names LoginUI handles.
public class JoinTests
{
    [Fact]
    public void LoginResultReachesLoginUI()
    {
        Servers.Fresh("join");
        // Only the handlers run: the script is off, so its Start (the login screen's setup) does not.
        LoginUI login = Scenes.Inactive<LoginUI>("LoginUI");
        login.enabled = false;
        GameObject ui = login.gameObject;
        login.InputName = Scenes.Child<UIInput>(ui, "Name");
        login.InputPassword = Scenes.Child<UIInput>(ui, "Password");
        login.InputRepeatPassword = Scenes.Child<UIInput>(ui, "RepeatPassword");
        login.InputEmail = Scenes.Child<UIInput>(ui, "Email");
        login.InputDisplayName = Scenes.Child<UIInput>(ui, "DisplayName");
        login.ButtonDisplayNameSet = Scenes.Child<UIButton>(ui, "DisplayNameSet");
        login.LblStatus = Scenes.Child<UILabel>(ui, "Status");
        ui.SetActive(true);

        UberNet.CoroutineHost.StartCoroutine(UberNet.Login("nobody", "wrong", login));

        // The unknown name is refused (401) and LanritroNetLoginFailed shows the reason.
        Assert.True(Servers.RunUntil(() => !string.IsNullOrEmpty(login.LblStatus.text)), Servers.LogText);
        Assert.Equal("LoginStatusFailed" + "Invalid username or password", login.LblStatus.text);
    }
}
