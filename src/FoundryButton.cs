/*
 * Button that declares a parameterless Godot signal, exposed in C# as the OnFoundryButtonPressed
 * event.
 */
using Godot;

public partial class FoundryButton : Button
{
    [Signal]
    public delegate void OnFoundryButtonPressedEventHandler();
}
