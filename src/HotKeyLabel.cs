using System;
using System.Linq;
using Godot;

public partial class HotKeyLabel : Label
{
    /// <summary>
    /// Must match the InputAction name
    /// e.g. "weapon_1" -> Gives access to the text associated with the key
    /// </summary>
    [Export]
    public string ControlAction { get; set; } = "";

    [Export]
    public WeaponButton WeaponButton { get; set; }

    public override void _Ready()
    {
        // if we are on mobile platform then hide the hotkey text
        if (GameManager.IsMobilePlatform || !WeaponButton.Visible)
        {
            Visible = false;
        }
        else
        {
            UpdateHotKeyText();
        }
    }

    private void UpdateHotKeyText()
    {
        // If there is no action name or no binding, the label is left empty.
        if (string.IsNullOrEmpty(ControlAction))
        {
            Text = "";
            return;
        }

        var actionEvents = InputMap.ActionGetEvents(ControlAction);
        if (actionEvents == null || actionEvents.Count == 0)
        {
            Text = "";
            return;
        }

        // A keyboard binding shows only its first letter in upper case. Other event types show the
        // full text of the first event.
        var firstKeyEvent = actionEvents.OfType<InputEventKey>().FirstOrDefault();
        if (firstKeyEvent != null)
        {
            var keyText = firstKeyEvent.AsText();
            Text = string.IsNullOrEmpty(keyText) ? "": keyText.Substring(0,1).ToUpper();
        }
        else
        {
            var firstEvent = actionEvents[0];
            Text = firstEvent.AsText();
        }
    }
}
