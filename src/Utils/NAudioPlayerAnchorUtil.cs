/*
 * Plays anchor audio through one shared WaveOutEvent and reports stops through
 * Common.Delegate_PlayAnchorStopped. Play stops the main and background players and this one
 * before opening the URL, and isSynth decides whether a natural end is reported. Dispose sends "1"
 * when it stops an existing output. The stop handler sends "0" only for synthesized playback that
 * ended on its own.
 */
using NAudio.Wave;

namespace soldavik.Utils
{
    public class NAudioPlayerAnchorUtil
    {
        private static readonly NAudioPlayerAnchorUtil instance = new NAudioPlayerAnchorUtil();
        private IWavePlayer player;
        private MediaFoundationReader reader;
        private bool _isPlaying = false;
        /// <summary>
        /// Dispose sets this flag to true; Play clears it right after disposing.
        /// </summary>
        private bool _isSwitchPlayer = true;
        private bool _isSynth = false;
        private NAudioPlayerAnchorUtil()
        {
            
            this.player = new WaveOutEvent();
        }

        public void Play(string url,bool isSynth= false)
        {
            NAudioPlayerUtil.Instance.Dispose();
            NAudioBgmPlayerUtil.Instance.Dispose();
            this.Dispose();
           
             // This must come after this.Dispose(), which sets the flag to true, so the new output
             // starts with it false.
             _isSwitchPlayer = false;
             // Stored on each Play call, so a later non-synth Play turns off stop reports.
             _isSynth = isSynth;
            //判断播放状态
            if (player != null && player.PlaybackState != PlaybackState.Stopped)
            {

                this.player?.Stop();
                this.player?.Dispose();
                _isSwitchPlayer = true;
                Common.Delegate_PlayAnchorStopped.Send = "1";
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
            if (player != null) {
                _isPlaying = false;
                _isSwitchPlayer = true;
                // Unhooked before Stop, so an explicit stop sends "1" and not "0".
                player.PlaybackStopped -= OnPlaybackStopped;
                this.player?.Stop();
                this.player?.Dispose();
                this.player = null;
                this.reader?.Dispose();
                this.reader = null;
                _isPlaying = false;
                _isSwitchPlayer = true;
                Common.Delegate_PlayAnchorStopped.Send = "1";

            }

            
          
        }

        private void OnPlaybackStopped(object sender, StoppedEventArgs e)
        {
            if (sender != player) return; 
            // Non-synth playback ends with no report. For synth playback, a set switch flag
            // swallows one stop event and is cleared, and only a stop with the flag clear sends
            // "0".
            if (!_isSynth)
                return;// 不是合成的不关心停止消息，因为是全部放完的模式，
            else if (_isSwitchPlayer)
            {
                _isSwitchPlayer = false;return; //切换过了，停止消息不再关心
            }
            else if (_isPlaying)
            {


                Common.Delegate_PlayAnchorStopped.Send = "0";//停止消息


            }

        }

       public static NAudioPlayerAnchorUtil Instance { get => instance; }



    }
}
