using UnityEngine;
using Xunit;

// The scene objects the game's code looks up, built as small as the tests need them.
public static class Scenes
{
    public class Host : MonoBehaviour
    {
    }

    public static T Child<T>(GameObject parent, string name) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go.AddComponent<T>();
    }

    // A component on a new inactive object, so its fields can be set before Awake and OnEnable read them.
    public static T Inactive<T>(string name) where T : Component
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        return go.AddComponent<T>();
    }

    // "Player": a PlayerManager whose TutorialMan holds a TutorialManager (still on rails), and UIPanelReferences.
    // The managers' scripts are off, so only their Awake runs.
    public static GameObject Player()
    {
        TutorialManager tutorial = Inactive<TutorialManager>("Player");
        GameObject player = tutorial.gameObject;
        tutorial.enabled = false;
        tutorial.FirstTimeSeeSteps = new TutorialManager.TutorialStep[0];
        PlayerManager manager = player.AddComponent<PlayerManager>();
        manager.enabled = false;
        manager.AllSaveableBuildingPrefabs = new GameObject[0];
        manager.AllSaveableRemovablePrefabs = new GameObject[0];
        manager.TutorialMan = player;
        player.AddComponent<UIPanelReferences>();
        player.SetActive(true);
        return player;
    }

    // Signs in as the game does at start (device id, or the stored ticket), unless an earlier test did;
    // PostLogin needs the Player.
    public static void LogIn()
    {
        if (!UberNet.IsLoggedIn)
        {
            Host host = new GameObject("Login").AddComponent<Host>();
            host.StartCoroutine(UberNet.AutoLogin(host));
        }
        Assert.True(Servers.RunUntil(() => UberNet.IsLoggedIn), Servers.LogText);
    }

    // The shared PanelConfirmDialog, hidden, as the Player's ConfirmDialog: its buttons send OnAccept and
    // OnCancel to the panel through UIButtonMessage, as in the prefab.
    public static PanelConfirmDialog ConfirmDialog(GameObject player)
    {
        PanelConfirmDialog dialog = Inactive<PanelConfirmDialog>("PanelConfirmDialog");
        GameObject panel = dialog.gameObject;
        panel.AddComponent<TweenScale>();
        dialog.TitleLabel = Child<UILabel>(panel, "Title");
        dialog.DescriptionLabel = Child<UILabel>(panel, "Description");
        dialog.ConfirmButton = Button(panel, "OnAccept", out dialog.ConfirmLabel).transform;
        dialog.CancelButton = Button(panel, "OnCancel", out dialog.CancelLabel);
        player.GetComponent<UIPanelReferences>().ConfirmDialog = panel;
        return dialog;
    }

    static GameObject Button(GameObject panel, string functionName, out UILabel label)
    {
        UIButtonMessage message = Child<UIButtonMessage>(panel, functionName);
        message.target = panel;
        message.functionName = functionName;
        message.gameObject.AddComponent<BoxCollider>();
        message.gameObject.AddComponent<UIButton>();
        label = Child<UILabel>(message.gameObject, "Label");
        return message.gameObject;
    }

    // The player drags a card out of the hand by the start's drag command (lifted past the hand line, so it is played,
    // then on) and lets go: over the base, or over a target in the world or the UI (where its camera shows it).
    public static GameObject PlayFromHand(string card, GameObject target = null)
    {
        // Two frames: a card the hand has just made starts (takes its place in the list) on the next.
        Engine.Frame(0.05f);
        Engine.Frame(0.05f);
        string path = "PanelCardHandUI/CardList/" + card;
        GameObject go = GameObject.Find(path);
        Assert.True(go != null, Servers.LogText);
        Vector2 by = target == null ? new Vector2(0f, 300f) : OnScreen(target) - OnScreen(go);
        Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "drag {0} {1} {2}", path, by.x, by.y));
        Engine.Frame(0.05f);
        return go;
    }

    // The player collects the starting base's generator: full (1000 tickets) two seconds after it last emptied.
    public static void Collect()
    {
        System.Threading.Thread.Sleep(2100);
        Engine.Frame(0.05f);
        Run("click BuildingContainer/TicketGenerator1(Clone)");
    }

    // A command of the start's, given as the start gives it: in a frame, after the frame's Starts; then the frames until
    // the finger is up (a tap lifts on the next frame), as the start waits before the next command.
    public static void Run(string command)
    {
        Engine.Frame(0.05f, () => Commands.Run(command));
        Lifted(command);
    }

    // A building's tap, then one of its pie's buttons, given together as the start takes them: the button is pressed as soon
    // as the building's tap lifts and opens the pie (on the frame after, the pie's follower hides it until it places it).
    public static void Pie(string building, string button)
    {
        Engine.Frame(0.05f, () => Commands.Run("click " + building));
        bool pressed = false;
        Engine.Frame(0.05f, () => { Commands.Run("click " + button); pressed = UICamera.touchCount > 0; });
        Assert.True(pressed, button + "\n" + Servers.LogText);
        Lifted(button);
    }

    // A tap on the object, as the start's click gives it.
    public static bool Tap(GameObject go)
    {
        bool tapped = false;
        Engine.Frame(0.05f, () => tapped = UICamera.Click(go));
        Lifted(go.name);
        return tapped;
    }

    // The frames until the finger is up.
    static void Lifted(string what)
    {
        Assert.True(Servers.RunUntil(() => UICamera.touchCount == 0, 5f), what + "\n" + Servers.LogText);
    }

    // Where the camera that takes the object's touches shows it.
    static Vector2 OnScreen(GameObject go)
    {
        Vector3 p = UICamera.FindCameraForLayer(go.layer).cachedCamera.WorldToScreenPoint(go.transform.position);
        return new Vector2(p.x, p.y);
    }
}
