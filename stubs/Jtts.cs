// Stand-in for the jTTS text-to-speech engine, written for this project from the calls in
// SvcManager. There is no speech here: jTTS_Play writes "[tts] <text>" to standard output, the
// configuration and parameters are only kept in memory, and every call returns 0 (success).
namespace TelreBex
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Text-to-speech calls that print the text instead of speaking it.
    /// </summary>
    public static class Jtts
    {
        private static readonly object lck = new object();
        private static readonly Dictionary<int, uint> parameters = new Dictionary<int, uint>();
        private static JTTS_CONFIG current;

        /// <summary>
        /// Engine configuration; only the code page is used.
        /// </summary>
        public struct JTTS_CONFIG
        {
            public ushort nCodePage;
        }

        public static int jTTS_Init(string libPath, string serialNo)
        {
            return 0;
        }

        public static int jTTS_Get(out JTTS_CONFIG config)
        {
            lock (lck)
            {
                config = current;
            }
            return 0;
        }

        public static int jTTS_Set(ref JTTS_CONFIG config)
        {
            lock (lck)
            {
                current = config;
            }
            return 0;
        }

        public static int jTTS_SetParam(int param, uint value)
        {
            lock (lck)
            {
                parameters[param] = value;
            }
            return 0;
        }

        public static int jTTS_Play(string text, int flag)
        {
            lock (lck)
            {
                Console.WriteLine("[tts] " + text);
            }
            return 0;
        }
    }
}
