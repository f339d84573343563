/*
 * Plays one dialogue clip at a time through a shared WaveOutEvent and reports its stops through
 * Common.Delegate_DialoguePlayStopped. Play first stops this player and the main, anchor and
 * background players, so only the clip is heard. Send is set to "1" when Dispose stops an existing
 * output, and to "0" when the output stops by itself while playing.
 */
using NAudio.Wave;

namespace soldavik.Utils
{
    public class NAudioDialoguePlayerUtil
    {
       public static readonly NAudioDialoguePlayerUtil instance = new NAudioDialoguePlayerUtil();
        private IWavePlayer player;
        private MediaFoundationReader reader;
      private string _url;
        private bool _isPlaying = false;
        private NAudioDialoguePlayerUtil()
        {
            this.player = new WaveOutEvent();
        }

        public void Play(string url)
        {
            this.Dispose();
            NAudioPlayerUtil.Instance.Dispose();
            NAudioPlayerAnchorUtil.Instance.Dispose();
            NAudioBgmPlayerUtil.Instance.Dispose();
            _url = url;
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
            // Incremented on every call, even when there is no output, so a value captured earlier
            // stops matching after any later Dispose.
            PlaybackVersion++;
            if (player != null) {
                _isPlaying = false;
                // Unhooked before Stop, so an explicit stop reports only "1" and never the "0" of
                // a natural end.
                player.PlaybackStopped -= OnPlaybackStopped;
                this.player?.Stop();
                this.player?.Dispose();
                this.player = null;
                this.reader?.Dispose();
                this.reader = null;
                // Stopping a dialogue output also stops background music.
                NAudioBgmPlayerUtil.Instance.Dispose();
              
                _isPlaying = false;
                // Sent only when an output existed; calling Dispose while idle sends nothing.
                Common.Delegate_DialoguePlayStopped.Send = "1";

            }
            
        }

       

        private void OnPlaybackStopped(object sender, StoppedEventArgs e)
        {
            if (sender != player) return;
            if (_isPlaying)
            {
               
                Common.Delegate_DialoguePlayStopped.Send = "0";
            }
        }

        public static NAudioDialoguePlayerUtil Instance { get => instance; }
        public int PlaybackVersion { get; private set; }
        /// <summary>
        /// Reflects the real PlaybackState, so it turns false as soon as output ends, while
        /// _isPlaying stays true until the next Dispose.
        /// </summary>
        public bool IsPlaying => player != null && player.PlaybackState == PlaybackState.Playing;
    }
}
