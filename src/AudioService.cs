using System;
using System.Collections.Generic;
using System.Linq;

using Godot;

/// <summary>
/// Service responsible for managing game audio playback including background music and sound effects.
/// Handles music crossfading and persistent VFX players.
/// <para>
/// Attached as an Autoload named "AudioService".
/// </para>
/// <para>
/// Accessible through <see cref="Instance"/> or via <see cref="GetNode"/> from any node in the tree after the _Ready() call.
/// </para>
/// </summary>
public partial class AudioService : Node
{
    /// <summary>
    /// Singleton instance for global access to the audio service.
    /// </summary>
    public static AudioService Instance { get; private set; }

    #region Private Fields

    // Music Bus Name
    private const string MusicBus = "Music";
    
    // VFX Bus Name
    private const string VfxBus = "VFX";
    
    // Crossfade duration in seconds
    private const float CrossfadeDuration = 1.0f;
    
    // VFX player pool size
    private const int VfxPlayerPoolSize = 10;

    /// <summary>
    /// Primary music player for current playback.
    /// </summary>
    private AudioStreamPlayer _currentMusicPlayer;
    
    /// <summary>
    /// Secondary music player used for crossfade transitions.
    /// </summary>
    private AudioStreamPlayer _nextMusicPlayer;
    
    /// <summary>
    /// Tween for controlling current music fade.
    /// </summary>
    private Tween _currentMusicTween;
    
    /// <summary>
    /// Tween for controlling next music fade.
    /// </summary>
    private Tween _nextMusicTween;
    
    /// <summary>
    /// Pool of reusable VFX players.
    /// </summary>
    private Queue<AudioStreamPlayer> _vfxPlayerPool;
    
    /// <summary>
    /// Currently active VFX players.
    /// </summary>
    private List<AudioStreamPlayer> _activeVfxPlayers;
    
    /// <summary>
    /// Track if a crossfade is in progress.
    /// </summary>
    private bool _isCrossfading = false;
    
    /// <summary>
    /// Container for VFX players.
    /// </summary>
    private Node _vfxContainer;
    
    #endregion

    /// <summary>
    /// Builds two music players so one can fade in while the other fades out, plus a fixed pool of
    /// effect players. Instance is only set here, so it is null before this node is ready.
    /// </summary>
    public override void _Ready()
    {
        Instance = this;
        
        // Music players
        _currentMusicPlayer = new AudioStreamPlayer();
        _currentMusicPlayer.Bus = MusicBus;
        _currentMusicPlayer.Name = "CurrentMusicPlayer";
        AddChild(_currentMusicPlayer);
        
        _nextMusicPlayer = new AudioStreamPlayer();
        _nextMusicPlayer.Bus = MusicBus;
        _nextMusicPlayer.Name = "NextMusicPlayer";
        AddChild(_nextMusicPlayer);
        
        // VFX container
        _vfxContainer = new Node();
        _vfxContainer.Name = "VfxContainer";
        AddChild(_vfxContainer);
        
        // VFX player pool
        _vfxPlayerPool = new Queue<AudioStreamPlayer>();
        _activeVfxPlayers = new List<AudioStreamPlayer>();
        
        // Create initial pool of VFX players
        for (int i = 0; i < VfxPlayerPoolSize; i++)
        {
            // The lambda captures this loop's own player variable, so each Finished signal hands
            // back the player that raised it.
            var player = new AudioStreamPlayer();
            player.Bus = VfxBus;
            player.Name = $"VfxPlayer_{i}";
            var error = player.Connect(AudioStreamPlayer.SignalName.Finished, Callable.From(() => OnVfxPlayerFinished(player)));
            // A failed connection would leave the player never returning to the pool, so startup
            // fails loudly instead.
            if (error != Error.Ok)
            {
                throw new ArgumentException($"Error connecting Finished signal for VfxPlayer_{i}: {error}");
            }
            _vfxContainer.AddChild(player);
            _vfxPlayerPool.Enqueue(player);
        }
    }
    
    #region Music Methods

