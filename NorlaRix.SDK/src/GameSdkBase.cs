/*
 * Abstract surface handed to plugins: nullable callback properties for play, beatmap, volume, mod
 * and editor events that stay null until assigned, plus abstract members giving the current
 * beatmap and mods and showing notifications.
 */
using NorlaRix.Common.Beatmaps;
using NorlaRix.Common.Enums;
using osu.Framework.Graphics;
using System;

namespace NorlaRix.SDK
{
    public abstract class GameSdkBase
    {
        public Action? OnPlayStart { get; set; }
        public Action? OnPlayExited { get; set; }
        public Action? OnPlayFinished { get; set; }
        public Action? OnPlayFailed { get; set; }
        public Action? OnPlayPaused { get; set; }
        public Action? OnPlayResumed { get; set; }
        public Action? OnBeatmapChanged { get; set; }
        public Action<double, double>? OnVolumeChanged { get; set; }
        public Action? OnModsChanged { get; set; }
        public Action? OnEditorOpened { get; set; }
        public Action? OnEditorExited { get; set; }
        public abstract CommonBeatmap CurrentBeatmap { get; }
        public abstract Mods CurrentMods { get; }
        public abstract void ShowAlert(string text, float duration = 5000, NotificationType type = NotificationType.Info);
        /// <summary>
        /// Unlike ShowAlert, takes an explicit colour, an optional action and a flag for keeping
        /// the notification; duration still defaults to 5000.
        /// </summary>
        public abstract void ShowMessage(string text, Colour4 colour, float duration = 5000, Action? action = null, bool storeNotification = true);
    }
}
