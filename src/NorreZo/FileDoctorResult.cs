using System;
using System.IO;
using System.IO.Compression;
using NAudio.Wave;
using NAudio.MediaFoundation;
using NAudio.Lame;
using TagLibFile = TagLib.File;
using TagLib;

namespace NorreZo
{
    [Serializable]
    public sealed class FileDoctorResult
    {
        public DateTime DateTime;
        public string FilePath = "";
        public string TriggerReason = "Manual analysis";
        public string Classification = "SUSPICIOUS";
        public string Diagnosis = "";
        public string RepairAction = "None";
        public string Validation = "Not attempted";
        public string FinalResult = "";
        public double DurationSeconds;
        public int SampleRate;
        public int Channels;
        public long FileSize;
        public uint Year;
        public string Artist = "";
        public string Title = "";
        public string Album = "";
        /// <summary>
        /// Silence lengths are in seconds, measured at the start, at the end and at the longest gap
        /// inside the audio.
        /// </summary>
        public double LeadingSilenceSeconds;
        public double TrailingSilenceSeconds;
        public double LongestInternalSilenceSeconds;
        public string ArchivePath = "";
    }
}
