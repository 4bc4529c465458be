using System;
using System.Collections.Generic;

namespace NorreZo
{
    /// <summary>
    /// Whole saved profile for the program. Field initialisers are the defaults a fresh profile
    /// starts with, and any field missing from an older saved file keeps that default.
    /// </summary>
    [Serializable]
    public class AppProfile
    {
        // Local program mute while a voice track plays. When true, the voice-track
        // duck for PLUG decks also mutes their track while the voice plays.
        // Off by default.
        public bool VoiceTrackMuteLocalProgram;

        // Cart-wall layout lock, saved with the user's other settings.
        //
        // Default false, deliberately: an older setup that has never seen this
        // option keeps behaving exactly as it always has.
        public bool DeckLayoutLocked;

        // MIC into TALK when the internal ON AIR mixer is active.
        public bool MicMixerSendsProgram;

        public int HeaderClockOffsetHours; // display offset for the header clock (hours, negative = behind)

        public string RecordingFormat = "WAV";    // WAV or MP3
        public int RecordingBitrate = 192;        // MP3 recorder bitrate in kbps
        public string DailyCsvLogFolder = "";     // optional daily CSV activity log folder

        public string CartwallDisplayMode = "Embedded"; // Embedded or Drawer
        public string CartwallDrawerEdge = "Right";     // Right or Left
        public string CartwallTabColor = "Blue";        // Related, Program, Music, Voice, Effects, Red, Green, Blue, Yellow, Gray, Black

        public string StationName = "";
        public string CallLetters = "";
        public int BrandingFontSize = 16;     // station name font size
        public string HeaderLogoFile = "";    // header logo image file
        public bool ShowHeaderLogo = true;    // logo on the header
        public string HeaderLogoSource = "";  // original logo image
        public bool HeaderLogoRemoveWhite = true; // remove opaque white background around the logo
        public bool HeaderLogoRight;
        public bool ClockShowsHourRemaining; // clock shows the time remaining in the hour
        public bool EventSchedulerUsesNorreZoClock;

        public string PlaylistBuilderPath = "";
        public string HeaderPanelOrder = "";  // order of the header pieces
        public bool EventsAutoOnEnabled = true;
        public int EventsAutoOnMinutes = 30;

        public string ThemeName = "BrabeRix Studio";
        public string ThemeAccent = "";

        public bool WeatherShowInHeader;
        public double WeatherLatitude;
        public double WeatherLongitude;
        public bool WeatherUseNearbyStationForMissingData;
        public bool WeatherShowNoneInHeader;
        public bool WeatherPostCurrent = true;
        public bool WeatherPostToday = true;
        public bool WeatherPostThreeDay = true;
        public bool WeatherPostAlerts = true;
        public bool WeatherPostEmojis = true;
        public bool WeatherPostSun = true;
        public bool WeatherPostSignOffOn = true;
        public string WeatherPostSignOff = "";
        public int CrossfadeSeconds = 4;

        public bool MetadataTextEnabled;
        public string MetadataTextPath = "";
        public string RecordingFolder = "";
        public string RecordingPrefix = "BRABERIX";
        public bool RecordingIncludeDate = true;
        public bool RecordingIncludeTime = true;
        public bool RecordingSegments;
        public int RecordingSegmentNext = 1;
        public int RecordingSegmentLastNumber;
        public string RecordingSegmentLastPath = "";
        public DateTime LoadedPlaylistDateTime;
        public int LoadedPlaylistOriginalTrackCount;
        public int LoadedPlaylistStartIndex;

        /// <summary>
        /// Index into a list of duck levels, not a level in dB; 2 picks the third entry.
        /// </summary>
        public int AutoDuckLevelIndex = 2;
        public int PlaylistFontSize = 9;
        public int CartFontSize = 9;
        /// <summary>
        /// Widths stored by column position. An empty list leaves the grid at its own column
        /// widths.
        /// </summary>
        public List<int> PlaylistColumnWidths = new List<int>();
        public List<int> PlaylistColumnDisplayIndexes = new List<int>();
        public int PlaylistSplitterDistance;
        /// <summary>
        /// Splitter position as a fraction of the available size, kept beside the pixel distance so
        /// the split can follow a resized window.
        /// </summary>
        public double PlaylistSplitterRatio;