    /// <summary>
    /// Plays background music from the specified path with optional looping.
    /// </summary>
    /// <param name="musicPath">Path to the music file.</param>
    /// <param name="loop">Whether to loop the music.</param>
    /// <param name="fadeIn">When nothing plays, start silent and fade in over CrossfadeDuration.</param>
    public void PlayMusic(string musicPath, bool loop = true, bool fadeIn = false)
    {
        if (string.IsNullOrEmpty(musicPath))
            throw new ArgumentNullException(nameof(musicPath), "Music path cannot be null or empty");
        
        // GD.Load caches resources, so repeated calls with the same path give the same stream
        // object, which lets the same-track check below match.
        var stream = GD.Load<AudioStream>(musicPath);
        if (stream == null)
            throw new NullReferenceException($"Audio stream not found at path: {musicPath}");
        
        PlayMusic(stream, loop, fadeIn);
    }
    
    /// <summary>
    /// Plays background music from the specified stream with optional looping.
    /// </summary>
    /// <param name="stream">Audio stream to play.</param>
    /// <param name="loop">Whether to loop the music.</param>
    /// <param name="fadeIn">When nothing plays, start silent and fade in over CrossfadeDuration.</param>
    public void PlayMusic(AudioStream stream, bool loop = true, bool fadeIn = false)
    {
        if (stream == null)
            throw new ArgumentNullException(nameof(stream), "Audio stream cannot be null");
        
        // Silently return if the same music is already playing, or is the one a crossfade brings in
        var playingPlayer = _isCrossfading ? _nextMusicPlayer : _currentMusicPlayer;
        if (playingPlayer.Stream == stream && playingPlayer.Playing)
        {
            return;
        }
        
        // If no music is playing, start playing normally
        if (!_currentMusicPlayer.Playing && !_isCrossfading)
        {
            SetStreamLoop(stream, loop);
            _currentMusicPlayer.Stream = stream;
            // Resets the volume, which a previous fade-out may have left at -80 dB.
            _currentMusicPlayer.VolumeDb = fadeIn ? -80f : 0;
            _currentMusicPlayer.Play();
            if (fadeIn)
            {
                _currentMusicTween?.Kill();
                _currentMusicTween = CreateTween();
                _currentMusicTween.TweenProperty(_currentMusicPlayer, "volume_db", 0f, CrossfadeDuration);
            }
        }
        else
        {
            // Otherwise, crossfade to the new music
            CrossfadeToMusic(stream, loop);
        }
    }
    
    /// <summary>
    /// Stops background music with an optional fade-out duration.
    /// </summary>
    /// <param name="fadeDuration">Duration of fade-out effect in seconds. Default is 1.0 seconds.</param>
    public void StopMusic(float fadeDuration = CrossfadeDuration)
    {
        // Nothing happens when no music is playing and no crossfade is running.
        if (!_currentMusicPlayer.Playing && !_isCrossfading)
            return;
        
        // Kill any existing music tween
        if (_currentMusicTween != null)
        {
            // Killing the old tween first keeps two tweens from driving volume_db on the same
            // player.
            _currentMusicTween.Kill();
            _currentMusicTween = null;
        }
        // A crossfade's fade-in would otherwise go on, swap the players and keep the incoming track
        _nextMusicTween?.Kill();
        _nextMusicTween = null;
        _nextMusicPlayer.Stop();
        _nextMusicPlayer.Stream = null;
        
        // Fade out and then stop the music
        _currentMusicTween = CreateTween();
        // -80 dB is used as silence; fadeDuration of zero jumps there right away before the
        // callback runs.
        _currentMusicTween.TweenProperty(_currentMusicPlayer, "volume_db", -80f, fadeDuration);
        _currentMusicTween.TweenCallback(Callable.From(() =>
        {
            _currentMusicPlayer.Stop();
            _currentMusicPlayer.Stream = null;
            // Clears the flag in case a crossfade was interrupted by this stop, since its own
            // callback may never run.
            _isCrossfading = false;
        }));
    }
    
    #endregion
    
    #region VFX Methods
    
