/*
 * Turns the child Label's font white once the button is pressed.
 */
using Godot;

public partial class MainMenuTextureButton : TextureButton
{
    public void OnPressed()
    {
        var label = GetNode<Label>("Label");
        label.AddThemeColorOverride("font_color", Colors.White);
    }
}
