using UnityEngine;
using Xunit;

// The player's input reaching the game's UI scripts through NGUI.
public class UiTests
{
    [Fact]
    public void CancelClickAnswersTheConfirmDialogAndHidesIt()
    {
        Servers.Fresh("ui");
        GameObject player = Scenes.Player();
        PanelConfirmDialog dialog = Scenes.ConfirmDialog(player);
        PanelConfirmDialog.DialogResponse response = new PanelConfirmDialog.DialogResponse();
        player.GetComponent<UIPanelReferences>().StartCoroutine(PanelConfirmDialog.OpenLocalized("QuitGame", response));
        Assert.True(Servers.RunUntil(() => dialog.TitleLabel.text == "QuitGameTitle"), Servers.LogText);
        Assert.Equal("QuitGameDecline", dialog.CancelLabel.text);

        // The tap goes through NGUI's UICamera, on its camera.
        GameObject camera = new GameObject("Camera");
        camera.AddComponent<Camera>();
        camera.AddComponent<UICamera>();
        Assert.True(Scenes.Tap(dialog.CancelButton));

        // The dialog shrinks (TweenScale), then hides after its 0.25 s wait.
        Assert.True(Servers.RunUntil(() => !dialog.gameObject.activeSelf), Servers.LogText);
        Assert.True(response.bCancel);
        Assert.False(response.bAcceptClicked);
    }
}
