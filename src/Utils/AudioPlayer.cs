/*
 * Singleton preview player for the tool pages. Each Play first disposes the previous reader and
 * output device, then opens the URL through Media Foundation and starts a new WaveOutEvent, so
 * only one clip plays at a time. _isPlaying is set only by Play and cleared only by Dispose.
 */
using NAudio.Wave;

namespace soldavik.Utils
{
    /// <summary>
    /// 工具页面的试听播放器
    /// </summary>
    public class AudioPlayer
    {
        public static AudioPlayer Instance { get; } = new AudioPlayer();
        public bool _isPlaying = false;
        public IWavePlayer player = new WaveOutEvent();
        private MediaFoundationReader reader;

        private AudioPlayer()
        {
        }

        public void Play(string url, bool isSynth = false)
        {
            Dispose();
            reader = new MediaFoundationReader(url);
            player = new WaveOutEvent();
            player.Init(reader);
            player.Play();
            _isPlaying = true;
        }

        public void Dispose()
        {
            _isPlaying = false;
            player?.Stop();
            player?.Dispose();
            reader?.Dispose();
            reader = null;
        }
    }
}
