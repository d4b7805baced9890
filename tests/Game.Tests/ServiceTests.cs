/*
 * Starts the game's autoloads through Started and then drives them as a player would. Most tests
 * call Start, which runs Boot.Start on src and steps one frame, then act on an autoload's static
 * Instance or on nodes found by path under /root. Fades, deferred frees and camera zooms move only
 * when frames are stepped, so the timed checks follow a Frames(n) count of 1/60 s frames, where 30
 * frames are half a second.
 */
using System.Globalization;
using Godot;

namespace Game.Tests;

/// <summary>Language, sound, cursor, the diamond pick-up, tiles and the level camera, through the autoloads the start adds.</summary>
public sealed class ServiceTests : Started
{
    /// <summary>
    /// Two distinct tracks are needed, since asking for the track already playing starts no
    /// crossfade.
    /// </summary>
    private const string Menu = "res://assets/audio/main_menu_theme.mp3", Win = "res://assets/audio/winning_theme.mp3";

    /// <summary>
    /// The saved value is written to the user file "language" before the start reads it. "xx" falls
    /// back to the culture the test sets, es-ES, which gives "es".
    /// </summary>
    [Theory]
    [InlineData("fr", "fr")]
    [InlineData("xx", "es")] // a language not offered: the system's
    public void The_start_takes_the_saved_language_and_SetLanguage_saves_and_announces_a_new_one(string saved, string expected)
    {
        // The culture is swapped only around Start and restored in finally. The assertions after
        // it still expect "es", so the language is picked during the start.
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("es-ES");
        try { Start(("language", saved)); }
        finally { CultureInfo.CurrentCulture = culture; }
        var language = TranslationManager.Instance;
        // The manager's own language and the engine's locale are compared together, so both must
        // follow the saved file.
        Assert.Equal((expected, expected), (language.CurrentLanguage, TranslationServer.GetLocale()));

        // The handler is attached after the start, so it counts only SetLanguage calls and not the
        // start's own pick.
        var announced = new List<string>();
        language.LanguageChanged += announced.Add;
        language.SetLanguage("de");
        Assert.Equal(("de", "de"), (TranslationServer.GetLocale(), File.ReadAllText(UserPath("language"))));
        Assert.Equal(new[] { "de" }, announced);
        Assert.Equal("Ready!", TranslationManager.Tr("ui.ready"));

        // A language outside the offered set throws and leaves the language, the saved file and
        // the announcement count as they were.
        Assert.Throws<ArgumentException>(() => language.SetLanguage("it"));
        Assert.Equal(("de", "de"), (language.CurrentLanguage, File.ReadAllText(UserPath("language"))));
        Assert.Single(announced);
    }

    /// <summary>
    /// The music players are looked up by node name under the AudioService autoload, not by the
    /// role they play at the moment.
    /// </summary>
    private AudioStreamPlayer Player(string name) => Tree.Root.GetNode<AudioStreamPlayer>("AudioService/" + name);

    /// <summary>
    /// A second request for the playing track must neither start NextMusicPlayer nor touch the
    /// volume; the 5 frames give a wrongly started fade time to show.
    /// </summary>
    [Fact]
    public void PlayMusic_starts_a_track_and_leaves_the_same_track_alone()
    {
        Start();
        AudioService.Instance.PlayMusic(Menu);
        var current = Player("CurrentMusicPlayer");
        Assert.Equal((true, 0f, true), (current.Playing, current.VolumeDb, ((AudioStreamMP3)current.Stream).Loop));
        AudioService.Instance.PlayMusic(Menu);
        Frames(5);
        Assert.False(Player("NextMusicPlayer").Playing);
        Assert.Equal(0f, current.VolumeDb);
    }

    [Fact]
    public void PlayMusic_fades_in_over_a_second_when_asked()
    {
        Start();
        // With fadeIn the track starts at once, but at -80 dB.
        AudioService.Instance.PlayMusic(Menu, fadeIn: true);
        var current = Player("CurrentMusicPlayer");
        Assert.Equal((true, -80f), (current.Playing, current.VolumeDb));
        // 30 frames are half of the one-second fade. A straight-line fade would be at -40 dB here,
        // and the range leaves room for other curves.
        Frames(30);
        Assert.InRange(current.VolumeDb, -60f, -20f);
        // 62 frames in all pass the 60 of the fade, so the volume has settled at 0 dB.
        Frames(32);
        Assert.Equal(0f, current.VolumeDb);
    }