    /// <summary>
    /// Plays a sound effect from the specified path with optional volume control.
    /// </summary>
    /// <param name="soundPath">Path to the sound effect file.</param>
    /// <param name="volumeDb">Volume in decibels. Default is 0 dB (full volume).</param>
    public void PlayVfx(string soundPath, float volumeDb = 0.0f)
    {
        if (string.IsNullOrEmpty(soundPath))
            throw new ArgumentNullException(nameof(soundPath), "Sound path cannot be null or empty");
        
        var stream = GD.Load<AudioStream>(soundPath);
        if (stream == null)
            throw new NullReferenceException($"Audio stream not found at path: {soundPath}");
        
        PlayVfx(stream, volumeDb);
    }
    
    /// <summary>
    /// Plays a sound effect from the specified stream with optional volume control.
    /// Uses an object pool to avoid memory leaks from constantly creating new players.
    /// </summary>
    /// <param name="stream">Audio stream to play.</param>
    /// <param name="volumeDb">Volume in decibels. Default is 0 dB (full volume).</param>
    public void PlayVfx(AudioStream stream, float volumeDb = 0.0f)
    {
        if (stream == null)
            throw new ArgumentNullException(nameof(stream), "Audio stream cannot be null");
        
        AudioStreamPlayer player = null;
        
        // Try to reuse a player from the pool
        if (_vfxPlayerPool.Count > 0)
        {
            player = _vfxPlayerPool.Dequeue();
        }
        else
        {
            // Create a new player if pool is empty
            player = new AudioStreamPlayer();
            player.Bus = VfxBus;
            // The name comes from the active count, so two dynamic players can ask for the same
            // name; Godot then renames the second one.
            player.Name = $"VfxPlayer_Dynamic_{_activeVfxPlayers.Count}";
            
            // Connect the finished signal
            var error = player.Connect(AudioStreamPlayer.SignalName.Finished, 
                                       Callable.From(() => OnVfxPlayerFinished(player)));
            if (error != Error.Ok)
            {
                throw new ArgumentException($"Error connecting Finished signal for dynamic VfxPlayer: {error}");
            }
            
            _vfxContainer.AddChild(player);
        }
        
        // Configure and play
        player.Stream = stream;
        player.VolumeDb = volumeDb;
        player.Play();
        
        // Track active players
        _activeVfxPlayers.Add(player);
    }
    
    #endregion
    
    #region Volume Presets Methods
    
    /// <summary>
    /// Mutes or unmutes the music bus.
    /// </summary>
    /// <param name="muted">Whether to mute the music.</param>
    public void SetMusicMuted(bool muted)
    {
        int busIndex = AudioServer.GetBusIndex(MusicBus);
        if (busIndex == -1)
            throw new InvalidOperationException("Music bus 'Music' not found");
        
        AudioServer.SetBusMute(busIndex, muted);
    }
    
    /// <summary>
    /// Gets whether the music bus is muted.
    /// </summary>
    /// <returns>True if music is muted, false otherwise.</returns>
    public bool IsMusicMuted()
    {
        int busIndex = AudioServer.GetBusIndex(MusicBus);
        if (busIndex == -1)
            throw new InvalidOperationException("Music bus 'Music' not found");
        
        return AudioServer.IsBusMute(busIndex);
    }
    
    /// <summary>
    /// Mutes or unmutes the VFX (sound effects) bus.
    /// </summary>
    /// <param name="muted">Whether to mute VFX.</param>
    public void SetVfxMuted(bool muted)
    {
        int busIndex = AudioServer.GetBusIndex(VfxBus);
        if (busIndex == -1)
            throw new InvalidOperationException("VFX bus 'VFX' not found");
        
        AudioServer.SetBusMute(busIndex, muted);
    }
    
    /// <summary>
    /// Gets whether the VFX (sound effects) bus is muted.
    /// </summary>
    /// <returns>True if VFX is muted, false otherwise.</returns>
    public bool IsVfxMuted()
    {
        int busIndex = AudioServer.GetBusIndex(VfxBus);
        if (busIndex == -1)
            throw new InvalidOperationException("VFX bus 'VFX' not found");
        
        return AudioServer.IsBusMute(busIndex);
    }
    
    #endregion
    
    #region Volume Control Methods
    
    /// <summary>
    /// Sets the volume of the music bus.
    /// </summary>
    /// <param name="volumeDb">Volume in decibels.</param>
    public void SetMusicVolume(float volumeDb)
    {
        int busIndex = AudioServer.GetBusIndex(MusicBus);
        if (busIndex == -1)
            throw new InvalidOperationException("Music bus 'Music' not found");
        
        AudioServer.SetBusVolumeDb(busIndex, volumeDb);
    }
    
