/*
 * Relays a start-button press as the StartGameButtonPressed signal for listeners.
 */
using Godot;

public partial class MainMenuInterface : Control
{
    [Signal]
    public delegate void StartGameButtonPressedEventHandler();

    public void OnStartButtonPressed()
    {
        EmitSignal(SignalName.StartGameButtonPressed);
    }
}