    [Fact]
    public void PlayMusic_crossfades_to_another_track_over_frames()
    {
        Start();
        AudioService.Instance.PlayMusic(Menu);
        AudioService.Instance.PlayMusic(Win);
        var (old, next) = (Player("CurrentMusicPlayer"), Player("NextMusicPlayer"));
        // The incoming track waits on NextMusicPlayer at -80 dB while the old one keeps playing.
        Assert.Equal((true, -80f), (next.Playing, next.VolumeDb));
        Frames(30);
        Assert.InRange(old.VolumeDb, -60f, -20f);
        Assert.InRange(next.VolumeDb, -60f, -20f);
        Frames(32);
        // Once the crossfade ends, the old player is stopped with its stream cleared, and the node
        // named NextMusicPlayer holds the playing track, so the node names don't swap with the
        // roles.
        Assert.Equal((false, null), (old.Playing, old.Stream));
        Assert.Equal((true, 0f, GD.Load<AudioStream>(Win)), (next.Playing, next.VolumeDb, next.Stream));
        AudioService.Instance.PlayMusic(Win); // now the current track: left alone
        Assert.False(old.Playing);
    }

    [Fact]
    public void PlayMusic_of_the_outgoing_track_during_a_crossfade_crossfades_back_to_it()
    {
        Start();
        AudioService.Instance.PlayMusic(Menu);
        AudioService.Instance.PlayMusic(Win);
        var (old, next) = (Player("CurrentMusicPlayer"), Player("NextMusicPlayer"));
        Frames(30);
        // When Menu is asked for halfway through the crossfade, the service turns back to it. 62
        // frames later Menu plays at full volume on NextMusicPlayer and the other player is
        // silent.
        AudioService.Instance.PlayMusic(Menu);
        Frames(62);
        Assert.Equal((false, true, 0f, GD.Load<AudioStream>(Menu)), (old.Playing, next.Playing, next.VolumeDb, next.Stream));
    }

    [Fact]
    public void StopMusic_during_a_crossfade_stops_the_incoming_track_too()
    {
        Start();
        AudioService.Instance.PlayMusic(Menu);
        AudioService.Instance.PlayMusic(Win);
        var next = Player("NextMusicPlayer");
        Frames(30);
        // StopMusic 30 frames into a crossfade must end the incoming track as well as the current
        // one.
        AudioService.Instance.StopMusic();
        Frames(45); // past the crossfade's end
        Assert.False(next.Playing);
        // The current player is checked only after another 20 frames, 95 frames in all since the
        // crossfade began.
        Frames(20);
        Assert.False(Player("CurrentMusicPlayer").Playing);
    }

    [Fact]
    public void PlayVfx_takes_a_pooled_player_and_a_finished_one_goes_back_to_the_pool()
    {
        Start();
        var vfx = Tree.Root.GetNode("AudioService/VfxContainer");
        // There are eleven requests at once. VfxPlayer_0 takes the first, and once the 10 pooled
        // players are busy, the eleventh gets a new player added as child 10.
        for (int i = 0; i < 11; i++) AudioService.Instance.PlayVfx("res://assets/audio/bombe_explosion.ogg", -6f);
        var first = vfx.GetNode<AudioStreamPlayer>("VfxPlayer_0");
        Assert.Equal((true, -6f, (StringName)"VFX"), (first.Playing, first.VolumeDb, first.Bus));
        Assert.Equal("VfxPlayer_Dynamic_10", vfx.GetChild(10).Name); // the pool of 10 was empty

        // The pool takes the player back on Finished, which clears its stream. The next PlayVfx,
        // at its default volume, reuses that player, so the child count stays at 11.
        first.Stop();
        first.EmitSignal(AudioStreamPlayer.SignalName.Finished); // as the engine does at the sound's end
        Assert.Null(first.Stream);
        AudioService.Instance.PlayVfx("res://assets/audio/bombe_explosion.ogg");
        Assert.Equal((11, true), (vfx.GetChildCount(), first.Playing));
    }

