// Scene "Base", account and session: the in-game login panel's fields and buttons, exit panel, session-wait layout, idle monitor.
using UnityEngine;

public static partial class BaseScene
{
    static partial void Account()
    {
        UIPanelReferences refs = PlayerObject.GetComponent<UIPanelReferences>();
        LoginPanel(refs.LoginPanel);

        GameObject exit = refs.ExitPanel;
        exit.AddComponent<TweenScale>();
        AccountButton(exit, "ButtonExit", exit, "ExitApp");
        AccountButton(exit, "ButtonExitCancel", exit, "OnClose");

        // What stays up while the game waits for a session (PlayerManager.WaitForSessionMode hides the other anchors' children).
        Transform center = PanelRoot.transform.parent.Find("Anchor - Center");
        refs.SessionWaitPanel.transform.parent = center;
        refs.ConfirmDialog.transform.parent = center;
        refs.BlockingDialog.transform.parent = center;

        // Watches for idle time and lost sessions; recovery after 15 minutes without a touch.
        // Its flags are process-wide: a scene built anew starts with no recovery pending.
        Root("IdleMonitor").AddComponent<IdleMonitor>().MaxIdleSeconds = 900;
        IdleMonitor.bForceIdle = IdleMonitor.IsIdling = false;
    }

    // The scene's login panel is the in-game one: a login here switches the running game online.
    static void LoginPanel(GameObject panel)
    {
        Object.Destroy(panel.GetComponent<LoginUI>());
        LoginUI ui = panel.AddComponent<InGameLoginUI>();
        panel.AddComponent<TweenScale>();

        GameObject shared = ui.SharedMode = Child(panel, "SharedMode");
        ui.InputDisplayName = AccountField(shared, "InputDisplayName", panel, "OnDisplayNameChange");
        ui.ButtonDisplayNameSet = AccountButton(shared, "ButtonDisplayNameSet", panel, "DisplayNameSet").GetComponent<UIButton>();
        AccountButton(shared, "ButtonJustPlay", panel, "JustPlay");
        ui.ButtonQuit = AccountButton(shared, "ButtonQuit", panel, "OnQuit").GetComponent<UIButton>();
        ui.LblStatus = Label(shared, "LblStatus");
        ui.LblNameStatus = Label(shared, "LblNameStatus");
        ui.ButtonAutoLogIn = AccountButton(shared, "ButtonAutoLogIn", panel, "AutoLoginClick").GetComponent<UIButton>();
        ui.FacebookButton = AccountButton(shared, "FacebookButton", panel, "FacebookLoginClicked");
        Label(ui.FacebookButton, "Label");
        ui.UberNetButton = AccountButton(shared, "UberNetButton", panel, "ClickedUberNet");
        Label(ui.UberNetButton, "Label");
        ui.GooglePlayButton = AccountButton(shared, "GooglePlayButton", panel, "OnGooglePlay");
        ui.GooglePlayText = Label(ui.GooglePlayButton, "Label");
        AccountButton(shared, "ButtonGameCenter", panel, "GameCenterLoginClicked");
        AccountButton(shared, "ButtonTwitter", panel, "TwitterLoginClicked");
        ui.UpsellMode = Child(shared, "UpsellMode");
        ui.LoadingMode = Child(shared, "LoadingMode");

        // Name and password serve both modes; the tabs switch between logging in and registering.
        GameObject group = ui.UberNetGroup = Child(panel, "UberNetGroup");
        ui.InputName = AccountField(group, "InputName", panel, "OnNameChange");
        ui.InputPassword = AccountField(group, "InputPassword", panel, "OnPasswordChange");
        ui.SwitchToLoginButton = AccountButton(group, "TabLogin", panel, "SwitchToLoginMode").AddComponent<UICheckbox>();
        ui.SwitchToRegisterButton = AccountButton(group, "TabRegister", panel, "SwitchToRegisterMode").AddComponent<UICheckbox>();
        ui.SwitchToLoginButton.functionName = ui.SwitchToRegisterButton.functionName = null;
        ui.SwitchToLoginButton.radioButtonRoot = ui.SwitchToRegisterButton.radioButtonRoot = group.transform;
        ui.LoginMode = Child(group, "LoginMode");
        ui.ButtonLogIn = AccountButton(ui.LoginMode, "ButtonLogIn", panel, "LoginButtonPress");
        AccountButton(ui.LoginMode, "ButtonResetPassword", panel, "OnResetPassword");
        ui.RegisterMode = Child(group, "RegisterMode");
        ui.InputRepeatPassword = AccountField(ui.RegisterMode, "InputRepeatPassword", panel, "OnPasswordChange");
        ui.InputEmail = AccountField(ui.RegisterMode, "InputEmail", panel, "OnEmailChange");
        ui.ButtonRegister = AccountButton(ui.RegisterMode, "ButtonRegister", panel, "RegisterClicked").GetComponent<UIButton>();
    }

    // A button: a collider for touches, and a message to target on click.
    static GameObject AccountButton(GameObject parent, string name, GameObject target, string function)
    {
        return Button(Child(parent, name), target, function);
    }

    // A text field that reports each change to receiver.
    static UIInputChangeNotify AccountField(GameObject parent, string name, GameObject receiver, string onChange)
    {
        GameObject go = Child(parent, name);
        go.AddComponent<BoxCollider>();
        UIInputChangeNotify input = go.AddComponent<UIInputChangeNotify>();
        input.label = Label(go, "Label");
        input.ChangeReceiver = receiver;
        input.ChangeFunctionName = onChange;
        return input;
    }
}
