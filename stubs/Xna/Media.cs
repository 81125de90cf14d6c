// Stands in for XNA 4.0's Microsoft.Xna.Framework.Media: a silent MediaPlayer that keeps its state.
using System;

namespace Microsoft.Xna.Framework.Media
{
    public enum MediaState
    {
        Stopped,
        Playing
    }

    public sealed class Song
    {
        internal Song()
        {
        }
    }

    public static class MediaPlayer
    {
        private static float volume = 1.0f;

        public static event EventHandler<EventArgs> MediaStateChanged;

        public static bool IsRepeating { get; set; }

        public static MediaState State { get; private set; }

        // Kept within 0..1.
        public static float Volume
        {
            get { return volume; }
            set { volume = Math.Max(0.0f, Math.Min(1.0f, value)); }
        }

        /// <summary>
        /// The song is ignored and no sound is made: only State becomes Playing, raising
        /// MediaStateChanged on a change.
        /// </summary>
        public static void Play(Song song)
        {
            SetState(MediaState.Playing);
        }

        public static void Stop()
        {
            SetState(MediaState.Stopped);
        }

        private static void SetState(MediaState state)
        {
            if (State == state)
                return;
            State = state;
            EventHandler<EventArgs> handler = MediaStateChanged;
            if (handler != null)
                handler(null, EventArgs.Empty);
        }
    }
}