        public string LastMicrophoneName = "";
        public bool AdReportIncludeFiles;
        public List<string> AdClients = new List<string>();
        public bool AdPlaysNeedStream = true;
        public bool AdReportIncludeNotes = true;
        public bool ShowOnAir;
        public int MainResumeIndex;
        public bool Repeat;
        public bool GoLiveOnStartup;
        public bool PlayPlaylistOnStartup;
        public bool ShufflePlaylistOnStartup;
        public bool ShuffleSeparatedOnStartup;
        public int ArtistSeparationMinutes;
        public bool CrossfadeOnStartup;
        public bool RepeatOnStartup;

        public bool SilenceDetectorEnabled;
        /// <summary>
        /// Level in dBFS, so it is negative; audio staying below -45 for SilenceDelaySeconds (15)
        /// counts as silence.
        /// </summary>
        public int SilenceThresholdDb = -45;
        public int SilenceDelaySeconds = 15;
        /// <summary>
        /// Held as the display text of the chosen action, so it must match that text exactly.
        /// </summary>
        public string SilenceRecoveryAction = "Play Next Track";
        public bool WatchdogEnabled = true;
        public string BackupPlaylistPath = "";
        public string BackupDriveRoot = "";
        public bool BackupPlaylistEnabled;
        public bool BackupActive;
        public int BackupMainResumeIndex;
        public DateTime BackupMainLoadedDateTime;
        public int BackupMainLoadedCount;
        public int BackupMainLoadedStartIndex;
        public string BackupMainLoadedName = "";

        // CPU load alerts
        public bool CpuAlertHigh = true;
        public bool CpuAlertVeryHigh = true;
        public bool CpuAlertCritical = true;
        public bool CpuAlertsDisabled;
        public bool CpuAlertModerate;
        public bool CpuAlertElevated;
        public int CpuAlertCooldownMinutes = 10;

        public string FileDoctorMode = "ANALYZE ONLY";
        public string FileDoctorArchiveFolder = "";
        public int FileDoctorRepairBitrate = 192;
        public int FileDoctorSilenceThresholdDb = -50;
        public int FileDoctorMinimumSilenceSeconds = 3;
        /// <summary>
        /// Seconds of audio kept before and after a cut silence, as decimals so a quarter second is
        /// stored exactly.
        /// </summary>
        public decimal FileDoctorPreserveBeforeSeconds = 0.25m;
        public decimal FileDoctorPreserveAfterSeconds = 0.5m;
        public string FileDoctorArchiveRetention = "KEEP FOREVER";
        public int FileDoctorArchiveRetentionValue = 30;

        // locks the Silence Detector panel like the deck-layout and encoder
        // locks. Off by default.
        public bool SilenceDetectorSettingsLocked;

        /// <summary>
        /// One lock flag per encoder entry, matched by position in the encoder list.
        /// </summary>
        public List<bool> EncoderInformationLocks = new List<bool>();

        // streaming encoders
        public List<EncoderSettings> Encoders = new List<EncoderSettings>();
        /// <summary>
        /// Set once the separate Encoder..Encoder8 fields have been moved into the Encoders list,
        /// so the move does not run again and add duplicates.
        /// </summary>
        public bool EncoderListMigrated;

        /// <summary>
        /// One-time flag, so the prefix rename runs once and a prefix the user chose later is left
        /// alone.
        /// </summary>
        public bool RecordingPrefixRebranded; // one-time: default prefix changed from NORREZO

        // locks every entry on the ENCODERS page. Off by default.
        public bool EncoderSettingsLocked;

        // SHOW NOTES state.
        public int ShowNotesState;
        public bool ShowNotesPrintPagePerNote; // print one note per page instead of tiled cards

        public bool SettingsShowAdvanced; // show every settings tab vs core tabs only
        public string ShowNotesPrinter = "";    // last chosen printer for the notes print
        public List<string> HeaderNavigationOrder = new List<string>();
        public List<HeaderNavigationColorSetting> HeaderNavigationColors = new List<HeaderNavigationColorSetting>();

        // schedule: per-column settings and last sort
        public string ScheduleSortColumn = "Group";
        public bool ScheduleSortDescending;
        public List<string> ScheduleColumnWidths = new List<string>();
        public List<string> ScheduleHiddenColumns = new List<string>();
        // columns hidden from the Playlist grid
        public List<string> PlaylistHiddenColumns = new List<string>();

