/*
 * Holds one playback step: a WAV file path and the milliseconds to sleep after it plays.
 */
namespace TelreBex
{
    public class VoiceModel
    {
        private string path;
        private int interval;
        public string Path
        {
            get { return path; }
            set { path = value; }
        }
        public int Interval
        {
            get { return interval; }
            set { interval = value; }
        }
    }
}
