/*
 * Native player controls: play, pause, stop, seek in seconds, a seekbar toggle, and a bool event
 * on full-screen change.
 */
using System;

namespace Sydavex.MediaPlayer.Interfaces
{
    public interface INativePlayer
    {
        event EventHandler<bool> FullScreenStatusChanged;
        bool IsSeekbarVisible { get; }
        int Duration { get; }
        int CurrentPosition { get; }
        void Play();
        void Pause();
        void Stop();
        void Seek(int seconds);
        void DisplaySeekbar(bool value);
    }
}