    /// <summary>
    /// Sets the volume of the VFX bus.
    /// </summary>
    /// <param name="volumeDb">Volume in decibels.</param>
    public void SetVfxVolume(float volumeDb)
    {
        int busIndex = AudioServer.GetBusIndex(VfxBus);
        if (busIndex == -1)
            throw new InvalidOperationException("VFX bus 'VFX' not found");
        
        AudioServer.SetBusVolumeDb(busIndex, volumeDb);
    }
    
    #endregion
    
    #region Helper Methods
    
    /// <summary>
    /// Helper method to set the loop property of an audio stream.
    /// </summary>
    /// <param name="stream">The audio stream to set the loop on.</param>
    /// <param name="loop">Whether the stream should loop.</param>
    private void SetStreamLoop(AudioStream stream, bool loop)
    {
        // Looping is only set for Ogg Vorbis and MP3 streams; other stream types keep whatever
        // loop setting they already have.
        if (stream is AudioStreamOggVorbis oggStream)
        {
            // This changes the shared resource, so other users of the same loaded stream see the
            // new loop flag.
            oggStream.Loop = loop;
        }
        else if (stream is AudioStreamMP3 mp3Stream)
        {
            mp3Stream.Loop = loop;
        }
    }
    
    #endregion
    
    /// <summary>
    /// Performs a crossfade to new music with smooth volume transitions.
    /// </summary>
    /// <param name="stream">The new music stream to crossfade to.</param>
    /// <param name="loop">Whether the new music should loop.</param>
    private void CrossfadeToMusic(AudioStream stream, bool loop)
    {
        // Set first so PlayMusic and StopMusic treat the service as busy while both players are in
        // use.
        _isCrossfading = true;
        
        // Kill any existing tweens
        if (_currentMusicTween != null)
        {
            _currentMusicTween.Kill();
            _currentMusicTween = null;
        }
        // A crossfade started during another one kills both tweens, leaving the players at
        // whatever volume they had reached.
        if (_nextMusicTween != null)
        {
            _nextMusicTween.Kill();
            _nextMusicTween = null;
        }
        
        // Set up the next music player
        SetStreamLoop(stream, loop);
        _nextMusicPlayer.Stream = stream;
        // The incoming track starts silent at -80 dB and rises to 0 dB over CrossfadeDuration, 1
        // second, while the outgoing one falls over the same second.
        _nextMusicPlayer.VolumeDb = -80;
        _nextMusicPlayer.Play();
        
        // Fade out current music
        _currentMusicTween = CreateTween();
        _currentMusicTween.TweenProperty(_currentMusicPlayer, "volume_db", -80f, CrossfadeDuration);
        
        // Fade in next music
        _nextMusicTween = CreateTween();
        _nextMusicTween.TweenProperty(_nextMusicPlayer, "volume_db", 0f, CrossfadeDuration);
        
        // Clean up after crossfade
        _nextMusicTween.TweenCallback(Callable.From(() =>
        {
            // Swap the players
            var temp = _currentMusicPlayer;
            // After the swap, _currentMusicPlayer always refers to the audible track, and later
            // calls act on that one.
            _currentMusicPlayer = _nextMusicPlayer;
            _nextMusicPlayer = temp;
            
            // Stop the old player
            _nextMusicPlayer.Stop();
            _nextMusicPlayer.Stream = null;
            
            _isCrossfading = false;
        }));
    }
    
    /// <summary>
    /// Called when a VFX player finishes playing.
    /// Returns the player to the pool for reuse.
    /// </summary>
    /// <param name="player">The player that finished.</param>
    private void OnVfxPlayerFinished(AudioStreamPlayer player)
    {
        // Guards against a Finished signal from a player that was already returned, so one player
        // never sits in the pool twice.
        if (!_activeVfxPlayers.Contains(player))
            return;
            
        _activeVfxPlayers.Remove(player);
        
        // Clear the stream resource reference
        player.Stream = null;
        
        // Return to pool for reuse
        _vfxPlayerPool.Enqueue(player);
    }
}
