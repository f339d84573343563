// Stand-in for FfmpegSdk (no package served): each tool runs the ffmpeg on PATH and
// answers true only when ffmpeg exited 0 and wrote the output file; a run that encodes
// nothing (e.g. a cut past the end) makes ffmpeg exit 1 through -abort_on empty_output.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace FfmpegSdk
{
    public static class FFmpegUtil
    {
        public static bool CutAudio(string src, string dst, string start, string end)
        {
            return Run("-i", src, "-ss", start, "-to", end, dst);
        }

        public static bool Splicing(string first, string second, string dst, string delaySeconds)
        {
            return Run("-i", first, "-i", second, "-filter_complex",
                "[0:a]aresample=44100,aformat=channel_layouts=stereo,apad=pad_dur=" + delaySeconds + "[a0];"
                + "[1:a]aresample=44100,aformat=channel_layouts=stereo[a1];[a0][a1]concat=n=2:v=0:a=1", dst);
        }

        public static bool AddBgm(string voice, string bgm, string dst, string voiceVolume, string bgmVolume, int delaySeconds, int totalSeconds)
        {
            return Run("-i", voice, "-stream_loop", "-1", "-i", bgm, "-filter_complex",
                "[0:a]volume=" + voiceVolume + ",adelay=" + (delaySeconds * 1000) + ":all=1[v];[1:a]volume=" + bgmVolume
                + "[b];[v][b]amix=inputs=2:duration=longest:normalize=0", "-t", totalSeconds.ToString(CultureInfo.InvariantCulture), dst);
        }

        public static bool Extract(string src, string dst, string sampleRate, string kbps, string channelMode)
        {
            string channels = channelMode == "1" ? "1" : channelMode == "2" ? "2" : null;
            return channels == null
                ? Run("-i", src, "-vn", "-ar", sampleRate, "-b:a", kbps + "k", dst)
                : Run("-i", src, "-vn", "-ar", sampleRate, "-b:a", kbps + "k", "-ac", channels, dst);
        }

        public static bool ExtractAudio(string video, string dst)
        {
            return Run("-i", video, "-vn", dst);
        }

        public static bool Volume(string src, string dst, string factor)
        {
            return Run("-i", src, "-af", "volume=" + factor, dst);
        }

        public static bool Shorten(string src, string dst, int pauseMilliseconds)
        {
            string seconds = (pauseMilliseconds / 1000.0).ToString(CultureInfo.InvariantCulture);
            return Run("-i", src, "-af", "silenceremove=stop_periods=-1:stop_duration=" + seconds + ":stop_silence=" + seconds + ":stop_threshold=-50dB", dst);
        }

        public static bool Format(string src, string dst)
        {
            return Run("-i", src, dst);
        }

        public static bool Md5(string src, string dst)
        {
            return Run("-i", src, "-map", "0", "-map", "-0:d?", "-c", "copy", "-metadata", "comment=" + Guid.NewGuid().ToString("N"), dst);
        }

        private static bool Run(params string[] args)
        {
            string dst = args[args.Length - 1];
            try
            {
                var info = new ProcessStartInfo("ffmpeg")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                info.ArgumentList.Add("-nostdin");
                info.ArgumentList.Add("-y");
                info.ArgumentList.Add("-abort_on");
                info.ArgumentList.Add("empty_output");
                foreach (string arg in args) info.ArgumentList.Add(arg);
                using (var process = Process.Start(info))
                {
                    process.StandardInput.Close();
                    process.OutputDataReceived += (s, e) => { };
                    process.ErrorDataReceived += (s, e) => { };
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    process.WaitForExit();
                    return process.ExitCode == 0 && File.Exists(dst) && new FileInfo(dst).Length > 0;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