        // mixer-bus EQ. Flat until the operator chooses a setting.
        public string EqualizerSetting = "Flat";
        public bool EqualizerOn;
        public bool ShowNotesPoppedOut;
        public int ShowNotesPopoutX;
        public int ShowNotesPopoutY;
        public int ShowNotesPopoutWidth;
        public int ShowNotesPopoutHeight;
        public double EqualizerOutputDb;
        public List<double> EqualizerGains = new List<double>();
        public List<EqPreset> EqualizerUserSettings = new List<EqPreset>();

        // EVENTS pages
        public List<EventPage> EventPages = new List<EventPage>();

        // voice-track / record settings
        public string VoiceTrackInputDeviceName = "";
        public string VoiceTrackInputDeviceId = "";     // stable WASAPI device ID
        /// <summary>
        /// Fallback for when the device ID is not found; -1 means no device chosen.
        /// </summary>
        public int VoiceTrackInputDeviceIndex = -1;     // 0-based index within the active input list
        public string VoiceTrackPreviewDeviceName = "";
        public int VoiceTrackPreviewDeviceIndex = -1;   // preview monitor output device index
        public string VoiceTrackFolder = "";
        public int VoiceTrackPreviewSeconds = 15;
        public int VoiceTrackBitrate = 192;             // MP3 export bitrate in kbps
        public bool WriteMetadataToFile = true;         // write TITLE/ARTIST tags into voice MP3s

        // PLUG deck: program output and mixer send.
        public string DeckBlockOrder = "";              // optional "TIMER;GAIN;…" ordering
        public string ProgramOutputDeviceName = "";     // program output device (empty = Windows default)
        public int MixerFeedGainPercent = 100;          // mix send volume into the console bus
        /// <summary>
        /// Delay added to the mixer send, in milliseconds.
        /// </summary>
        public int MixerFeedDelayMs = 177;              // mix send delay in ms
        public bool ExperimentalInternalProgramMixer = true;
        /// <summary>
        /// Marks that the internal mixer default has been applied once, so a user who turns it off
        /// is not turned back on.
        /// </summary>
        public bool InternalMixerDefaultApplied = true;

        // schedule
        public bool SchedulerAllEventsOn = true;

        // header weather
        public string WeatherLocation = "";
        public string WeatherResolvedLocation = "";
        public string WeatherDisplayCity = "";
        public string WeatherApiKey = "";
        public string WeatherUnits = "F / MPH";
        public int WeatherRefreshMinutes = 15;
        public string WeatherPanelColor = "";

        public List<WeatherLocationProfile> WeatherLocations = new List<WeatherLocationProfile>();

        public List<Track> Playlist = new List<Track>();
        public string LoadedPlaylistFileName = "";
        public string LoadedPlaylistPath = "";
        public List<Cart> Carts = new List<Cart>();
        public List<CartWall> CartWalls = new List<CartWall>();
        public int MicBedVolumePercent = 25;
        /// <summary>
        /// Legacy fixed encoder slots. Only the first starts enabled, so a new profile streams on
        /// one encoder at most.
        /// </summary>
        public EncoderSettings Encoder = new EncoderSettings();
        public EncoderSettings Encoder2 = new EncoderSettings { Enabled = false };
        public EncoderSettings Encoder3 = new EncoderSettings { Enabled = false };
        public EncoderSettings Encoder4 = new EncoderSettings { Enabled = false };
        public EncoderSettings Encoder5 = new EncoderSettings { Enabled = false };
        public EncoderSettings Encoder6 = new EncoderSettings { Enabled = false };
        public EncoderSettings Encoder7 = new EncoderSettings { Enabled = false };
        public EncoderSettings Encoder8 = new EncoderSettings { Enabled = false };
        public List<ScheduleEvent> Schedule = new List<ScheduleEvent>();
        public string ShowPlaylistName = "";
        public string ShowPlaylistPath = "";
        public string MainLoadedName = "";
        public string RegularPageName = "";
        public string RegularPageColor = "";

        public string Accent = "#F59E0B";          // default accent = amber
        public string ScheduleLastBrowseFolder = "";
    }

    [Serializable]
    public class HeaderNavigationColorSetting
    {
        public string TabName = "";
        public string Color = "";
    }
}
