/*
 * Plays one looping background track through a shared NAudio WaveOutEvent. Play tears down the
 * previous output and reader before opening the new URL. When the current output stops on its own
 * while still marked as playing, the handler starts the same URL again. Dispose clears that mark
 * and unhooks the handler first, so a deliberate stop does not restart playback.
 */
using NAudio.Wave;

namespace soldavik.Utils
{
    public class NAudioBgmPlayerUtil
    {
        private static readonly NAudioBgmPlayerUtil instance = new NAudioBgmPlayerUtil();
        private IWavePlayer player;
        private MediaFoundationReader reader;
        private string _url;
        private bool _isPlaying = false;
        private NAudioBgmPlayerUtil()
        {
            this.player = new WaveOutEvent();
        }

        public void Play(string url)
        {
            // Disposing first means a second Play replaces the current track rather than mixing
            // with it.
            this.Dispose();
            _url = url;
            //判断播放状态
            if (player != null && player.PlaybackState != PlaybackState.Stopped)
            {
              
                this.player?.Stop();
                this.player?.Dispose();
            }
            reader = new MediaFoundationReader(url);
            player = new WaveOutEvent();
            player.Init(reader);

            player.PlaybackStopped += OnPlaybackStopped;
            this.player?.Play();
            _isPlaying = true;

        }
        public void Dispose()
        {
            _isPlaying = false;
            if (player != null) { 
            // Unhooked before Stop so that the stop event from this output cannot trigger a
            // replay.
            player.PlaybackStopped -= OnPlaybackStopped;
            this.player?.Stop();
            this.player?.Dispose();
            this.player = null;
            this.reader?.Dispose();
              this.reader = null;
              _isPlaying = false;

            }
        }

        private void OnPlaybackStopped(object sender, StoppedEventArgs e)
        {
            // Events from an output that has since been replaced are ignored.
            if (sender != player) return;
            if (_isPlaying)
            {
                // Restarts from the beginning, which is how the track loops; a stop caused by an
                // error restarts it the same way.
                this.Play(_url);
            }
        }

        public static NAudioBgmPlayerUtil Instance { get => instance; }



    }
}
