// The player's input, read as plain commands: what the engine's input system and NGUI's UICamera would deliver.
using System;
using UnityEngine;

/// <summary>
/// Turns one text line into the action that a tap, drag, key press or typed text would cause on a
/// scene object.
/// </summary>
public static class Commands
{
    // click <object path> | drag <object path> <dx> <dy> | type <object path> <text> | slide <object path> <0..1> | key <KeyCode>
    // | send <object path> <message> [text] | quit
    public static void Run(string line)
    {
        // The line splits into at most three pieces: the verb, the object path, and the rest kept
        // whole so typed text may hold spaces. For example, "type Chat/Input hi there" gives
        // "type", "Chat/Input", "hi there". A blank line does nothing.
        string[] parts = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0)
            return;
        // GameObject.Find sees only active objects; for quit and key the result goes unused.
        GameObject target = parts.Length > 1 ? GameObject.Find(parts[1]) : null;
        switch (parts[0])
        {
            case "quit":
                Application.Quit();
                return;
            case "key":
                // The key name is matched ignoring case, so "key escape" yields KeyCode.Escape.
                Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), parts[1], true));
                return;
        }
        // Every verb below needs a target, so a missing path or an inactive object only logs a
        // warning.
        if (target == null)
        {
            Debug.LogWarning("no active object at " + (parts.Length > 1 ? parts[1] : "(none)"));
            return;
        }
        switch (parts[0])
        {
            case "click":
                if (!UICamera.Click(target))
                    Debug.LogWarning("cannot click " + parts[1]);
                break;
            case "type":
                UIInput input = target.GetComponent<UIInput>();
                if (input == null)
                {
                    Debug.LogWarning("no input at " + parts[1]);
                    break;
                }
                // The field becomes UICamera's selected object before the text goes in, and Submit
                // then sends it. A missing text types an empty string.
                UICamera.selectedObject = target;
                input.Type(parts.Length > 2 ? parts[2] : "");
                input.Submit();
                break;
            case "drag":
                string[] delta = parts[2].Split(' ');
                // The rest holds "dx dy", split on single spaces. Invariant culture parses "2.5"
                // alike in every locale, so "drag Map 10 -4" drags by (10, -4).
                UICamera.Drag(target, new Vector2(float.Parse(delta[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(delta[1], System.Globalization.CultureInfo.InvariantCulture)));
                break;
            case "slide":
                target.GetComponent<UISlider>().sliderValue = float.Parse(parts[2], System.Globalization.CultureInfo.InvariantCulture);
                break;
            case "send":
                // The rest splits once into a message name and an optional string argument. "send
                // Panel SetTitle Hello all" calls SetTitle with "Hello all"; with no rest nothing
                // is sent.
                string[] rest = parts.Length > 2 ? parts[2].Split(new[] { ' ' }, 2) : new string[0];
                if (rest.Length == 2)
                    target.SendMessage(rest[0], rest[1]);
                else if (rest.Length == 1)
                    target.SendMessage(rest[0]);
                break;
            default:
                Debug.LogWarning("unknown command: " + parts[0]);
                break;
        }
    }
}
