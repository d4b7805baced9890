using Godot;

public partial class MusicMenuManager : AudioStreamPlayer
{
    private const string MusicBus = "Music";
    public override void _Ready()
    {
        // Assigned before the stream is loaded so menu music always plays through the Music bus
        // volume.
        Bus = MusicBus;
        LoadMusic();
    }

    private void LoadMusic()
    {
        // Charge le fichier uniquement lorsque la fonction est appelée
        Stream = GD.Load<AudioStream>("res://Audio/main_menu_theme.mp3");
    }
}
