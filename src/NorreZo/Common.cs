/*
 * Defines a record of a single ad play with its client, event, file and source details, plus fixed
 * product identity values: display and folder names, the single-instance mutex name, the app model
 * ID, and data folder paths built under the user's roaming or local application data.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Windows.Forms;
using NorreZo;
using NAudio.CoreAudioApi;
using NAudio.Lame;
using NAudio.Wave;
using TagLib;
using Microsoft.Web.WebView2.Core;
using BrabeRixLicensing;

namespace NorreZo
{
    /// <summary>
    /// Every property has a public getter and setter, so serializers that need a settable property
    /// for each field can rebuild a record.
    /// </summary>
    [Serializable]
    public class AdPlayRecord
    {
        public DateTime PlayedAt { get; set; }
        public string Client { get; set; }
        public string Event { get; set; }
        public string File { get; set; }
        public bool Manual { get; set; }
        public string Source { get; set; }
        public string Note { get; set; }
        public string ImportedFrom { get; set; }
    }

    static class AppEdition
    {
        internal const string ProductName = "BrabeRix";
        internal const string DataFolderName = "BrabeRix";
        internal const string DefaultRecordingPrefix = "BRABERIX";
        internal const string DefaultRecordingFolderName = "BrabeRix Recordings";
        // Shared deliberately: only one BrabeRix instance directs the audio
        // engine at a time, whichever folder the customer installed it into.
        internal const string InstanceMutexName = @"Local\NORREZO_SINGLE_AUDIO_ENGINE";
        internal const string AppUserModelId = "ZalnoNo.BrabeRix.Desktop";
        internal static readonly bool Production = false;
        /// <summary>
        /// The folder paths are recomputed on each access; LiveDataFolder resolves to the same
        /// roaming path as DataFolder.
        /// </summary>
        internal static string DataFolder => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), DataFolderName);
        internal static string LocalDataFolder => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), DataFolderName);
        internal static string LiveDataFolder => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), DataFolderName);
    }
}