    [Fact]
    public void Music_and_effects_mute_on_their_buses()
    {
        Start();
        // Each mute works on its own bus: muting Music leaves VFX unmuted, and unmuting Music
        // leaves VFX muted.
        AudioService.Instance.SetMusicMuted(true);
        Assert.Equal((true, false), (AudioServer.IsBusMute(AudioServer.GetBusIndex("Music")), AudioService.Instance.IsVfxMuted()));
        AudioService.Instance.SetVfxMuted(true);
        AudioService.Instance.SetMusicMuted(false);
        Assert.Equal((false, true), (AudioService.Instance.IsMusicMuted(), AudioServer.IsBusMute(AudioServer.GetBusIndex("VFX"))));
    }

    [Fact]
    public void CursorManager_sets_the_navigation_cursor_from_its_file()
    {
        Start();
        // No custom arrow cursor exists until SetNavigationCursor is called; after that, the arrow
        // shape gets a 16x16 texture loaded from its file.
        Assert.Null(EngineHost.CustomCursor(Input.CursorShape.Arrow));
        CursorManager.Instance.SetNavigationCursor();
        var cursor = Assert.IsAssignableFrom<Texture2D>(EngineHost.CustomCursor(Input.CursorShape.Arrow));
        Assert.Equal(new Vector2(16, 16), cursor.GetSize());
    }

    [Fact]
    public void A_picked_up_diamond_goes_at_the_frame_end_and_is_not_counted_again()
    {
        Start();
        var level = new LevelManager { Name = "Level" };
        Tree.Root.AddChild(level); // its _Ready stops at the missing managers of the unwritten scene
        var diamond = new Diamond();
        level.AddChild(diamond);

        diamond.Call("PickUp"); // as WeaponManager calls it on a tapped tile's diamonds
        Assert.Equal(0, level.GetDiamonds()); // the level counted it when it dropped
        Assert.True(GodotObject.IsInstanceValid(diamond));
        // PickUp frees the diamond at the end of the frame. It is still valid right after the
        // call, and after one frame it is gone and nothing is left under the level.
        Frames(1);
        Assert.False(GodotObject.IsInstanceValid(diamond));
        Assert.Equal(0, level.GetChildCount());
    }

    /// <summary>
    /// The expected values fit square tiles of 128 units with rounding down. For x, -150 lies in
    /// [-256, -128) with centre -192, and 300 lies in [256, 384) with centre 320. For y, -64 lies
    /// in [-128, 0) with centre -64, and 0 lies in [0, 128) with centre 64.
    /// </summary>
    [Fact]
    public void CenterOnTile_puts_a_point_in_the_middle_of_the_tile_that_holds_it() =>
        Assert.Equal((new Vector2(-192, -64), new Vector2(320, 64)),
            (GameManager.CenterOnTile(new Vector2(-150, -64)), GameManager.CenterOnTile(new Vector2(300, 0))));

    [Fact]
    public void The_zoom_in_key_zooms_the_level_camera_in_as_the_zoom_in_button_does()
    {
        Start();
        // The UIControl is in the tree under Level/CanvasLayer before the camera is added, so it
        // is already there when the camera enters.
        var level = new Node { Name = "Level" };
        var canvas = new CanvasLayer { Name = "CanvasLayer" };
        var ui = new UIControl { Name = "UIControl", ProcessMode = Node.ProcessModeEnum.Disabled };
        canvas.AddChild(ui); // its _Ready stops at the missing nodes of the unwritten scene
        level.AddChild(canvas);
        Tree.Root.AddChild(level);
        var camera = new CameraVS();
        level.AddChild(camera); // starts at zoom 0.6
        ui.EmitSignal(UIControl.SignalName.ZoomIn);
        // 15 frames, a quarter second, must bring one step of 0.1 from the starting 0.6. The check
        // allows three decimals.
        Frames(15);
        Assert.Equal(0.7f, camera.Zoom.X, 3);
        // The key event goes straight to the camera's _UnhandledInput and must give the same 0.1
        // step as the button, ending at 0.8.
        camera._UnhandledInput(new InputEventKey { PhysicalKeycode = Key.Equal, Pressed = true }); // zoom_in
        Frames(15);
        Assert.Equal(0.8f, camera.Zoom.X, 3);
    }
}
