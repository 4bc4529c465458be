/*
 * Holds the outcome of one file analysis: why it ran, the verdict, repair and validation status,
 * audio properties, tag text, silence measurements and an archive path. Its string properties
 * start non-null.
 */
using System;
using System.IO;
using System.IO.Compression;
using NAudio.Wave;
using NAudio.Lame;
using TagLibFile = TagLib.File;
using TagLib;

namespace NorreZo
{
    /// <summary>
    /// Marked serializable so whole result records can be serialized.
    /// </summary>
    [Serializable]
    public sealed class FileDoctorResult
    {
        public DateTime DateTime { get; set; }
        public string FilePath { get; set; } = "";
        /// <summary>
        /// Until set, a record reads as a manual analysis classed SUSPICIOUS, with no repair and
        /// validation not attempted.
        /// </summary>
        public string TriggerReason { get; set; } = "Manual analysis";
        public string Classification { get; set; } = "SUSPICIOUS";
        public string Diagnosis { get; set; } = "";
        public string RepairAction { get; set; } = "None";
        public string Validation { get; set; } = "Not attempted";
        public string FinalResult { get; set; } = "";
        public double DurationSeconds { get; set; }
        public int SampleRate { get; set; }
        public int Channels { get; set; }
        public long FileSize { get; set; }
        public uint Year { get; set; }
        public string Artist { get; set; } = "";
        public string Title { get; set; } = "";
        public string Album { get; set; } = "";
        /// <summary>
        /// Silence lengths are in seconds.
        /// </summary>
        public double LeadingSilenceSeconds { get; set; }
        public double TrailingSilenceSeconds { get; set; }
        public double LongestInternalSilenceSeconds { get; set; }
        public string ArchivePath { get; set; } = "";
    }
}
