/*
 * Holds the application's whole user guide as one constant string and hands it out through a
 * single read-only property. That property rewrites every line break to the running platform's
 * newline sequence. Callers only need to read `Value`: there is no setup step, no required order
 * of calls and no mutable state, since the only stored data is the compile-time constant. Each
 * read returns the guide text with uniform line endings, however the source file's own line
 * endings were saved.
 */
namespace NorreZo
{
    /// <summary>
    /// Static holder for the guide text, so it is never instantiated. The raw constant stays
    /// private and is reachable only through `Value`, so every caller gets the text after its line
    /// endings have been normalized.
    /// </summary>
    internal static class UserGuideText
    {
        /// <summary>
        /// Verbatim string literal (`@"..."`) holding the full guide: a title, an introductory
        /// paragraph, a numbered contents list, and then sections whose upper-case headings repeat
        /// those numbers. Inside a verbatim literal, backslashes are not escapes, and each doubled
        /// quote `""` stands for one quote character, so `""Johnny Cash""` reaches the reader as
        /// `"Johnny Cash"`. Line breaks inside the literal are stored exactly as the source file
        /// holds them, either CR+LF or bare LF depending on how the file was saved. That is why
        /// callers read `Value` rather than this constant. Any edit to the guide must keep quotes
        /// doubled, or the literal ends early and the file stops compiling.
        /// </summary>
        private const string Text = @"BrabeRix — USER GUIDE

This guide explains how to use every part of BrabeRix. Use SEARCH INSTRUCTIONS above to find a word, FIND NEXT to jump to the next match, and TOP to return here. PRINT INSTRUCTIONS TO PDF saves the whole guide as a PDF.

Features marked (Pro) need a BrabeRix Pro or Station license. Everything else works in BrabeRix Light and Pro.

CONTENTS
1. Getting started
2. License keys, Light and Pro
3. The BrabeRix screen
4. On Air Console and playlist
5. Playlist files, import check and metadata
6. Repeat, crossfade, break and shuffle
7. Resume after a shutdown
8. Cart walls
9. Microphone, auto-duck, monitor and master volume
10. Sound and sound card settings
11. Equalizer (Pro)
12. Recording and the cue sheet
13. Show notes
14. User timer
15. Event Scheduler
16. Ad reports (Pro)
17. Client billing and proposals (Pro)
18. Stream encoders and GO LIVE
19. Connection Reliability
20. Voice tracking and prelisten (Pro)
21. Weather
22. Library: Music Box, Audio Inspector, File Doctor and Playlist Audit (Pro)
23. Reliability: drives, backup playlist, silence detector and watchdog
24. Diagnostic log and daily log files
25. CPU alerts
26. Clock settings
27. Theme, startup options, station identity and layout
28. Hotkeys and Stream Deck
29. Where BrabeRix keeps its files
30. Safe daily operation
31. Troubleshooting


1. GETTING STARTED
INSTALLING: Run the BrabeRix Setup .msi file. Installing a newer version over an older one keeps all of your settings, playlists, carts, events, encoders and show notes. The installer adds BrabeRix to the Start menu and the desktop, and installs the Microsoft Edge WebView2 Runtime if the computer does not have it (Voice Track recording uses it).

FIRST START: BrabeRix asks for your license key (see section 2). Then:
1. Add music to the playlist: PLAYLIST > ADD TRACKS, or drag audio files or folders onto the playlist.
2. Choose your microphone in the MIC / VOLUME / RECORD block at the bottom of the console.
3. Set up your stream in SETTINGS > ON AIR > ENCODERS (see section 18).
4. Press GO LIVE, then press PLAY.

ONE COPY AT A TIME: Only one copy of BrabeRix can run on a computer. BrabeRix Production is a separate program and can run at the same time.

SAVING: BrabeRix saves your settings as you work and again when it closes. You never need to save the playlist, carts, events or settings by hand.


2. LICENSE KEYS, LIGHT AND PRO
ENTERING YOUR KEY: The first time BrabeRix starts on a computer it asks for a license key. Paste the whole key from your purchase email (it starts with RC1) and press ACTIVATE. The key is checked on the computer; no internet connection is needed and it never expires.

SEEING OR CHANGING THE KEY: SETTINGS > SAFETY & HELP > LICENSE / UPGRADE shows your key and edition. Enter a different key there to upgrade; a Pro key unlocks Pro immediately.

MOVING TO ANOTHER COMPUTER: On the old computer press REMOVE FROM THIS COMPUTER, then enter the key on the new computer.

EDITIONS: BrabeRix Light and BrabeRix Pro run on one computer at a time. A Station license runs BrabeRix Pro on up to three computers at a time. A BrabeRix Production key works only in BrabeRix Production; BrabeRix refuses it with a message saying so.

BRABERIX LIGHT INCLUDES: the playlist, crossfade, repeat and break; microphone with auto-duck, monitor and meters; the user timer; one stream encoder; two cart walls; recording and Live365 cue sheets; up to five scheduled events (an event that repeats on an hour set counts as one); the playlist import check; one weather location; one show note; the Windows Classic, Studio (dark) and Light themes; station branding; hotkeys and Stream Deck use.

BRABERIX PRO ADDS: unlimited stream encoders; unlimited cart walls, the cart drawer and the pop-out cart window; the full Event Scheduler with unlimited events, event pages, the printed schedule, playlist imports and automatic restarts; ad reports, plays added manually and client billing; the equalizer; voice tracking and prelisten; the LIBRARY tab; the watchdog, silence detector and automatic recovery; lock encoder settings; unlimited weather locations; unlimited show notes and the pop-out notes window; all seven themes, accent colors and tab colors.

In Light, a Pro feature shows a short note with a button to LICENSE / UPGRADE. The edition never changes how playback, recording or streaming sound.


3. THE BRABERIX SCREEN
HEADER (TOP BAR): The top row is six panels: 1) BrabeRix and your station name, with your station logo to the left or right of it (if you added one, section 27), 2) the menu buttons (Console, Weather, Schedule, Cue Sheet, Library, Voice Track, Settings and the Notes button), 3) the weather panel, 4) the ON AIR and REC status lights, 5) the clock and 6) the GO LIVE / ON AIR — DISCONNECT button.

ARRANGING THE TOP BAR: Each panel has a small dotted grip at its left edge. Hold the mouse button on a grip and drag the panel left or right; a blue line shows where it will go, and it moves there when you let go. Your order is remembered. Right-click a grip for RESET TOP BAR ORDER (back to the standard order) or LOCK LAYOUT. LOCK CONTROL LAYOUT in SETTINGS > LOOK & FEEL > THEME / SETTINGS hides the grips so nothing moves by accident (it also locks the control blocks at the bottom of the console); clear it to rearrange again.

FITTING THE MENU BUTTONS: The menu buttons share the room left by the other panels. When space is short, the buttons first get narrower and then their text gets a little smaller, so names are never cut off; if even that does not fit, the station logo hides itself. On a small screen such as a laptop, room is then made in this order: the clock gets a smaller font, the weather panel steps aside (your weather setting is not changed), and the menu tabs that still do not fit move behind a » button at the end of the menu; click » to open any of them. Everything comes back when there is room again. The clock is always wide enough to show the whole time.

MOVING HEADER TABS: Within the menu buttons panel, hold the mouse button on a header tab and drag it left or right. A normal click still opens it. Right-click any header tab and choose RESET TAB ORDER to go back to the standard order.

TAB COLORS: Right-click a header tab (or a tab inside Settings, or a weather city tab) to give it its own color. DEFAULT THEME COLOR returns it to the theme color. The selected tab always uses the theme's highlight so you can see where you are.

STATUS LIGHTS: ON AIR is red while the stream encoders are connected, flashes amber as RECONNECT while BrabeRix is reconnecting, and is dark when off air. REC turns red with a blinking dot and the elapsed time while recording. The line underneath lists the connected encoders, the recording format and the free space on the recording drive; LOW DISK appears in amber when that drive has less than 2 GB free.

CLOCK: Shows the time with AM or PM. Right-click the clock to switch between the time and the minutes and seconds left in the current hour. Your choice is remembered.

ON AIR BAR: Under the header. It shows the ON AIR / OFF AIR / RECONNECTING badge, the current title and artist, NEXT EVENT (the next scheduled event and how long until it runs, in h:mm:ss), a progress bar (click or drag it to move within the song), elapsed time, TIME LEFT and the next item. TIME LEFT turns amber in the last 30 seconds and red in the last 10.

STATUS BAR: At the bottom of the window. It shows messages, BrabeRix's own CPU use and the mixer mode: MIXER: INTERNAL (only BrabeRix playback, carts and the microphone reach the stream) or MIXER: WINDOWS CAPTURE in orange (any sound on the Windows output device can be broadcast).


4. ON AIR CONSOLE AND PLAYLIST
The console (Alt+K) shows the PLAYLIST, the CART WALL and, when open, SHOW NOTES side by side.

THE DIVIDER BETWEEN THE PLAYLIST AND THE CART WALL: Point at it; the pointer changes to a resize arrow and the divider shows a light highlight. Hold the mouse button and drag left or right; both sides resize smoothly as you drag. When you let go and move the mouse away, the highlight goes away and the divider matches the background again. Neither side can be made too small to use. Double-click the divider to go back to the standard split. Your position is remembered after a restart. While LOCK CONTROL LAYOUT is on (section 27), the divider cannot be moved.

WARNING BARS UNDER THE PLAYLIST BUTTONS: A red DRIVE MISSING bar appears when a drive that BrabeRix uses (for example the drive with your music) disconnects, and a flashing BACKUP PLAYLIST ACTIVATED bar appears when the backup playlist has taken over. Both are explained in section 23.

ADDING SONGS: PLAYLIST > ADD TRACKS, or drag audio files or folders from Windows onto the playlist.

PLAYING NOW: A row's ▶ button, double-clicking a row, or right-clicking it and choosing PLAY NOW plays that song immediately. It cuts off whatever is playing, including a scheduled event, cancels any scheduled events still waiting in the playlist (each is noted in the diagnostic log as SCHEDULED EVENT CANCELLED BY OPERATOR, and an ad in a cancelled event is not added to the ad report), and the playlist continues from that song.

MAIN PLAY BUTTON: Plays the selected song, or continues the playlist. While scheduled events are playing or waiting, it does not cancel them: the selected song becomes the song BrabeRix returns to after the scheduled items finish. When a song finishes, the next one plays.

CHOOSING WHAT PLAYS NEXT: Right-click a song and choose MOVE UNDER CURRENT PLAYING. While a scheduled event is playing, clicking a normal song (without pressing ▶) makes it the song BrabeRix returns to after the scheduled items finish.

REORDERING AND REMOVING: Drag rows up or down. The red X removes a row; removing the song that is playing does not stop it. PLAYLIST > CLEAR PLAYLIST removes everything.

FINDING: Type in the search box and use NEXT and CLEAR. CURRENT jumps to and highlights the song that is playing.

MAIN AND SHOW PLAYLISTS: for a show with a live DJ, prepare the show in LIBRARY > PLAYLIST BUILDER (or any saved playlist), then on the console choose PLAYLIST ▼ > Load Show Playlist… (files that cannot be found are listed right away). The MAIN | SHOW switch beside EVENTS ON (or Alt+Shift+S) switches between them. The lit side is on air: MAIN on the left (blue) is the normal playlist, SHOW on the right (purple) is the show; it is grey until a show playlist is loaded, and hovering over it shows the show's name. Click it and the playlist window is cleared and the show is loaded right away; the switch moves to SHOW and reads SHOW NEXT while the song that was playing finishes (crossfade is skipped for that change), then the show's first song starts by itself. In the last two minutes of the show list the SHOW side counts down (SHOW 1:45). Click again and the main playlist is loaded right away (MAIN NEXT while the current show song finishes), then it carries on with the song after the one it left on. Clicked by mistake? Click again before the song ends to switch back. A second click within 1.5 seconds counts as a double-click and is ignored. BrabeRix checks what the window holds before each switch, so the show is never saved as the main playlist (or the other way round), and if anything goes wrong during a switch the window is put back as it was and the reason is written to the log. The switch never happens by itself, and scheduled items already waiting to play next stay at the top of the new list and still play first. If nothing is playing, the first song waits for PLAY. The main playlist and its place are saved during the show, also through a restart. One show is loaded at a time. PLAYLIST ▼ also has Save Show Playlist… (with any changes made during the show) and Save Main Playlist… (even while the show is on air). Each switch is written to the log.

EVENTS ON / OFF: the left/right switch beside CLEAR (or Alt+Shift+E) turns scheduled events OFF for a live show or an emergency interruption, and back ON. Click it to flip it. The lit side is the setting: EVENTS ON on the left (green), OFF on the right (solid red, it never flashes; with an automatic turn-on time it counts down, OFF 14:59), with a steady red bar across the top of the window. While events are OFF nothing scheduled fires: no events, ads, liners, IDs, weather or scheduled playlist loads; the playlist, carts and microphone work as usual. Each event that comes due is logged, for example ""SKIPPED (events off): Top of Hour Ads, 5:00 PM"", and the bar counts them. When events come back ON, a list shows every event that came due while they were OFF: ad events are ticked; tick the ones to play now and press PLAY CHECKED (the first plays as set and the others queue after it), or SKIP ALL. BrabeRix always starts with events ON. In THEME & SETTINGS, SCHEDULED EVENTS OFF can turn them back ON automatically after a number of minutes (5 to 240, 30 at first): the button counts down (EVENTS OFF · 12:40), the bar warns 1 minute before, and KEEP OFF +15 MIN waits longer. Clear the checkbox to keep events OFF until you turn them back ON.

TRANSPORT (PLAY CONTROLS block): PLAY / PAUSE (Alt+P), STOP (Alt+S), PLAY NEXT (Alt+N) and BREAK (Alt+B, see section 6).

PLAYLIST TIME: The total length of the playlist in hours, minutes and seconds.

INFO: The INFO button next to PLAYLIST TIME shows the playlist information: the playlist file name, when it was loaded, how many tracks it had and the current position (for example Track 758 of 3712).

COLUMNS: #, ▶ (play now), PRE (prelisten), TITLE, ARTIST, LENGTH, LAST PLAYED and X (remove).
- Right-click any column header to choose which columns are shown. TITLE is always shown. Show all columns brings every column back.
- TITLE and ARTIST fill the playlist's width: the other columns keep their size, and TITLE and ARTIST share the rest by how long their longest text is, so both show as much as possible (when both fit in full, the extra room goes to TITLE). They adjust as you drag the divider, resize the window or change the playlist, also while LOCK CONTROL LAYOUT is on. If the playlist is very narrow they stop at a readable width and a scroll bar appears. No column is hidden by this.
- Drag the edge of #, PRE, LENGTH or LAST PLAYED to change its width (TITLE and ARTIST take up the difference), and drag a header to move a column. Your choices are kept after a restart.
- LENGTH of a scheduled event is read from its file when it goes into the playlist (in the background; events already in the playlist get theirs at startup). A dash (—) means the length could not be read, for example a missing file.
- PRE (Pro): click ▷ to hear the song on your prelisten output; it shows ■ while playing; click ■ to stop. Prelisten never goes to air or to the encoders and does not change what plays next. Set the prelisten output in SETTINGS > LOOK & FEEL > THEME / SETTINGS > VOICE TRACK AND PRELISTEN DEVICES.
- LAST PLAYED: the date and time that file last started on air. It is kept after a restart, and the first time it appears it is filled in from your daily log files. Prelisten does not count as a play. (The playlist is not sorted by this column, because sorting would change the play order.)

RIGHT-CLICK A SONG: Play now; Move under current playing; Edit artist and title; Find metadata online; Search Google for song and artist; Send to File Doctor (Pro); Prelisten on selected output and Stop Prelisten (Pro). (The playlist information is on the INFO button.)

VOICE TRACKS AND BAD FILES: Voice tracks show in purple. A file that cannot be played turns dark red, is skipped for the rest of the session, and is noted in the diagnostic log (BAD TRACK SKIPPED). A song whose drive is disconnected is not treated as a bad file; see DRIVE WATCH in section 23.

FONT SIZES: SETTINGS > LOOK & FEEL > THEME / SETTINGS > CONSOLE FONT SIZES sets the playlist and cart text size.


5. PLAYLIST FILES, IMPORT CHECK AND METADATA
SAVING AND LOADING: PLAYLIST > SAVE PLAYLIST saves an .m3u8 file. The save window opens where the current playlist came from, with its name filled in: the folder and name of the playlist you last imported or saved, so pressing Save saves it back to the same place (Windows asks before replacing the file). If the playlist was built by adding songs, it opens in the folder most of the songs come from. You can still type another name or pick another folder; the place you save to becomes the new one. PLAYLIST > IMPORT PLAYLIST loads .m3u or .m3u8 files.

PRINT / COPY PLAYLIST: PLAYLIST > PRINT / COPY PLAYLIST… opens a window listing every song in the playlist, numbered 1, 2, 3… in playlist order, with four columns: #, TITLE, ARTIST and LENGTH. Scheduled events and voice tracks are left out. At the top are the station name, the playlist name and the date; at the bottom the number of songs and the total length. PRINT… opens the Windows print window; SAVE PDF… saves it as a PDF file (with Microsoft Print to PDF); COPY puts it on the clipboard as text with the columns separated by tabs, so it pastes neatly into an email, a document or a spreadsheet. All three have the same header, columns and total. CLOSE closes the window.

IMPORT CHECK: A playlist file stores both the file to play and the artist and title to show. If a playlist was made on another computer or a music folder was renamed, a line can show one song while another file plays. When you import, BrabeRix compares each listed name with the file's own name (or the title inside the file when the file name is just a number) and looks for missing files. If anything does not match, a CHECK PLAYLIST window opens before anything is added. For each song choose KEEP LISTED NAME, USE THE FILE'S NAME or SKIP THIS SONG, or set them all at once. IMPORT adds the playlist with your choices; CANCEL IMPORT adds nothing. The check only reads files. Scheduled Import Playlist events are never held up; they import immediately and the check results go to the diagnostic log as PLAYLIST CHECK lines.

EDITING ARTIST AND TITLE: Right-click a song and choose EDIT ARTIST AND TITLE. With ALSO SAVE ARTIST AND TITLE INTO THE AUDIO FILE ITSELF checked (your choice is remembered), the tags inside the file are updated too (MP3, M4A, AAC, FLAC, OGG, WMA, WAV and AIFF). FIND METADATA ONLINE looks the song up and follows the same setting. If the file is busy (playing, loaded in a cart, being repaired or open in another program), BrabeRix waits and tries again every 15 seconds, even after a restart. Results appear in the diagnostic log as FILE TAGS lines.

NOW PLAYING TEXT FILE: See section 18.


6. REPEAT, CROSSFADE, BREAK AND SHUFFLE
These are in the PLAYLIST CONTROL menu on the console.

REPEAT PLAYLIST: After the last song, start again at the first.

CROSSFADE: On or off, with CROSSFADE SETTING from 1 to 10 seconds. A scheduled event can be set to play without crossfade (see section 15).

BREAK (Alt+B): Arms BREAK AFTER CURRENT. The current song finishes, playback stops before the next song, and the break disarms itself. Press again to disarm before then. After a break, select any song and press PLAY to continue from there.

SHUFFLE: open PLAYLIST CONTROL ▼ above the playlist and choose how to shuffle. The playlist is mixed right away:
- Shuffle Playlist (Alt+H): a regular shuffle of the whole playlist in a random order. It ignores all artist rules.
- Shuffle, Artist 1 / 60 Minutes (Alt+Shift+1), Shuffle, Artist 1 / 120 Minutes (Alt+Shift+2) and Shuffle, Artist 1 / 180 Minutes (Alt+Shift+3): the same artist plays at most once in that many minutes, counted from when one of the artist's songs starts to when the next one starts. BrabeRix works out the times from each song's real length. The lead artist decides what counts as the same artist, in any capitalization: ""Johnny Cash"", ""JOHNNY CASH"" and ""Johnny Cash & June Carter"" are all Johnny Cash. Songs with no artist name are not held to the rule. The whole playlist is shuffled, including songs above the one playing. If a song is playing, it moves to the top of the playlist and keeps playing, and every other song is mixed below it, so nothing is skipped; scheduled items (events, ads, liners) and voice tracks keep their places. The song playing and songs that just aired count, so an artist heard a few minutes ago is not put right at the top. When an artist has more songs than the chosen time allows (for example 120 songs by one artist in a 175-hour playlist at 2 hours apart would need 240 hours), BrabeRix gives that artist the widest spacing the playlist allows and spreads its songs evenly through the whole playlist, with no pile-up and no back-to-back songs at the end; every other artist keeps the full time. The log names those artists and the shortest spacing they got, for example ""2 artists have too many songs to be 2 hours apart and are spread evenly instead (shortest spacing: Elvis Presley 77 min, Ray Charles 85 min)"". The same applies to the hotkeys and to SHUFFLE ON STARTUP — ARTIST 1.
Shuffling happens only when you choose it or at startup (see STARTUP OPTIONS). A repeating playlist plays the same order again; it is not shuffled again.

STARTUP OPTIONS: Repeat, crossfade, shuffle and play on startup are set in SETTINGS > LOOK & FEEL > THEME / SETTINGS (see section 27).


7. RESUME AFTER A SHUTDOWN
Whenever a song starts, BrabeRix notes its place in the playlist. After any shutdown (closing BrabeRix, a crash or a power cut), the next start lines up the song after the one that was playing: it is selected and shown as next, but not played. Press PLAY to start. If PLAY PLAYLIST ON STARTUP is on, it plays automatically. When either SHUFFLE ON STARTUP option is on, resume is not used. The diagnostic log says what was lined up.

SCHEDULED EVENTS AFTER A SHUTDOWN: If scheduled events were in the playlist when BrabeRix closed:
- The scheduled event that was playing is not replayed (it is removed and logged as SCHEDULED EVENT INTERRUPTED BY SHUTDOWN).
- Scheduled events that were waiting are lined up next, in the order they were triggered, and after them the playlist continues with the song that was due before the scheduled events took over.
- A waiting event more than 30 minutes late, or past its own maximum wait, is removed instead of playing late (logged as SCHEDULED EVENT REMOVED AFTER RESTART). With either SHUFFLE ON STARTUP option on, waiting events are removed too.


8. CART WALLS
Carts are instant-play buttons for jingles, IDs, sound effects and beds.

ASSIGNING AUDIO: Drag an audio file onto a cart, or right-click the cart and choose ADD FILE. Right-click and choose EDIT CART NAME to rename it.

PLAYING: Click a cart to play it; click again to stop. A playing cart is green with a countdown. Empty carts are white and ready carts are yellow. A playing cart keeps playing when you switch to another cart wall. Alt+1 to Alt+9 play carts 1 to 9 and Alt+0 plays cart 10 on the cart wall you are looking at (NumPad keys also work).

CART WALLS (TABS): Each cart wall is a tab. Create walls (Light has two; Pro has as many as you need), set the number of carts with SET CARTS, and drag tabs left or right to reorder them. Right-click a tab for RENAME TAB, TAB COLOR or DELETE TAB (asks first).

ARRANGING CARTS: Drag a cart onto another cart to swap their places. The carts fill the space in the most square grid that fits. Right-click a cart for:
- CLEAR CART: remove its audio.
- COPY CART and PASTE CART: copy a cart (file, name, color and mic-bed setting) to another cart or wall.
- DELETE CART BUTTON: remove that cart position (asks first).
- Colors: choose one of the high-contrast cart colors.
- DESIGNATE AS MIC BED: see below.
- AD REPORT CLIENT… (Pro): see AD REPORT CARTS below. REMOVE FROM AD REPORT unlinks the cart (plays already logged stay).
- PRELISTEN ON SELECTED OUTPUT (Pro).

PLAYING CARTS KEEP PLAYING: dragging a cart wall tab to a new position, dragging a cart button to a new spot, or switching walls or the display (embedded, drawer, external window) never stops a cart that is playing. Deleting a cart button, deleting a wall or lowering CARTS stops only the carts being removed.

AD REPORT CARTS: right-click a cart and choose AD REPORT CLIENT… to link it to a client in the Ad Report. Pick the client (your Billing / Sales clients are listed first) or type a name, and press SAVE. Each time the cart plays on air, by clicking it or with its hotkey, one play is added to the Ad Report for that client, with the event ""Cart: (cart name)"". For a cart with several spots, add more clients under MORE CLIENTS IN THIS CART and choose A SPOT EVERY (10 to 60 seconds): client 2 is logged that many seconds into the cart, client 3 twice that, and so on, only if the cart is still playing. A cart played in PRELISTEN is never counted, and like every ad play it only counts while an encoder is streaming (when that setting is on). A linked cart shows AD after its number, and pointing at it shows the client. The link belongs to the cart's audio: dragging a new file onto the cart, CLEAR CART or DELETE CART BUTTON removes it (the log says so); renaming or recoloring the cart keeps it.

MIC BED CARTS: Designate any number of carts as mic beds. MIC BED shows on those carts, and the MIC BED slider in the cart wall toolbar sets how loud all mic-bed carts play. The level is a share of the music volume (25% = a quarter as loud as music) and changes right away, even while a bed is playing. Mic beds are meant to play under your voice, so they stay at that level when the mic is on (auto-duck lowers songs and ordinary carts, not mic beds).

DRAWER AND POP-OUT WINDOW (Pro): Alt+D opens or closes the cart drawer at the side of the console; DRAWER COLOR sets its tab color. Alt+W opens or closes the cart wall in its own window, which you can put on another screen.


9. MICROPHONE, AUTO-DUCK, MONITOR AND MASTER VOLUME
These are in the MIC / VOLUME / RECORD block at the bottom of the console.

MICROPHONE: Choose your microphone from the list first. Press MIC or Alt+M to turn it on; the button turns red and reads MIC LIVE. Press again to turn it off. The program and mic meters (METERS block) always show levels.

AUTO DUCK: While the mic is on, the music is lowered by the percentage on the AUTO DUCK slider and comes back up smoothly when the mic is turned off.

MUTE (LOCAL MONITOR): MUTE beside MIC, or Alt+O, silences BrabeRix on this computer's speakers only. Green means you can hear it; red means it is muted locally. The stream, recordings, meters and metadata keep running. Other programs stay audible.

MASTER VOLUME: Sets how loud BrabeRix plays on this computer.

USB MIXER THAT SENDS THE PROGRAM BACK: See section 10, AUDIO ROUTING.


10. SOUND AND SOUND CARD SETTINGS
Most sound settings are in SETTINGS > ON AIR > RECORDING & AUDIO. Device choices are remembered by name, so each computer can use its own hardware.

HOW THE SOUND IS BUILT: Playlist songs and carts play on the program output device. At the same time BrabeRix copies that program onto its internal 48 kHz stereo mixer, adds the microphone (or the mixer feed), applies the equalizer if it is on, and sends the result to the stream encoders and the recorder. Your speakers hear the songs directly, so MUTE, MASTER VOLUME and the equalizer do not change each other.

INTERNAL 48 kHz MIXER: On by default. Only BrabeRix playback, carts and the microphone reach the stream and recordings, and MUTE (Alt+O) can silence the local speakers without muting the stream. Turning it off selects the older Windows capture mode, which broadcasts everything played on the Windows output device and cannot use local mute. Stop playback, recording and encoders before changing it; it takes effect after BrabeRix restarts.

PROGRAM OUTPUT DEVICE: (Internal mixer only.) Choose which Windows sound card plays the playlist and carts. Changes apply from the next song or cart.

MIXER SENDS PROGRAM BACK: For USB mixers (such as the GPUB GP80) that always mix the computer's playback into what they send back to the PC. Without this option, the mic channel would carry a second, slightly late copy of the music. With it on, while the mic is live the stream and recording use the mixer's own feed (voice and music) instead of adding BrabeRix's music again. BrabeRix measures how late the mixer returns the music (usually about 0.2 seconds) and matches the timing and level automatically, so switching between BrabeRix's program and the mixer feed is seamless. The measurement needs music playing with the mic off for a few seconds after BrabeRix starts. The page shows the measured delay and level. MIXER FEED TRIM % fine-tunes the level after the automatic match (100 = matched). Turn the mic off before changing this option, and test off air by recording while talking over a song.

PRELISTEN OUTPUT AND VOICE TRACK INPUT (Pro): SETTINGS > LOOK & FEEL > THEME / SETTINGS > VOICE TRACK AND PRELISTEN DEVICES. These choices, and the microphone chosen with SELECT MIC on the console, are saved as soon as you pick them and come back after a restart. If a saved device is not connected when BrabeRix starts, another one is used for now (the log says so) and your saved choice is kept and used again once it is connected. PRELISTEN OUTPUT is the second sound card or USB headphone device used for prelisten and voice-track previews. VOICE TRACK INPUT is the microphone used only by Voice Track. Press REFRESH DEVICES after plugging in hardware. MUTE LOCAL PROGRAM AUDIO WHILE RECORDING A VOICE TRACK (off by default) silences the local speakers during a voice-track take and restores them afterwards.

RECORDING FORMAT: See section 12.

EQUALIZER: See section 11.


11. EQUALIZER (PRO)
WHERE: SETTINGS > SOUND > EQUALIZER.

WHAT IT DOES: Shapes the sound sent to the stream (all encoders) and to recordings with a 10-band graphic equalizer (31, 62, 125, 250 and 500 Hz, and 1, 2, 4, 8 and 16 kHz, each from -12 to +12 dB) and an OUTPUT level from -12 to +6 dB. Your speakers and headphones are not affected; listen to the stream or a recording to hear it. With MIXER SENDS PROGRAM BACK on, the mixer's feed (voice and music) is shaped too while the mic is live; adjust the mic on the mixer board.

ON AND OFF: Check or clear EQUALIZER ON. Every change fades in over a fraction of a second, so there is no click.

PRESETS: Choose a SETTING: Flat, Oldies, Talk, Rock, Country, Classical, Jazz, Pop, Gospel, Old Time Radio, Bass Boost or Loudness. Built-in presets cannot be changed or deleted.

YOUR OWN SETTINGS: Move the sliders (double-click a slider to set it to 0). The status line shows when the sound has changed from the selected setting. Press SAVE AS…, type a name and press SAVE; it appears under My settings in the SETTING list. With one of your own settings selected, SAVE keeps changes, RENAME… renames it and DELETE removes it (the sound stays the same until you choose another setting). RESET TO FLAT sets every band to 0.

CLIP GUARD: Boosting can push the sound past full level. The clip guard gently softens those peaks so the stream does not distort; the OUTPUT label turns amber as CLIP GUARD while it works. If it lights often, lower OUTPUT or the boosted bands.

REMEMBERED: EQUALIZER ON, the setting in use, the sliders and your saved settings are kept after a restart. Every change is noted in the diagnostic log.


12. RECORDING AND THE CUE SHEET
RECORDING SETTINGS: SETTINGS > ON AIR > RECORDING & AUDIO. Choose the RECORDING FOLDER (BROWSE...), FILENAME PREFIX, whether to include the date and time in the file name (FILENAME PREVIEW shows the result), RECORDING FORMAT (WAV or MP3) and MP3 BITRATE (128, 160, 192, 256 or 320 kbps). In BrabeRix Production, RECORD IN NUMBERED SEGMENTS (next to the date and time boxes) records a show in parts: each REC … STOP REC is one segment, and its file name starts with the segment number, for example ""1 Show Name_2026-11-16.mp3"", then ""2 Show Name_2026-11-16.mp3"". Save each segment's cue sheet yourself after stopping (you can edit it first); it gets the same number. NEXT: SEGMENT shows the number the next REC will use. RESTART AT 1 starts a new show. REDO LAST SEGMENT… records the last segment again: its recording, and its cue sheet if saved, move to the Redo takes folder inside the recording folder (nothing is deleted), and the next REC uses that number again.

RECORDING: Press REC or Alt+R to start immediately; the REC light and timer run and the user timer starts. Press again to stop and save. Alt+F opens the recording folder. Recordings contain exactly what goes to the stream, including the microphone and the equalizer.

CUE SHEET (Cue Sheet tab): Every song that plays is listed with its time, artist and title. During a recording, TIME is the position in the recording (HH:MM:SS.fff); otherwise it is the clock time the song started.
- The red X at the left of a line removes that line only.
- CLEAR CUE SHEET (Alt+C) removes all lines. Starting a new recording also starts a fresh cue sheet.
- SAVE LIVE365 .CUE saves a Live365 cue file whose name and FILE line match the recording; SAVE LIVE365 CSV saves Live365's millisecond CSV format. Both save the lines currently shown.
- JOIN SEGMENTS… (BrabeRix Production) joins one show's numbered segments into one recording. Pick the FOLDER (your recording folder at first) and the SHOW (only segments with the same name after the number are listed, newest show first, in number order, each with its length and whether its cue sheet was saved). Untick any segment to leave out, type the NEW SHOW NAME and press JOIN. The MP3s are joined without changing the sound, and one cue sheet is made with every song time moved later by the length of the segments before it, saved as Show Name.mp3, Show Name.cue and Show Name.csv (Live365 formats) in the same folder. The segment files and their cue sheets are kept. If a segment has no saved cue sheet, a warning shows for 5 seconds (JOIN NOW or CANCEL) and then the join goes ahead: that segment's songs are not listed, but its length still counts. The joined cue sheet then shows on this page; if you change it, save it again with SAVE LIVE365 .CUE / CSV.
- The cue sheet is kept after a restart and clears automatically at midnight. If a recording is running at midnight, the cue sheet is kept for that recording.


13. SHOW NOTES
Use show notes for your rundown, talking points, guest names, phone numbers and reminders.

SHOW AND HIDE: Alt+T or the Notes button in the header. The ✕ at the top of the notes also hides them. When the notes appear, the cart wall keeps its size and the playlist makes room.

POP OUT (Pro): ⧉ POP OUT moves the notes into their own window, which you can place anywhere. ⇲ DOCK, or closing that window, puts them back. BrabeRix remembers your choice and the window position.

SEVERAL NOTES (Pro): + ADD NOTE (green) starts a new note at the top of the list; pick a note from the list to open it; type its name in the title box; DELETE (red) removes it after asking. ▲ and ▼ move the selected note up or down the list. Light has one note.

PRINTING NOTES: PRINT (at the top of the notes) prints every note in the order of the list, each with its title, black on white whatever the theme. Choose the PRINTER for PRINT (it is remembered; at first it is your Windows default printer, or your first paper printer if the default saves files, such as Microsoft Print to PDF). Tick START EACH NOTE ON A NEW PAGE to give every note its own page (it is remembered). PRINT prints straight away on that printer; SAVE AS PDF… saves a PDF (in a Show Notes folder in Documents at first); PDF FOLDER opens that folder.

FORMATTING: Select words, then press B for bold (Ctrl+B), I for italic (Ctrl+I), U for underline (Ctrl+U) or S for strike-through, or choose a font and a size from the two lists under them. Each changes only the selected words and only that one thing (a new size keeps a word bold); the lists show the font and size of the selected words. ☐ CHECK BOX starts a line with a check box; click the box to tick it and the line is struck through. Ctrl+V keeps the formatting of text copied from a web page, a chat (such as ChatGPT) or Word: headings, bold, italic, underline, strike-through, bullet and numbered lists, indents, code and line breaks. Colors and highlights follow your theme so the notes stay readable in light and dark. Ctrl+Shift+V pastes plain text.

SAVING: Notes save about a second after you stop typing and when BrabeRix closes (show-notes.xml, with a backup copy).


14. USER TIMER
The USER TIMER block counts down a show segment. Enter the minutes, press SET, optionally press ARM for the over-time warning, and press START. RESET returns to the set time. When armed and time runs out, the display flashes red and counts past zero. Starting a recording also starts the timer. When the recording is stopped while the timer is running, the timer freezes where it is; press REC again (or ARM) and it carries on from there, or press START to start again from the set time, or RESET. (In BrabeRix Production the timer keeps running when the recording stops.)


15. EVENT SCHEDULER
The Schedule tab runs things automatically at set times. Light allows five events; Pro has no limit.

THE SCREEN: The event list fills the left side. The toolbar has + NEW EVENT, EDIT, RUN NOW, DELETE, AD REPORT (Pro), PRINT (Pro) and MORE (Ad Report, Print Schedule, Import Events, Export Events, Export to Excel, Validate Events, Reset Columns). Under the toolbar is the row of event pages (see EVENT PAGES below). The filter buttons show All, Ads or Transfers, and Find Event searches names, groups, actions, clients, files, days and hour sets. The right side shows the selected event's details and COMING UP: the enabled events due in the next three hours, with countdowns that turn orange within 30 minutes. Double-click a Coming Up entry to select that event. The footer counts events and shows which clock the scheduler uses.

CREATING AN EVENT: Press + NEW EVENT. The event window has four parts:
1. WHAT TO PLAY: the action and, where needed, the file or folder. BROWSE... opens in the folder of the event's current file (so next week's episode in the same folder is right there), or for a new event the folder you browsed in last. FOLDER... picks a folder for Play Random File from Folder, in the standard Windows Open window (choose the folder and press Select Folder).
2. WHEN: the start time (to the second), the days, HOUR SETS (pick hours in the grid to run at the same minute and second each of those hours), and REPEAT every so many minutes. Under the days, CHECK ALL / UNCHECK ALL ticks or clears all seven, WEEKDAYS picks Monday to Friday and WEEKEND picks Saturday and Sunday. NAME and GROUP are at the bottom of this column.
3. OPTIONS: enabled, interrupt or wait, crossfade, maximum wait, one shot and others (see below).
4. AD REPORT (Pro): see section 16. CAMPAIGN DATES is also here (see below).
Give the event a NAME and an EVENT GROUP (used for sorting and the colored stripe).

ACTIONS:
- PLAY AUDIO: plays one audio file.
- PLAY RANDOM FILE FROM FOLDER: plays a random file from a folder.
- RUN PROGRAM / RUN BAT FILE: starts a program or batch file.
- GO LIVE: connects the stream encoders. DISCONNECT: disconnects them.
- CONNECTION TRANSFER: see below.
- CLEAR PLAYLIST: empties the playlist.
- IMPORT PLAYLIST (Pro): loads a playlist file, optionally clearing the playlist first and shuffling; it starts playback when nothing is playing.
- RESTART APPLICATION (Pro): saves, closes and reopens BrabeRix without running the same event again.

OPTIONS:
- Enabled event (the same as the ON box in the list).
- Run immediately / interrupt current audio: plays at once, cutting the current song. Otherwise the event waits for the current song to end (MODE shows Interrupt or Wait for song).
- Fade out the playing track first (with Run immediately): instead of cutting the song, it fades smoothly to silence over the seconds set (1 to 5, 2 at first), then the event starts, so nothing is cut off abruptly. If the song has less time left than the fade, it simply plays out and the event follows it. The log says what happened. Leave it unchecked for events that must cut in instantly.
- Play this event without crossfade: the song before ends normally, the event plays completely, and the next song starts cleanly. Other songs still crossfade.
- Do not run if delayed more than (1 to 60 minutes): if a waiting event has not started that long after its scheduled time, it is skipped and logged. An event that has started is never stopped.
- One shot (disable after run): the event switches itself off after it runs.
- Clear playlist before importing and Shuffle imported playlist (Import Playlist only).
- Include in printed schedule: whether the event appears on the printed schedule (see PRINTED SCHEDULE).
- Campaign dates (in the AD REPORT part): check Run only from and set the first and last day, for example the dates of an advertiser's contract. The event plays only on those days and stops by itself after the last day, so an ad never keeps airing for free when a campaign ends. Three days before the last day, the bottom of the Schedule tab shows ""⚠ campaigns ending within 3 days"" in amber (and the diagnostic log notes it each morning); after the last day NEXT PLAY shows ""campaign ended"" and the footer counts it as ended. Before the first day NEXT PLAY shows ""starts"" and the date. Clear the box for an event that should always run. To renew a campaign, edit the event and change the last day.
Several waiting events play in the order they were triggered, before the playlist continues. Scheduled audio removes itself from the playlist after it plays.

SAVING: Press SAVE. If another event already does the same thing (same action, file, days and times), BrabeRix asks: YES saves anyway, NO returns to the editor, CANCEL discards the changes. The list then shows and selects the saved event.

EDITING, COPYING, DELETING: Double-click an event or press EDIT. Right-click an event for COPY EVENT (opens a copy with all settings and a name ending in (COPY); it is added only when you save) or DELETE EVENT. RUN NOW runs the selected event immediately as a test.

GROUP DIVIDERS: when the list is sorted by GROUP (click the GROUP heading), a line is drawn under the last event of each group, so you can see where one group ends and the next begins. The line is light on dark themes and dark on light themes. Sorted any other way, no lines are drawn.

ALL EVENTS SWITCH: The switch next to the filters is the same switch as EVENTS ON / OFF on the console (Alt+Shift+E): pressing either one turns scheduled events OFF or back ON, and both always show the same state. Green ALL EVENTS ON: all are on. Green EVENTS ON (n of m): some events' ON boxes are cleared. Red ALL EVENTS OFF: nothing runs (see EVENTS ON / OFF in the console section). Turning events OFF never changes each event's own ON box, so events you switched off yourself stay off when everything comes back on. Right-click the switch for Turn every event's ON box on… / off… to tick or clear every box at once (it asks first). Clicking one event's ON box takes effect and is saved immediately.

THE LIST:
- NEXT PLAY counts down to the next run and flashes orange within 30 minutes. It shows ""page not active"" when the event's event page is not active then, ""campaign ended"" or ""starts (date)"" for an event outside its campaign dates, and ""Pro only"" for an event on a special page in Light.
- START shows the real run times in h:mm:ss (hover to see them all). MODE shows Interrupt or Wait for song. REPEAT MIN is blank when not used.
- A colored stripe at the left of each row shows its event group.
- Click a column header to sort by it; click again to reverse. The sort is remembered.
- Right-click a column header to choose which columns are shown. EVENT is always shown.
- Drag column edges to resize (including EVENT). Widths are remembered. FILE fits the longest path until you resize it yourself.
- RESET COLUMNS (in MORE) restores the default widths and order and shows every column.

MISSING FILES: Event files and folders are checked every morning and whenever the Schedule tab opens. A missing one shows in red as ⚠ MISSING in the FILE column, and the footer says how many are missing (click to show). Clicking the red footer jumps to that event. When the file is back, the warning clears and the diagnostic log says EVENT FILE FOUND AGAIN.

CONNECTION TRANSFER: Hands the stream to a remote broadcaster for a while. Set the DISCONNECT TIME, RECONNECT TIME and days. At the disconnect time BrabeRix disconnects its encoders; at the reconnect time it connects them again, but only if it was live when the transfer began. A reconnect time earlier than the disconnect time means the next day. Overlapping transfers keep BrabeRix disconnected until the last one ends. A transfer in progress survives a restart, cannot be edited or deleted until it ends, and still reconnects when ALL EVENTS is off. RUN NOW starts a test transfer that ends at the reconnect time.

EVENT PAGES (Pro): The Regular page holds your everyday events. Add special pages, such as Christmas Day or Election Night, for days or hours that need a different schedule. While a special page is active, ONLY its events run; the rest of the time the Regular page runs.
- The row of page buttons under the toolbar shows each page, how many events it has, and whether it is ● ON AIR (with the time it ends) or when it starts next. Click a page to show and edit its events; + NEW EVENT adds the event to the page you are looking at.
- + PAGE adds a page. Right-click a page for ACTIVE TIMES…, TURN ON NOW / BACK TO AUTOMATIC, SHOW COUNTDOWN, TAB COLOR, RENAME PAGE…, COPY PAGE… (copies its events, color and countdown setting; the copy has no times yet) and DELETE PAGE… (deletes its events too, after asking). A page can be renamed while it is active.
- The Regular page can be renamed too (right-click it), for example to Weekday Schedule; it still runs whenever no special page is active.
- TAB COLOR gives a page button its own color (Default, Black, Red, Yellow, Orange, Purple, White, Blue, Green, Cyan or Gray); the text color is chosen automatically. The active page always keeps its green outline.
- SHOW COUNTDOWN (off until you turn it on) makes the page button count down live to the page's next start, for example starts in 2:14:07 (or 3d 4:10:00 when it is days away). It turns amber in the last 5 minutes and red in the last minute. While the page is on air the button shows ● ON AIR.
- ACTIVE TIMES: + ADD TIME sets a start and end (date and time to the second). A time may cross midnight (set the end on the next day). Check REPEAT EVERY WEEK for something like every Sunday 6 to 9 AM. Add as many times as you need; EDIT and REMOVE change them.
- TURN ON NOW switches a page on by hand, ignoring its times, until you choose BACK TO AUTOMATIC.
- If two special pages are active at the same time, the one that started most recently wins (a page turned ON NOW wins over all). BrabeRix warns when you save an overlapping time.
- When the page changes, whatever is playing finishes normally; from then on only the new page's events run. A Connection Transfer in progress still reconnects on time. The diagnostic log notes each change (EVENT PAGE: ... is active).
- Right-click an event for COPY TO PAGE (for example to bring your station IDs into a special page) or MOVE TO PAGE.
- NEXT PLAY shows ""page not active"" for an event whose page will not be active at its next time. COMING UP and the console's NEXT EVENT follow the pages, and COMING UP also shows the next page change (▶ PAGE: ... starts).
- The ALL EVENTS switch, filters and search work on the page you are looking at. The duplicate warning compares events on the same page only. Ads from every page go to the same ad report.
- BrabeRix Light runs only the Regular page.

PRINTED SCHEDULE (Pro): Press PRINT on the toolbar (or MORE > Print Schedule). Choose the DAY; the list shows every enabled event that runs that day, using whichever page is active at each time, with its TIME, EVENT, GROUP, PAGE, FILE and LENGTH, and which pages are active when. PRINT… sends it to a printer; SAVE AS PDF… saves it as a PDF (Microsoft Print to PDF). The printout is landscape with a blank NOTES column for the host. In each event, Include in printed schedule (checked by default) decides whether it is listed: clear it for commercials, sweepers and anything else you do not want printed. Events that repeat every few minutes are listed once (for example 6:00:00 AM · every 15 min).

SCHEDULER CLOCK: See section 26.

IMPORT, EXPORT, EXCEL, VALIDATE: In MORE. Export Events saves all events to a backup file; Import Events loads one. Export to Excel saves a spreadsheet of every event for review. Validate Events checks every event for problems, such as missing files or a Connection Transfer whose disconnect and reconnect times match.


16. AD REPORTS (PRO)
SETTING UP AN AD EVENT: In a Play Audio event, open AD REPORT, check Add this play to the Ad Report and enter the CLIENT NAME. The CLIENT NAME list shows your active clients from SETTINGS > BILLING / SALES first (alphabetical), then other names already used in events; pick one, or type a name. A typed name that matches a billing client's name or alternate name, in any capitalization (for example ""joes tire""), is saved as that client's billing name (""Joe's Tire""), so the plays count toward that client's reports and invoices. A client you made inactive is not listed unless an event already uses it. Names typed in the past that are not billing clients drop off the list by themselves once no scheduled event uses them; this never changes your Billing / Sales clients or the Ad Report. A report entry is recorded when the MP3 actually starts playing.

SEVERAL CLIENTS IN ONE MP3: The client name is spot 1 (at 0:00). Under MORE CLIENTS IN THIS MP3, press + ADD CLIENT for each next advertiser in the same MP3 (pick a client from the same list, Billing / Sales clients first, or type a new name). TIME BETWEEN SPOTS sets the spacing: 10, 15, 20, 30 (default) or 60 seconds. The list shows each spot's number and time; REMOVE takes a client off, and the arrows change the order (and the times). Each client is logged when playback actually reaches its spot, with the event name, spot number (for example spot 2 of 3) and the MP3 file name. A spot not reached because the MP3 was stopped or skipped is not logged; a spot past the end of the MP3 is logged just before the end.

RUNNING THE REPORT: Press AD REPORT on the Schedule toolbar (or MORE > Ad Report). Choose ALL or one CLIENT and the FROM and TO dates and times, then APPLY FILTER. The CLIENT list shows only the clients set up in Billing / Sales > CLIENTS (active or not); a client's plays logged under one of its alternate names are included. To take a name off the list, delete that client there. Plays under names that are not clients are kept and still show under ALL. The window lists every play with its DATE & TIME, CLIENT, EVENT / AD, MANUAL and MP3 FILE and, underneath, TOTALS for each client: the total, each week (starting Monday) and each day. The MANUAL column is empty for plays BrabeRix aired itself; for a play added by hand it shows ""Manual"", where it ran and your note (for example ""Manual · On air (remote/live) · County Fair""), in orange.

SAVING: SAVE REPORT saves the shown plays and totals to one CSV file. SAVE ONE FILE PER CLIENT saves a separate CSV for each client for the chosen date range into a folder you pick (named with the call letters, client and dates).

INCLUDE NOTES: the Include notes checkbox in the Ad Report (and in the print preview) decides whether the NOTE column (manual and imported plays) is in SAVE REPORT, SAVE ONE FILE PER CLIENT and the printout or PDF. With notes off and Include file names on, the FILE column gets the room and shows each entire file name; long file names and notes wrap onto a second line instead of being cut off. Both choices are remembered.

BILLING PERIODS: THIS BILLING PERIOD and LAST BILLING PERIOD (second row of buttons) override the FROM and TO dates. With one client chosen, FROM and TO change to that client's billing period from Billing / Sales (the current one, or the one that just ended) and are locked; a note shows it, for example ""THIS BILLING PERIOD: Joe's Tire, 11/1 – 11/30/2026"". With All, each client's plays are shown for that client's own billing period, and clients that are not in Billing / Sales use the FROM and TO dates (the note says how many of each). CLEAR takes the override off and puts your dates back.

PRINTING THE REPORT: PRINT / PDF… opens a preview of the report on your letterhead: the logo and station details from Billing / Sales SETUP, the title ADVERTISEMENT REPORT, PREPARED FOR (the client's name, contact and address from Billing / Sales when one client is shown, otherwise All clients), the report period (or the billing period when THIS / LAST BILLING PERIOD is on), a SUMMARY (total plays, plays by client with any promised plays per period, and plays by week), then every play with the date and time, client, event and a note for manual or imported plays. Include file names adds the MP3 file of each play. Every page shows Page X of Y. PRINT… prints it; SAVE PDF… saves it (with Microsoft Print to PDF) to Documents\BrabeRix Ad Reports, named like ""Joe's Tire Ad Report 2026-11-01 to 2026-11-30.pdf""; OPEN FOLDER opens that folder. The printout shows exactly the plays the report is listing.

PLAYS FROM ANOTHER COMPUTER: when spots run on another computer, for example a laptop at a remote, its plays can be added to this computer's report. On the laptop, open the Ad Report, set the filter so the plays you want are listed (for example the client and the day of the remote), and press EXPORT PLAYS…; save the file (.rcads) to a USB stick, an email or a shared folder. On this computer, open the Ad Report, press IMPORT PLAYS… and pick the file. A summary shows how many plays are in it, from which computer and dates, how many each client has, and how many are already in this report (those are skipped, so importing the same file twice never counts a play twice); press OK to add them. Client names are matched to your Billing / Sales clients (a name or alternate name, any capitalization). Imported plays count in the totals, client delivery and invoices like any other play, and show IMPORTED and the computer's name in the MANUAL / IMPORTED column; DELETE SELECTED… removes them if needed.

ONLY PLAYS THAT WENT OUT: a play is added to the Ad Report only while at least one BrabeRix encoder is connected and streaming (GO LIVE). When a spot plays and nothing is streaming, it is not counted, and the log says so, for example ""AD NOT COUNTED: Joe's Tire (""Top of Hour Ads"") — no encoder was streaming at 2:00:05 PM"". In an MP3 with several clients, each spot is checked when it is reached. Plays you add with ADD PLAYS MANUALLY… are always counted. On a computer that streams another way (another streaming program or a hardware encoder), clear Count plays only while a BrabeRix encoder is streaming in the Ad Report window.

DELETING ENTRIES: Only the entries you pick are removed.
- One entry: click it and press DELETE SELECTED… (or right-click it and choose Delete Selected…, or press the Delete key).
- Several entries: hold Ctrl and click each one (or click the first, hold Shift and click the last), then press DELETE SELECTED… once.
- BrabeRix lists the entries (date, time, client and event or manual note) and asks before deleting. Before anything is removed, a dated copy of the Ad Report is saved in the Ad Report Backups folder (the last 30 are kept), and each deleted entry is noted in the diagnostic log. The audio files are not touched.
- If an unpaid invoice counted a deleted play, BrabeRix names the invoice and offers to open it so the play count can be updated: the invoice window opens with the plays counted again; press SAVE CHANGES. Paid invoices are never changed (BrabeRix only tells you which ones counted the play).
- Tip: if an entry you are looking for is not listed, widen the FROM and TO dates and press APPLY FILTER.

REMOVE MANUAL PLAYS…: Lists only the plays added by hand, for the CLIENT (or All clients) and the FROM and TO days you choose. Nothing is checked to begin with: check only the plays you want removed, then press REMOVE CHECKED. Everything left unchecked stays. The same confirmation, backup copy and invoice check as DELETE SELECTED… apply. Use it, for example, to clear out plays added while testing.

PLAYS ADDED MANUALLY: Some ads air where BrabeRix cannot log them, for example a DJ running a spot at a remote broadcast, or an ad in a podcast. Press ADD PLAYS MANUALLY… (in the Ad Report window, or in Settings > Billing) to add them so they count for reports and billing. Choose or type the CLIENT, the date and time of the FIRST PLAY, HOW MANY plays (for several, set how many minutes apart they ran), WHERE IT RAN (On air (remote/live), Podcast or Other) and an optional NOTE such as ""County Fair remote"" or ""Episode 42"", then press ADD PLAYS. Anyone using BrabeRix can add them. They appear in the report marked MANUAL (for example ""MANUAL · Podcast · Episode 42""). To fix one, double-click it (or right-click it and choose CHANGE MANUAL PLAY…); to remove one or more, use DELETE SELECTED… or REMOVE MANUAL PLAYS… (see DELETING ENTRIES). Plays BrabeRix aired itself cannot be changed, only deleted.


17. CLIENT BILLING AND PROPOSALS (PRO)
SETTINGS > BUSINESS > BILLING / SALES (in the menu on the left of SETTINGS) keeps your advertising clients, what each one pays, their invoices, and proposals for new clients. Play counts come straight from the Ad Report (section 16), including plays added manually, so a client is billed for the plays that actually ran.

THE BILLING SCREEN has four tabs: CLIENTS, INVOICES, PROPOSALS and SETUP. A line at the top warns when invoices are overdue or proposals need a follow-up, or tells you where to start if Setup is not finished.

SETUP (do this first): enter your INVOICE PREFIX (3 to 8 letters or numbers, for example your call letters) and the details printed at the top of every invoice and proposal: station name, call letters, mailing address, phone, email and website. CHOOSE LOGO… adds your logo to printed and PDF invoices and proposals (it is not included in the copy for email). PROPOSAL TERMS are the standard terms printed at the bottom of every new proposal, and PROPOSALS VALID sets how many days a new proposal is valid (30 unless you change it). Enter who checks are payable to, your payment terms (for example ""Please remit within 30 days"" or ""Payable upon receipt"") and how many days after the invoice date an invoice is due (0 = due upon receipt). Press SAVE SETUP. Invoice numbers are your prefix, the year and a number that starts over each January, for example KXYZ2026-0001, KXYZ2026-0002, then KXYZ2027-0001. A new invoice always gets the lowest number not already used that year, so the number of a deleted invoice is used again by the next new invoice (void and replaced invoices keep their numbers). Under ADD-ONS on the same page is your list of extra charges, such as Website homepage ad, Social media post, REMOTE EVENT and Other, each with a DEFAULT PRICE, how it is CHARGED (PER PERIOD: every billing period, such as a website ad; PER EVENT: each event, such as a remote broadcast; ONE TIME: once, such as a production fee), its PRICING (EACH: quantity × price; FLAT PRICE: one price for any quantity) and, for events and one-time charges, when it is billed (BILL: with the first invoice, before the event or after the event). Remote event is in every list; set its default charge here with CHANGE…. + NEW ADD-ON… adds one, CHANGE… (or double-click) changes it, and DELETE removes it from the list (clients, proposals and invoices that have it keep it).

CLIENTS: the left side lists your clients. Under each name is what the client owes: ""$190.00 owed"", ""$310.00 OVERDUE"" in red, or ""Paid to date / $0 balance""; a colored dot marks a client with an unpaid (amber) or overdue (red) invoice. Type in the search box to find a client by name, alternate name or contact. + NEW CLIENT adds a client by name; FROM AD REPORT… lists every client name in the Ad Report that is not set up yet so you can add them in one step. EXPORT CLIENTS… and IMPORT CLIENTS… keep two computers (for example the studio and a laptop for remotes) set up with the same clients: EXPORT CLIENTS… saves the clients you tick (all are ticked at first) with their plans, rates, add-ons and settings, and your add-on list, to a file (.rcclients). On the other computer, IMPORT CLIENTS… shows each client in the file as new or already here (matched by name or alternate name); choose Keep this computer's details (only new clients are added) or Update them to match the file, then IMPORT. Invoices, payments and proposals are never exported or changed, and bill-once items that were already billed are not copied. Pick a client to see their page on the right. The bar at the top of the page always stays in view: the client's name and balance, then SAVE CLIENT, + NEW INVOICE, INVOICES (opens the INVOICES tab showing only this client's invoices), ADD PLAYS MANUALLY… (plays that BrabeRix did not log, section 16) and DELETE CLIENT (the client's invoices and Ad Report plays are kept; a message confirms the client is gone from the Ad Report client list). Below the bar are three sections:
- CONTACT: name, ALTERNATE NAMES (other spellings used in your events, for example ""Joes Tire, Joe's Tire Center""; plays under any of them count for the client, and capitals, spaces and punctuation are ignored), contact, email, phone, address, notes, and Active client (clear it to keep a past client for your records without offering it for new invoices).
- PLAN: choose the plan from the list: Flat rate (the same amount every period, however many plays), Pay per play (the per-play rate times the plays in the period) or Flat rate with included plays (the flat rate covers the included plays; each play beyond them is billed at the per-play rate). Only the boxes the plan needs are shown. There is no minimum on any amount: one cent ($0.01) a play is accepted. PODCAST RATE (pay per play and included-plays plans): check Own rate to bill podcast ads at their own price; otherwise they use the per-play rate. Plays added manually count toward the included plays like any other play; with included plays, the earliest plays use them up and the later ones are the extras. Choose the BILLING PERIOD (monthly, every 2 weeks, weekly or every 3 months) and the day a period starts (PERIOD STARTS): a monthly period starting on the 15th runs from the 15th to the 14th. Check Own due days to give this client different payment days, and Contract to note the contract dates. DELIVERY TARGET is how many plays you promised this client each period (0 = no target). Under the plan, a plain-English summary describes it, for example ""Joe's Tire pays $150.00 a month, including 60 plays, then $2.00 a play. Billed monthly on the 1st. Due 30 days after the invoice."" With a target, the DELIVERY line shows how this period is going, for example ""41 of 60 plays this period · on pace · 9 days left"", or in red ""12 behind pace · 19 still to air in 9 days"", so you can catch a shortfall before you bill.
- CLIENT TYPE (in PLAN): CLIENT, COURTESY CLIENT or PARTNER. A client pays and gets normal invoices; ON THEIR PAPERS has Show ""Make checks payable to"" (on unless you turn it off, for example for a client who pays by card). A courtesy client (free airtime) or partner (an exchange or partnership) gets a STATEMENT OF SERVICES instead of an invoice: the same number series and letterhead, PREPARED FOR, the period, the items provided and the plays, with no prices, no total, no due date and no payment instructions. ON THEIR PAPERS has Show the value provided (on unless you turn it off): the statement then ends with ""Value of airtime and services this period: $240.00 — no payment due""; when it is off it says ""No payment due."" and shows no amounts at all. Statements are saved as No charge: never unpaid or overdue, not in the balance or the UNPAID, OVERDUE and BILLED THIS MONTH cards, and MARK PAID is not needed. The value of each statement is kept for your records: the INVOICES list shows ""No charge (value $240.00)"", and the COURTESY VALUE GIVEN and PARTNER VALUE GIVEN cards show this month's totals. The client list shows COURTESY or PARTNER under the name, and SHOW in the INVOICES tab can list paying clients, courtesy clients or partners. On a new invoice or statement, ON THIS PAPER changes the payable line or the value for that one paper, and the client remembers it. Invoices made earlier keep how they looked.
- PLAYS ON INVOICES (in PLAN, next to CONTRACT): what this client's invoices say about plays: DON'T SHOW PLAYS, SHOW THE NUMBER OF PLAYS (the standard) or SHOW THE NUMBER AND WHEN THEY AIRED. New invoices for the client start with it; changing it on an invoice changes it here too.
- BILL AND PROPOSAL DISCOUNT (in PLAN): BILL is AT THE END OF EACH PERIOD (after it airs) or IN ADVANCE (at the start of each period); only a flat-rate plan can be billed in advance. PROPOSAL DISCOUNT shows a discount carried over from an accepted proposal; REMOVE takes it off this client (invoices already made keep theirs).
- TO BILL ONCE — REMOTE EVENTS AND ONE-TIME CHARGES: charges that go on one invoice only, such as each remote event. Accepted proposals fill this list; + ADD… adds one (item, per event or one time, quantity, price, each or flat price, included, BILL with the next invoice, before the event or after the event, and the EVENT DATE), EDIT… changes one and REMOVE takes it off. STATUS says what happens next: To bill before the event, Set the event date (an event billed before or after needs its date, so BrabeRix knows which invoice it goes on) or Billed on KXYZ2026-0004.
- ADD-ONS ON EVERY INVOICE FOR THIS CLIENT: the extra charges that go on every invoice for this client, one per line with its quantity, price and how it shows on the invoice. + ADD… picks an add-on from your list (or Other) and asks for the quantity and price each; EDIT… (or double-click a line) changes it; REMOVE takes it off. Leave the price at $0.00, or check Included, to list it on the invoice as ""Included in package"" with no charge.
SAVING: changes to a client are kept only when you press SAVE CLIENT. ""● Unsaved changes"" appears beside the buttons until you do, and ""✓ Saved"" afterwards. If you pick another client, change tabs or start an invoice with unsaved changes, BrabeRix asks: YES saves them, NO throws them away, CANCEL stays on the client.

NEW INVOICE: press + NEW INVOICE on a client page (or on the INVOICES tab). The invoice opens in its own window: the left side is what goes on the invoice, the right side is a PREVIEW of the page exactly as it will print, with your logo. Choose the client (if needed) and the BILLING PERIOD; it starts as the client's last finished period, or, for a client billed IN ADVANCE, the current period (the next one if the current period is already billed). LAST PERIOD and THIS PERIOD switch between them, or set any dates. Items in the client's TO BILL ONCE list that are due for these dates (remote events before or after the event, charges for the next invoice) are added as this invoice only lines and marked billed when you save; remove one from the invoice to leave it for later. A PROPOSAL DISCOUNT the client has is filled in as the discount by itself while the period is in the contract (change it and it stays as you set it). BrabeRix counts that client's plays in the Ad Report for those dates (and says how many were added manually and how many were podcast ads) and fills in the plan and the client's add-ons. If the client has manual plays dated outside the chosen period that are not on another invoice, an amber line under PLAYS says so, for example ""⚠ 4 manual plays are dated outside this billing period (11/03–11/04)""; press THIS PERIOD or change the dates to include them. Under ADD-ONS ON THIS INVOICE, + ADD… adds another charge, either on every invoice for this client (it is also added to the client) or on this invoice only; EDIT… (or double-click) changes one; REMOVE takes it off this invoice. ADD PLAYS MANUALLY… adds plays without leaving the invoice. COURTESY DISCOUNT takes a dollar amount or a percent off the whole bill (airplay and add-ons), with an optional reason; a discount never takes a bill below $0.00 and applies to this invoice only. PLAYS ON THE INVOICE chooses what the invoice says about plays: DON'T SHOW PLAYS; SHOW THE NUMBER OF PLAYS (one line under the totals, for example ""Spots aired this period: 62"", with ""(60 promised)"" when the client has a delivery target); or SHOW THE NUMBER AND WHEN THEY AIRED (the same line with every play's date and time listed below it, and where manual plays ran). A new invoice starts with the client's PLAYS ON INVOICES setting (the number only, unless you changed it); if you pick something else here, the client remembers it for its next invoice. Invoices made before this choice existed keep how they looked: with the list if it was checked, otherwise without plays. The printed invoice, the PDF and COPY FOR EMAIL all follow this choice. The TOTAL and the preview update as you go. Finish with SAVE INVOICE (the invoice then opens for viewing), SAVE & PRINT…, SAVE & SAVE PDF… or SAVE & COPY FOR EMAIL. The invoice gets the next number and its due date from your setup (or the client's own due days). Once saved, an invoice's amounts do not change by themselves, even if you later change the client's rates. CANCEL closes the window without saving.

INVOICES: four cards across the top show what is UNPAID, what is OVERDUE, what was PAID THIS MONTH and what was BILLED THIS MONTH; click a card to list those invoices. Below them are + NEW INVOICE, a search box (invoice number, client or status) and SHOW (all invoices, unpaid and overdue, overdue only, paid, void and replaced, paid this month or billed this month). The list shows every invoice, newest first, with a colored status: Unpaid (amber), OVERDUE (red), Paid (green), Void or Replaced (gray). The row of buttons above the list is always there; click an invoice to use them (buttons that do not apply to that invoice stay dimmed): VIEW, EDIT, PRINT, SAVE PDF, COPY FOR EMAIL, MARK PAID, MARK UNPAID, VOID and DELETE. Right-click an invoice for the same actions, or double-click it to view it.

VIEWING AN INVOICE: VIEW opens the invoice as the real printed page (every page, if the play list makes it longer), so what you see is exactly what prints and what goes in the PDF. The top of the window shows its status, total and due date, with large buttons: PRINT…, SAVE PDF…, COPY FOR EMAIL, COPY AS TEXT, EDIT…, MARK PAID… and CLOSE. Maximize the window to see the page larger.

SENDING AN INVOICE: COPY FOR EMAIL puts the invoice on the clipboard: paste it (Ctrl+V) into an email and it appears as a formatted invoice in Gmail and Outlook, or as plain text in a plain-text email (the logo is not included). COPY AS TEXT copies the plain text only. PRINT… prints it and SAVE PDF… saves it as a PDF with your logo (it uses Microsoft Print to PDF in Windows), ready to attach to an email.

THE PRINTED INVOICE: your logo and station details at the top left, and an INVOICE box at the top right with the invoice number, date and due date (a paid, void or replaced invoice is stamped PAID, VOID or REPLACED). Then BILL TO with the client's details, the BILLING PERIOD and PLAN, and a table of items with ITEM, DETAIL and AMOUNT columns. Airplay comes first (podcast ads on their own line when the client has a podcast rate), then each add-on on its own line with a note: ""Included in package"" (no charge), ""Added for this client"" (on every invoice) or ""Added this invoice only"". Then the subtotal, any courtesy discount (with its reason), the TOTAL DUE, who checks are payable to and your payment terms.

EDITING AND CORRECTING: EDIT opens the invoice in the same window as a new invoice, with everything filled in. An unpaid invoice is changed in place and keeps its number and dates (press SAVE CHANGES). A paid invoice is not changed: BrabeRix asks first, then makes a replacement with a new number for you to adjust (press SAVE REPLACEMENT), and the old one is marked Replaced. Void and replaced invoices cannot be edited.

PAYMENTS: MARK PAID records the date (today), the amount (the full total) and a note such as a check number; usually you just press MARK PAID. MARK UNPAID undoes a payment. VOID cancels an invoice (with a reason) and keeps it and its number in your records. DELETE removes an invoice completely, after asking you to confirm, and frees its number for the next new invoice; if it was a replacement, the invoice it replaced goes back to unpaid.

PROPOSALS: the PROPOSALS tab is for businesses that are not clients yet. A proposal offers one plan, or several for the business to choose from, using the same plan types, billing periods and add-ons as your clients. Proposals that need a follow-up or have expired are listed first, in amber, and the tab shows how many, for example ""PROPOSALS (2 due)"". SHOW lists all proposals, the ones that need a follow-up or have expired, open ones (draft, sent, follow up), accepted or declined ones; the search box finds a proposal by number, business, contact or status.

NEW PROPOSAL: press + NEW PROPOSAL. On the left, enter the PROSPECT (business name, contact, email, phone and address) and the PROPOSAL details: VALID UNTIL (30 days from today unless you change it in SETUP), a PERSONAL NOTE that prints at the top, and the TERMS that print at the bottom (they start as your standard terms from SETUP; change them for this proposal, or press USE STANDARD TERMS to put them back). On the right are the PLANS OFFERED. Each plan has its own PLAN NAME (for example Basic, Standard and Premium; blank prints as Option 1, Option 2…), the PLAN (flat rate, pay per play, or flat rate with included plays), the rates, the BILLING PERIOD, PLAYS A PERIOD, the start date (STARTS), the LENGTH (1, 3, 6 or 12 months), BILL, PAYMENT DUE and its add-ons (see ADD-ONS IN A PLAN below). START FROM copies the plan, rates, add-ons and billing of one of your clients as a starting point. BILL: AT THE END OF EACH PERIOD (after it airs) or IN ADVANCE (at the start of each period). Only a flat-rate plan can be billed in advance; plans with plays (pay per play and flat rate with included plays) are always billed at the end of each period, when the plays are counted, with the flat rate and any extra plays on the same invoice. PAYMENT DUE: Billing setup, upon receipt, or 7 to 60 days. The proposal shows when the first invoice goes out and when payment is expected. DISCOUNT is optional: a percent off or dollars off the whole length, or a number of free months at the start; the regular price still shows on the proposal, with the discount on its own line. The line under the plan shows the math, for example ""$150.00 a month × 3 months = $450.00 · First month free -$150.00 · TOTAL $300.00"". For pay per play, PLAYS A PERIOD is the estimate that prices the proposal; for the other plans it is the number of plays you promise, and it becomes the client's delivery target. + ADD PLAN adds another plan, COPY PLAN copies the selected one, REMOVE takes it out, and the arrows change the order. Check the box beside each plan (or Include this plan on the proposal) to offer it: send one plan or several. Press SAVE PROPOSAL: it gets the next number (P-0001, P-0002…; numbers are never reused) and opens for viewing.

ADD-ONS IN A PLAN: under the plan's settings is ADD-ONS IN THIS PLAN, a table of your add-ons. Check IN PLAN for each one in this plan, then set INCLUDED / EXTRA (INCLUDED prints as part of the plan with no price, so the customer sees the value; EXTRA adds its price), CHARGED (PER PERIOD, PER EVENT or ONE TIME), PRICING (EACH or FLAT PRICE), QTY (for example 4 social posts a month, or 2 remote events), PRICE and, for events and one-time charges, BILL (with the first invoice, before the event or after the event). AMOUNT shows the result, for example ""$25.00 a month"", ""2 × $150.00 = $300.00"" or ""included"". Each plan has its own add-ons: Basic can have the social post as an extra and Premium include it. + ADD-ON… makes a new add-on right there (for example a special event) and can save it to your list. To change an add-on, click its row and press EDIT… (or double-click its name, or right-click it): change its name, default price, how it is charged, pricing and billing; an add-on in your list is changed there too. DELETE… (or the Delete key) asks whether to delete it from your add-on list and this proposal, or only take it out of this plan. Type a price into PRICE at any time; a price above $0.00 on an included add-on makes it an extra. Per-period extras are added to every period; events and one-time extras count once toward the plan's total.

THE PRINTED PROPOSAL: your logo and station details at the top left and a PROPOSAL box at the top right with the proposal number, date and VALID UNTIL date. Then PREPARED FOR (the business) and PREPARED BY (your station), your personal note, and the plans: one plan prints under ""OUR PROPOSAL""; several print side by side under ""CHOOSE THE PLAN THAT FITS"", each with its plan, start date and length, its add-ons in two groups (INCLUDED and EXTRAS), the price for the length, events and one-time extras, any discount, its TOTAL, and a PAYMENT line, for example Billed monthly in advance, at the start of each month · due in 30 days · first invoice December 1, 2026, payment expected by December 31, 2026. Remote event: billed before each event.. The terms and an ACCEPTANCE block (signature, name and date, and the plan chosen when there are several) are at the bottom. An accepted, declined or expired proposal is stamped ACCEPTED, DECLINED or EXPIRED, and the chosen plan is marked.

SENDING A PROPOSAL: VIEW shows the proposal exactly as it prints, with its status and history at the top. EMAIL… saves the PDF (with your logo) in Documents\BrabeRix Proposals, opens that folder with the file selected, and opens a new email to the prospect with the subject and a short message already filled in: drag the PDF into the email to attach it (Windows cannot attach it for you). The proposal is then marked SENT. SAVE PDF… saves the PDF wherever you choose (and asks whether to mark a draft as sent), PRINT… prints it, and COPY FOR EMAIL puts a formatted copy (without the logo) on the clipboard to paste into an email. MARK SENT marks it sent without sending anything from BrabeRix.

FOLLOWING UP: CHECK AGAIN… sets a follow-up IN 30 DAYS, IN 60 DAYS or IN 90 DAYS. On that day the proposal turns amber and moves to the top of the list, the PROPOSALS tab shows it as due, the line at the top of Billing says so, and the log gets a line at startup and at the morning check, for example ""PROPOSAL FOLLOW-UP DUE: P-0004 Smith Hardware (Mary Smith)"". A sent proposal that passes its VALID UNTIL date turns EXPIRED by itself and is listed the same way. For a due or expired proposal choose RE-SEND…, CHECK AGAIN… for later, ACCEPTED… or DECLINED…. RE-SEND… gives the proposal a fresh VALID UNTIL date, moves start dates that have passed to the 1st of next month, and opens it so you can check the dates and prices; SAVE & RE-SEND marks it re-sent and opens it to email or save.

ACCEPTED… AND DECLINED…: ACCEPTED… asks which plan they chose when the proposal offered several, then adds the business as a client with that plan: the plan, rates, billing period, PERIOD STARTS (the plan's start date), contract dates (start to end of the length), delivery target and add-ons, and a note saying which proposal it came from. If a client with the same name (or alternate name) is already in your list, BrabeRix asks whether to give that client the plan or add a new client; invoices already made are never changed. Then you can open the new client to check the details. The client also gets the plan's BILL setting (in advance or at the end of each period) and PAYMENT DUE, its remote events and one-time charges in TO BILL ONCE, and the proposal's discount as PROPOSAL DISCOUNT, which new invoices apply by themselves during the contract: free months make the first invoices free (airtime and every-period add-ons), a percent comes off every invoice, and dollars off come off the first invoice. Each shows on the invoice as its own line, for example Proposal P-0001: first month free, so the regular price stays visible; you can still change it on any invoice. DECLINED… takes an optional reason (price, timing, not interested…) and keeps the proposal in the list, greyed out, as a record; a declined proposal can still be re-sent later. Every proposal keeps a short dated HISTORY, for example ""Created 11/8 · Sent 11/8 · Follow up in 30 days (12/8) · Re-sent 12/9 · Accepted (Premium) 12/15"".

DELETING PROPOSALS: select one or several proposals (hold Ctrl or Shift to pick several) and press DELETE… (or the Delete key, or right-click > Delete). BrabeRix asks once, saves a backup copy of your billing records in the Billing Backups folder first, and then removes them. Clients made from accepted proposals are not changed, and proposal numbers are not reused.

YOUR BILLING RECORDS: everything is kept in billing.xml in the BrabeRix data folder (section 29), and a dated safety copy is saved in the Billing Backups folder each time anything changes (the last 60 are kept). Sales tax is not added to invoices.

TEST PLAYS: If you add manual plays to try out billing, remove them afterwards with REMOVE MANUAL PLAYS… in the Ad Report (section 16), so they are not counted on a real invoice.

18. STREAM ENCODERS AND GO LIVE
WHERE: SETTINGS > ON AIR > ENCODERS.

THE LIST: One row per encoder: ON (used when GO LIVE is pressed), NAME, SERVER, TYPE, FORMAT and STATUS. Light has one encoder; Pro has no limit (each adds some CPU and upload use). STATUS shows Connected with the time, Reconnecting with the seconds until the next try, Off, or the reason in plain words, for example Login refused - check the password, or another source is already connected; Server didn't answer - check the host and port; Server name not found - check the host.

ADDING AND EDITING: + ADD ENCODER opens the Edit Encoder window. Double-click a row or press EDIT to change one. DUPLICATE copies the selected encoder (switched off until edited). REMOVE deletes it (disconnect it first). The arrows change the order.

EDIT ENCODER WINDOW:
- QUICK SETUP: paste the address from your stream host (such as server.example.com:8000 or https://server:8000/live) and press FILL IN to fill host, port and mount.
- Choose ICECAST, SHOUTCAST V1 or SHOUTCAST V2; fields that do not apply are hidden (SHOUTcast v1 has no mount; v2 uses a stream ID).
- Enter the password (SHOW reveals it), automatic reconnection, and whether it connects on GO LIVE.
- FORMAT sets the MP3 bitrate. STATION INFO sets the stream name, genre and public listing.
BrabeRix warns before saving two encoders that point at the same server and mount. Changes to a connected encoder apply the next time it connects.

GO LIVE: Press GO LIVE (or Alt+L) to connect every encoder that is ON. The button turns red while live; press again to disconnect. If a connection drops and automatic reconnection is on, BrabeRix keeps retrying. A disconnect you make on purpose is logged as INTENTIONAL DISCONNECT with the reason: the operator (ON AIR — DISCONNECT or Alt+L), a scheduled Disconnect, Toggle Live or Connection Transfer event, or BrabeRix closed while live. These are not drops or failures: they are not counted in the drop totals, downtime, uptime or reliability alerts, the daily summary lists them as intentional disconnects, and going live again afterwards is logged as reconnecting after an intentional disconnect. A real drop (network, server or encoder error) is still logged and counted as a failure. Song titles are sent to the stream as each song starts.

EXPORT AND IMPORT: EXPORT… saves one encoder (.rcencoder) or all encoders (.rcencoders). IMPORT… adds encoders from a file, or loads a file into an existing encoder (it asks which). Right-click an encoder for the same choices. In Pro the password is stored in protected form and restored on import; Light leaves it out and asks for it. Imported encoders start switched OFF. Damaged or changed files are refused. Older .bbencoder.xml files still import. License keys are never included.

LOCK ENCODER SETTINGS (Pro): One switch locks every encoder. GO LIVE still works, but encoders cannot be added, edited, removed, reordered, exported, imported or switched on or off. Use it before handing BrabeRix to other hosts.

NOW PLAYING TEXT FILE: Below the encoder list. WRITE TO FILE keeps a text file updated with the current song for other software such as BUTT; WRITE NOW writes it immediately. Songs are sent to the stream (Live365) and this file as ARTIST - TITLE. A scheduled event's audio is sent by its file name only (for example ""Joe's Diner - Fall Special"" for Joe's Diner - Fall Special.mp3), never the event's name or group, so name event files the way listeners should see them.


19. CONNECTION RELIABILITY
WHERE: SETTINGS > ON AIR > CONNECTION RELIABILITY.

For each encoder: a green dot when connected, yellow while reconnecting, red when disconnected; CONNECTED FOR; LAST CONNECTED and LAST RECONNECT; DROPS TODAY (connections lost by themselves); DOWNTIME TODAY · 7D · 30D; and UPTIME 24H · 7D · 30D. Only time while GO LIVE is on and that encoder is ON is counted, so going off air on purpose or a sleeping computer is never downtime. Uptime shows — until at least five minutes have been watched. Today's counts restart at midnight.

HISTORY: Press HISTORY… (or double-click a row, or right-click an encoder > Connection history…) for the last 30 days, day by day, including reconnect attempts. The history is kept for 30 days. This page only watches the encoders; it never connects or disconnects them.

COPY REPORT: Press COPY REPORT (on this page for every encoder, or in the Connection history window for that encoder) to put a plain-text report on the clipboard, then paste it (Ctrl+V) into an AI chat, an email or a document. It lists each encoder's server, status, drops, downtime and uptime, a day-by-day table for 30 days, every hour that had a drop, downtime or reconnect attempt (with a count by hour of day, to show patterns), and the encoder lines from today's diagnostic log. It never contains passwords, user names or license keys.


20. VOICE TRACKING AND PRELISTEN (PRO)
SET UP: Choose VOICE TRACK INPUT and PRELISTEN OUTPUT (see section 10).

MAKING A VOICE TRACK: Select the outgoing song on the console, open the Voice Track tab and press REFRESH PLAYLIST POSITION. Check the OUTGOING and INCOMING songs shown. Enter the voice track's artist and title and choose the bitrate (192 kbps is standard). PREVIEW OUTGOING TAIL and PREVIEW INCOMING INTRO play on the prelisten output only. Press RECORD VOICE, speak, then STOP RECORDING. PREVIEW VOICE plays it back; RETAKE records again; SAVE & INSERT places it in the playlist between the two songs. Voice tracks are saved as stereo MP3 files; unfinished takes are kept in Voice Track Drafts.

PLAYLIST VIEWER: Opens a window that mirrors the console playlist. CURRENT finds the playing song; USE AS OUTGOING selects a song as the outgoing song. MOVE UP, MOVE DOWN or drag to reorder upcoming songs (the playing song cannot be moved). Changes show on the console immediately.

PRELISTEN: Use the PRE column in the playlist, or right-click a song or cart and choose PRELISTEN ON SELECTED OUTPUT; STOP PRELISTEN ends it. Prelisten plays only on the prelisten output and never goes to air.


21. WEATHER
LOCATIONS: SETTINGS > AUTOMATION > WEATHER. Weather comes from the U.S. National Weather Service; no account or key is needed. + ADD CITY adds a location (Light has one; Pro has no limit). For each location enter a U.S. ZIP code or a city with its two-letter state, choose Fahrenheit/MPH or Celsius/km/h, the refresh interval (1 to 1440 minutes), whether to fill missing readings from the closest station under 50 miles, and whether it is the header location (or SHOW NONE IN HEADER). The red X removes a location. Save, or use REFRESH NOW / TEST to check it.

HEADER PANEL: Top line: location and temperature. Middle line: high, low, feels-like and chance of rain or snow. Bottom line: sky condition and how long ago it updated. If an update fails or the reading is old, the panel dims and shows STALE in amber. Point at the panel for humidity, wind, gusts, pressure, dew point, visibility, sunrise, sunset, the forecast and the observation station. Left-click to refresh; right-click for the panel color and OPEN WEATHER PAGE.

ALERTS: During a National Weather Service alert, the bottom line shows the alert name (with +1 MORE when there are several). Warnings flash red, watches are orange, advisories and statements are yellow. Click the alert line to read the full text.

WEATHER PAGE: The Weather tab (Alt+E) has a tab for each location showing its city, state and temperature, with the full report. REFRESH CITY updates one location; REFRESH ALL (or Alt+U) updates all.

CREATE POST: makes a ready-to-paste weather post. CREATE POST (beside REFRESH CITY) is for the city that is showing; CREATE POST — ALL CITIES (beside REFRESH ALL) makes one post with every city, in alphabetical order, each in its own block. The Weather Post window has the options at the top: INCLUDE current conditions, today's high and low, sunrise and sunset (each city's times, for example ""🌅 Sunrise 6:58 AM · 🌇 Sunset 5:30 PM"", left out for a city whose times are not known yet), the 3-day forecast, active alerts, emojis, and the sign-off and hashtags; SPONSORED BY (for this post only: type a sponsor or pick one of your Billing / Sales clients) adds a line such as ""Weather sponsored by Joe's Tire""; SIGN-OFF starts from your station name and call letters (for example ""Brought to you by LHR — Liberty Heritage Radio"" and hashtags) and your changes are remembered (DEFAULT puts it back). The PREVIEW shows the post exactly as it will be copied; you can edit the words, but changing an option rebuilds it. COPY puts it on the clipboard to paste anywhere. Each city shows the time its weather was updated, and an amber line warns when a city's weather is over an hour old (press REFRESH first). Only alerts still in effect are included, with their end time and source, for example ""Winter Storm Warning until 6 PM Monday (NWS Boise ID)"". The text-only post has no picture. Copying a post is noted in the diagnostic log, with the sponsor if there is one. Drag city tabs to reorder them; right-click a city tab for its color. WEATHER SETTINGS opens the settings page.

Weather runs in the background and never interrupts playback or streaming.


22. LIBRARY: MUSIC BOX, AUDIO INSPECTOR, FILE DOCTOR AND PLAYLIST AUDIT (PRO)
PLAYLIST BUILDER: builds a playlist while the console keeps playing on air (nothing here changes the on-air playlist). ADD FILES… opens the Windows Open window: pick one or several files (Ctrl or Shift + click); they are added after the selected row. You can also drag MP3s (or a folder or a playlist) from Windows Explorer onto the list. IMPORT PLAYLIST… brings in a saved playlist (added to the end or replacing the list). Drag rows to reorder, or use MOVE UP / MOVE DOWN; REMOVE (or Delete) takes the selected rows out; SHUFFLE ▼ has Shuffle and Shuffle, Artist 1 / 60, 120 or 180 Minutes. ▶ PRELISTEN plays the selected track on the prelisten output only (never on air); ■ STOP stops it. The line under the list shows the number of items, the total time, the file name and any missing files (in red). NEW starts an empty list, SAVE and SAVE AS… save it as an .m3u8 playlist that BrabeRix and BrabeRix Production can open, and USE AS SHOW PLAYLIST makes it the show for the MAIN | SHOW switch on the console. The list being built is saved automatically and is still there after a restart. RIGHT-CLICK A TRACK in the builder for Edit artist and title, Find metadata online and Search Google for song and artist, the same as in the main playlist (ALSO SAVE ARTIST AND TITLE INTO THE AUDIO FILE ITSELF works the same way).

MUSIC BOX: Builds playlists from a music folder. The screen has two panels: settings, buttons and the generation log on the left, and the generated playlist on the right with its track count and total time above it. Choose the music folder (Include subfolders as needed) and press Scan Folder. Set the playlist length in hours and the separation rules (same artist, same last name, same title and same file: minimum hours or tracks), and optionally exclude tracks used in the previous playlist. The rules are strictly kept: a track is never placed if it would break a checked rule, and the playlist stops short instead (the log says ""Rules prevented adding more tracks""). Same artist goes by the lead artist, ignoring capitals, punctuation and a leading ""The"": ""Glen Campbell with Russ Taff"", ""Johnny Cash & June Carter"" and ""Kenny Rogers feat. Wynonna Judd"" count as Glen Campbell, Johnny Cash and Kenny Rogers; backing artists such as ""with The Jordanaires"" do not count. Same last name (off until you check it) keeps apart only the last names you type in the box beside it, separated by commas (for example: Cash, Carter, Williams), with its own minimum hours, in any capitalization: with Cash entered, ""Johnny Cash"" and ""ROSANNE CASH"" are kept apart. Names you do not enter are not affected. It uses the lead artist's last name, skips Jr., Sr., II and III (""Hank Williams Jr."" is Williams), and a group named for a family uses the family name (""The Carter Family"" is Carter). The names are saved with your presets. A file with no artist tag takes its artist from a file name written ""Artist - Title"". Times between plays are measured from the start of one play to the start of the next. After every Generate Playlist, the whole list is checked again and the log shows ""every checked rule is kept"" or lists each break. Press Save / Export M3U to save. Save Preset and Load Preset keep your rules. Remove Selected and Clear Playlist edit the generated list; removing tracks moves the rest closer together, so the list is checked again and you are warned if a rule is now broken. SHUFFLE PLAYLIST… reshuffles a playlist you already have: choose the .m3u8 or .m3u file, and Music Box puts its tracks in a new random order that keeps every checked rule (set the rules first). Any track that cannot be placed without breaking a rule is left out and listed in the log, so the new playlist is fully compliant. The save window then opens in the same folder with a new name (the original name plus SHUFFLED and the date and time); the original playlist is never overwritten. Names you edited in the console are kept in the new file.

AUDIO INSPECTOR: IMPORT AUDIO FILE analyzes a file without playing it on air: format, length, levels and problems. SEND TO FILE DOCTOR passes it to File Doctor.

FILE DOCTOR: Checks and repairs audio files.
- MODE: OFF (accepts nothing), ANALYZE ONLY (reads and fully decodes files without changing them; the safe default) or AUTO REPAIR (MP3 only; asks you to confirm).
- SELECT FILES or SELECT FOLDER adds files; songs that fail on air can be sent automatically; RUN NOW processes one chosen file immediately. The status line and progress bar show the work.
- AUTO REPAIR rebuilds an MP3 at REPAIR BITRATE and trims long silence at the start and end only (SILENCE THRESHOLD dB and MIN SILENCE SEC decide what counts). The rebuilt file must fully decode and pass a second check before it replaces the original; otherwise the original stays.
- ARCHIVE: the untouched original is copied into the dated File Doctor Archive first. OPEN ARCHIVE opens it, BROWSE changes it, RESTORE ORIGINAL puts back the original for the selected history row.
- ARCHIVE RETENTION: KEEP FOREVER, KEEP FOR DAYS (DAYS TO KEEP) or KEEP LAST ORIGINAL FILES (ORIGINALS TO KEEP). Only archived originals are ever removed.
- REPAIR SELECTED, SHOW ALL HISTORY and OPEN FILE LOCATION work on the history list.

PLAYLIST AUDIT: AUDIT PLAYLIST checks the current playlist without playing it: missing or unreadable files, unknown artist or title, duplicates, artist and title separation (MIN ARTIST SEPARATION, MIN TITLE SEPARATION), years outside MIN YEAR and MAX YEAR, and unusual sample rates. SEND SELECTED TO FILE DOCTOR and SEND ALL REPAIRABLE FILES TO FILE DOCTOR pass files on for repair.

CLEAR: Audio Inspector, File Doctor and Playlist Audit each have CLEAR, which empties that screen only. It never deletes or changes files, repairs or settings.


23. RELIABILITY: DRIVES, BACKUP PLAYLIST, SILENCE DETECTOR AND WATCHDOG
WHERE: SETTINGS > SAFETY & HELP > RELIABILITY. The backup playlist, silence detector and watchdog are Pro; drive watch works in every edition.

DRIVE WATCH: Every 2 seconds BrabeRix checks each drive it uses: the drives with your playlist songs, event files, the backup playlist and the recording folder.
- When one disconnects (for example an external USB drive), the diagnostic log says DRIVE DISCONNECTED with the drive letter, its name and how many playlist songs and event files are on it, and a red ⚠ DRIVE MISSING bar appears under the playlist buttons on the console.
- Songs on a missing drive are not marked as damaged files and are not sent to File Doctor. Instead of skipping through the whole playlist, BrabeRix stops there: with the backup playlist on it switches to the backup playlist (below); otherwise the playlist pauses and the log says so.
- Scheduled events whose file is on the missing drive are skipped and logged (SCHEDULED EVENT SKIPPED). Events whose files are on another drive still play.
- When the drive comes back, the log says DRIVE RECONNECTED and how long it was missing, and the red bar goes away. A paused playlist continues by itself at the song where it stopped.
- The Daily Summary lists every drive disconnect (section 24).

BACKUP PLAYLIST (Pro): A playlist that keeps the station on the air when the drive with your main playlist disconnects.
- Make a playlist (.m3u or .m3u8) of songs copied to the C: drive, and save the playlist on C: too (for example with Music Box, section 22). Both the playlist and every song in it must be on C:, the drive Windows runs from, so it can't be lost with the external drive.
- In BACKUP PLAYLIST (WHEN A DRIVE IS MISSING), press CHOOSE PLAYLIST… and pick it. BrabeRix checks it: if the playlist or any song is not on C:, or any song is missing, it lists them and does not accept the playlist.
- CHECK NOW checks it again and shows, for example, ""Backup playlist ready: 120 songs, 7h 42m, all on C:"". The same check runs at every start and with the morning event file check, and a problem is written to the diagnostic log. REMOVE clears the choice.
- Check USE BACKUP PLAYLIST WHEN A DRIVE IS MISSING to turn it on (it is off until you check it). It can only be checked once a backup playlist has been chosen and is ready.
- WHAT HAPPENS: when the drive with the main playlist disconnects, BrabeRix saves its place in the main playlist (the song that would have played next) and a copy of the main playlist, clears the console playlist, loads the backup playlist and starts playing it. The stream stays connected. A flashing ⚠ BACKUP PLAYLIST ACTIVATED bar appears under the playlist buttons, and the log says BACKUP PLAYLIST ACTIVATED.
- WHEN THE DRIVE COMES BACK: the backup playlist keeps playing; the bar changes to ""D: is back. Click to reload the main playlist.""
- CLICKING THE BAR reloads the main playlist and continues at the song where it left off, and the bar goes away (the log says BACKUP PLAYLIST ENDED). If you click it while the drive is still missing, BrabeRix says the main playlist can't be reloaded yet, keeps the backup playlist playing and leaves the bar on.
- The bar also goes away if you clear the playlist yourself (PLAYLIST > CLEAR PLAYLIST) to load a different one.
- If BrabeRix is restarted while the backup playlist is in use, the bar comes back and clicking it still reloads the main playlist.

SILENCE DETECTOR (Pro): ENABLE SILENCE DETECTOR watches the program while a playlist song is playing. If the level stays below SILENCE THRESHOLD (dB) for DELAY BEFORE ACTION (SECONDS), it takes the RECOVERY ACTION: Log Only, Play Next Track or Restart Current Track. CURRENT STATUS shows what it sees. It never acts while playback is stopped, paused or on standby. LOCK SILENCE DETECTOR SETTINGS prevents accidental changes.

WATCHDOG (Pro): ENABLE WATCHDOG AUTO-RESTART runs a small companion program, BrabeRix Watchdog, alongside BrabeRix.
- BrabeRix writes a small ""heartbeat"" every 2 seconds. If the heartbeat stops for 75 seconds (180 seconds while the mic is live), BrabeRix is frozen: the watchdog closes the frozen copy and starts BrabeRix again. If BrabeRix closes by itself (a crash), the watchdog starts it again.
- A heartbeat that can't be read for a moment is simply read again; it never causes a restart.
- After a restart the watchdog waits until the new copy is running (RESTART CONFIRMED), tries once more if it is not, and the new copy starts its own watchdog, so BrabeRix is never left without one. A copy started by the watchdog never shows a message box, because nobody may be there to answer it.
- Closing BrabeRix yourself never triggers a restart. BrabeRix also checks its own playback every few seconds and recovers a stalled song before a restart is needed.
- WATCHDOG HISTORY: every start, stop and restart is written to watchdog-history.log in the BrabeRix data folder (section 29), for example ""RESTART | Reason=STALE UI HEARTBEAT | HeartbeatAgeSeconds=80"". At each start, BrabeRix writes the last entry into the diagnostic log as ""Last watchdog history"". The Daily Summary says whether the watchdog was running after every start (section 24).


24. DIAGNOSTIC LOG AND DAILY LOG FILES
WHERE: SETTINGS > SAFETY & HELP > DIAGNOSTIC LOG.

The log lists everything BrabeRix does: songs, events, encoders, the mic, recordings, file problems and recoveries. On start, today's earlier lines are reloaded from today's log file above a separator line; the screen clears at midnight. EXPORT LOG saves the log to a file; COPY LOG copies it to the clipboard.

DAILY SUMMARY: DAILY SUMMARY… shows a one-page summary of any day you choose (back as far as you have daily log files):
- PLAYBACK: songs played and music time, songs played more than once, scheduled events run, skipped, cancelled or cut off, missing event files, bad audio files and event page changes (a page simply being active when BrabeRix starts is not counted as a change).
- STREAMING: connections lost, reconnected and failed; STREAM OFF AIR, each time the stream was disconnected on purpose (by a scheduled DISCONNECT event, by the operator, or because BrabeRix was closed) with its start, end and length; and for each encoder its on-air time, downtime, drops, reconnect attempts and uptime. The uptime counts only the time a connection was wanted, so the off-air time is listed separately.
- ADS: ad plays per client with their times; plays added by hand are marked ""manual"".
- RECORDINGS, MICROPHONE AND ALERTS: recordings saved, microphone time, silence-detector actions, playback stalls, each start of BrabeRix with its reason (first start of the day, normal start after closing, watchdog restart with its reason, or after an unexpected close such as a crash or power cut), whether the watchdog was running after every start, drive disconnects and reconnects, backup playlist use, the log flood guard and CPU alerts. COPY puts it on the clipboard for pasting into an AI chat; SAVE AS… saves it as a text file or PDF. Each finished day's summary is also saved automatically next to the daily log files as BrabeRix_Summary_YYYY-MM-DD.txt (after midnight, or at the next start if the computer was off).

LOG FLOOD GUARD: If something goes wrong and the same thing happens over and over, the log stays readable. An identical line repeated in a row is written once, followed by ""(the previous line repeated N more times)"". If more than 300 lines arrive in one minute, ordinary lines are held back and a LOG FLOOD GUARD line says how many and when; important lines (drives, the backup playlist, scheduled events, encoders, the watchdog, starts and closes) are always written.

DAILY CSV LOG ARCHIVE: Every line is also saved to a daily file named BrabeRix_Log_YYYY-MM-DD.csv. A new file starts at midnight and older files are never deleted automatically. SAVE LOCATION shows the folder; BROWSE changes it (earlier files are not moved); OPEN LOG FOLDER opens it. A problem writing the file never affects broadcasting.


25. CPU ALERTS
WHERE: SETTINGS > SAFETY & HELP > CPU ALERTS. Choose which levels may show a warning: Moderate, Elevated, High (80 percent or more for ten seconds), Very High (90 percent) and Critical (95 percent), and the cooldown in minutes between warnings. OK dismisses a warning and starts the cooldown; IGNORE hides CPU warnings until BrabeRix restarts; DISABLE CPU ALERTS turns them off. Alerts never affect broadcasting.


26. CLOCK SETTINGS
WHERE: SETTINGS > AUTOMATION > CLOCK. The page shows the computer time and the BrabeRix header-clock time.

HEADER CLOCK ADJUSTMENT: Moves the header clock from -12 to +12 hours (for example, to show a station's time zone). DETECT COMPUTER TIME sets it back to the computer time. It never changes Windows.

EVENT SCHEDULER USES: WINDOWS CLOCK (normal) or BRABERIX DISPLAY CLOCK (events follow the adjusted header clock). CLOCKS MATCH is shown when there is no adjustment. Logs, recordings, cue sheets and timers always use the computer time.


27. THEME, STARTUP OPTIONS, STATION IDENTITY AND LAYOUT
WHERE: SETTINGS > LOOK & FEEL > THEME / SETTINGS.

THEMES: Choose the INTERFACE THEME: WINDOWS CLASSIC, BrabeRix Studio (dark, the usual), BrabeRix Light, True Black, Deep Navy, Steel Gray or Broadcast Light. WINDOWS CLASSIC looks like a standard Windows program (Windows colors, buttons and lists, and it follows Windows High Contrast) but keeps the working colors that matter on air: PLAY, STOP, NEXT, BREAK, MIC, RECORD, GO LIVE, MONITOR, the ON AIR and REC lights, the meters, the carts and the warning bars. Light has Windows Classic, BrabeRix Studio and BrabeRix Light; Pro has all seven. ACCENT (Pro) sets the color of highlights, selected tabs and headings: Theme color (the theme's own), Blue, Green, Purple, Orange, Cyan, Red or Bronze (Windows Classic uses your Windows highlight color). Themes from earlier versions that are no longer offered (Midnight, Ocean Blue, Studio Green, Red Alert, Purple Night, Broadcast Yellow, Broadcast Orange, Electric Cyan, Burgundy and Bronze) change by themselves to the closest current theme, with their color kept as the accent; the diagnostic log notes it.

STATION IDENTITY: STATION NAME and CALL LETTERS (used in the header and in suggested file names) and the BRANDING FONT.

STATION LOGO (TOP BAR): put your station logo in the top bar beside BrabeRix and your station name. Press CHOOSE LOGO… and pick a picture of any size or shape (PNG, JPG, BMP or GIF). BrabeRix resizes its own copy to fit the top bar, about 50 pixels tall and up to 150 pixels wide, keeping its shape (a transparent PNG keeps its see-through background); your original file is not changed. MAKE WHITE BACKGROUND TRANSPARENT (on unless you clear it) removes the white around the outside of the logo so it blends into the top bar; only white that touches the outer edges of the picture is removed, so white inside the logo (inside a round badge, or white lettering) stays white, and the edges are softened so there is no white halo. The previews show the ORIGINAL and how it looks IN THE TOP BAR; clear the box to keep the white, and the logo is redone at once. Show station logo in the header turns it on or off; REMOVE takes it away. Logo LEFT of the name (the usual) and Logo RIGHT of the name choose which side of the station name the logo sits on; check one and the top bar changes at once. On the right, the logo sits after the longer of the two lines (the name or the line under it), sized to the full height of the name area and never cut off; the top bar makes room for it. When the window is too narrow, the menu buttons shrink first and the logo hides only as a last resort, coming back when there is room. Clicking the logo goes to the Console. The logo panel can be moved like the other top-bar panels (section 3).

STARTUP OPTIONS: GO LIVE ON STARTUP, PLAY PLAYLIST ON STARTUP, SHUFFLE ON STARTUP — ARTIST 1 / [60, 120 or 180] MINUTES, SHUFFLE ON STARTUP — NO RESTRAINTS, CROSSFADE ON STARTUP and REPEAT PLAYLIST ON STARTUP. SHUFFLE ON STARTUP — ARTIST 1 / … shuffles the playlist so the same artist plays at most once in the minutes chosen in the box beside it (60, 120 or 180), the same as the artist shuffles on PLAYLIST CONTROL (section 6). NO RESTRAINTS is a regular random shuffle. Only one of the two shuffles can be on: checking one clears the other. Shuffle and the modes are applied before playback starts. With either shuffle on, the playlist does not line up where it left off (section 7).

CONSOLE FONT SIZES: PLAYLIST FONT SIZE and CART FONT SIZE.

CONTROL BLOCKS: The bottom controls are four blocks: PLAY CONTROLS, METERS, MIC / VOLUME / RECORD and USER TIMER. Drag a block by the dotted grip on its top edge and drop it where the blue line appears; the order is saved. LOCK CONTROL LAYOUT hides the grips (here and on the top bar, section 3) and keeps the divider between the playlist and the cart wall from moving (section 4); RESET CONTROL LAYOUT restores the original order.

PROFILES: SAVE PROFILE saves your whole setup to a file; LOAD PROFILE loads one, for example to move your setup to another computer.

VOICE TRACK AND PRELISTEN DEVICES: See section 10.


28. HOTKEYS AND STREAM DECK
The full list is in SETTINGS > LOOK & FEEL > HOTKEYS.
Alt+P Play / Pause · Alt+S Stop · Alt+N Play Next · Alt+B Arm / Disarm Break · Alt+H Shuffle Playlist (regular)
Alt+Shift+E Scheduled Events On / Off · Alt+Shift+S Main / Show Playlist · Alt+Shift+1 Shuffle, Artist 1 / 60 Minutes · Alt+Shift+2 Shuffle, Artist 1 / 120 Minutes · Alt+Shift+3 Shuffle, Artist 1 / 180 Minutes
Alt+M Microphone on / off · Alt+O Local monitor mute / restore
Alt+R Start / stop recording · Alt+C Clear cue sheet · Alt+F Open recording files
Alt+L Go Live / Disconnect
Alt+D Cart drawer · Alt+W Pop-out cart window · Alt+1 to Alt+9 and Alt+0 Carts 1 to 10 on the visible cart wall
Alt+T Show / hide show notes · Alt+K Go to Console · Alt+E Go to Weather · Alt+U Refresh all weather
NumPad keys work as well when Num Lock is on.

STREAM DECK: Assign these hotkeys to Stream Deck buttons (System > Hotkey) to control BrabeRix from a Stream Deck.


29. WHERE BRABERIX KEEPS ITS FILES
FINDING YOUR WAY IN SETTINGS: The menu on the left of SETTINGS is grouped by task, and each group has its own color (the colors follow your theme): START HERE (SETUP CHECKLIST), ON AIR (encoders, recording and audio), SOUND (equalizer), AUTOMATION (weather, clock), BUSINESS (billing and sales), LOOK & FEEL (theme, hotkeys) and SAFETY & HELP (reliability, alerts, logs, user guide, license). Type in SEARCH SETTINGS to find a setting by any word on it; press Enter (or click a page in the list) to go straight to that setting, which lights up for a few seconds. SHOW ADVANCED SETTINGS (at the bottom of the menu) also lists the pages most people rarely need (connection reliability, clock, CPU alerts, diagnostic log, license agreement); search finds them either way. ""✓ Saved"" appears at the top right whenever a change is saved. Weather settings save by themselves a moment after a change (SAVE NOW saves at once), and billing setup saves by itself when you leave the page.

SETUP CHECKLIST: START HERE > SETUP CHECKLIST shows what is set up (✓) and what still needs doing (!), such as the station name, sound card, stream encoder, recording folder and watchdog; optional items are marked ○. GO THERE opens the setting.

RESET ALL SETTINGS: On LOOK & FEEL > THEME / SETTINGS, RESET ALL SETTINGS… puts every preference back to its default: theme and colors, font sizes, top bar and column layout, startup options, crossfade, auto-duck, mic bed level, events auto-on, reliability and CPU alert settings and the equalizer. Your playlist, carts and cart wall, scheduled events, encoders, audio devices, folders, weather locations, station name and logo, billing, the Ad Report, show notes and license are kept. It asks twice, cannot be used while you are on the air or recording, saves a copy of your current settings first (profile-before-reset with the date, in the BrabeRix data folder; LOAD PROFILE with that file undoes the reset) and then closes BrabeRix; start it again to see the result.

SETTINGS AND DATA: Your settings, playlist, carts, events, encoders, ad report, cue sheet, resume point, last-played list, show notes, connection history, billing (billing.xml, with dated safety copies in Billing Backups and your invoice logo in Billing Logo) and the top-bar logo (Header Logo) are kept in the BrabeRix folder in your Windows application data (%APPDATA%\BrabeRix). Uninstalling or upgrading BrabeRix does not delete them. The same folder holds the Ad Report Backups folder (a dated copy before entries are deleted), watchdog-history.log (section 23) and, while the backup playlist is in use, main-playlist-before-backup.m3u8 (the saved copy of your main playlist).

RECORDINGS: The folder chosen in RECORDING & AUDIO.

DAILY LOGS: The folder shown in DIAGNOSTIC LOG > DAILY CSV LOG ARCHIVE.

FILE DOCTOR ARCHIVE: The folder shown on the File Doctor page.


30. SAFE DAILY OPERATION
Before leaving the station unattended:
- Check that the playlist files exist and the Schedule shows no ⚠ MISSING files.
- Check the bottom of the Schedule tab for ad campaigns ending within 3 days, and renew or let them end.
- Check that events show the right NEXT PLAY times and ALL EVENTS is on.
- Check that encoders have automatic reconnection on and Connection Reliability looks normal.
- Check that the recording drive has free space (no LOW DISK).
- Check the startup options, and that the watchdog and silence detector are on (Pro).
- Check that the backup playlist is ready (SETTINGS > SAFETY & HELP > RELIABILITY > CHECK NOW) and turned on (Pro), and that no red DRIVE MISSING bar is showing.
- Make sure external drives are firmly connected, and that Windows is not allowed to put them to sleep (see DRIVE DISCONNECTED in section 31).
Test new or changed events with RUN NOW, and test new sound settings (equalizer, mixer feed) by recording off air. Review the diagnostic log and ad reports regularly. A daily Restart Application event is optional.


31. TROUBLESHOOTING
FIRST STEP: Open SETTINGS > SAFETY & HELP > DIAGNOSTIC LOG. Most problems are explained there in plain words. For a whole day at a glance, press DAILY SUMMARY… and choose the day (section 24); COPY puts it on the clipboard to paste into an AI chat or an email.

READING THE LOG: Each line starts with the time. Useful words to search for: BAD TRACK SKIPPED (a damaged song), DRIVE DISCONNECTED / DRIVE RECONNECTED, BACKUP PLAYLIST, SCHEDULED EVENT (TRIGGERED, SKIPPED, EXPIRED, CANCELLED), EVENT FILE MISSING, Encoder connection failed, All encoders disconnected, CPU ALERT, Last watchdog history, APPLICATION START and APPLICATION CLOSE, and LOG FLOOD GUARD.

DRIVE DISCONNECTED: An external drive dropped off. Check its cable (plug it straight into the computer rather than a hub) and its power supply. Windows can also put USB drives to sleep: open Control Panel > Power Options > Change plan settings > Change advanced power settings > USB settings > USB selective suspend setting, set it to Disabled, and press OK. If a drive keeps disconnecting it may be failing; keep a backup copy of everything on it. Set up the backup playlist (section 23) so the station keeps playing if it happens again.

BACKUP PLAYLIST ACTIVATED: The drive with the main playlist disconnected and the backup playlist took over. Reconnect the drive, wait for DRIVE RECONNECTED, then click the flashing bar to reload the main playlist where it left off.

LIVE365 SAYS ""403 MOUNTPOINT IN USE"": Live365 is still holding the previous connection, usually because BrabeRix was closed and reopened within a minute or two. BrabeRix keeps retrying; it clears by itself. Waiting a minute or two between closing and reopening BrabeRix avoids it.

ENCODER WILL NOT CONNECT: Read its STATUS. Check the server type, host, port, mount or stream ID, user name and password, and that no other source is already connected.

NO SOUND ON THE STREAM: Make sure GO LIVE is red and the encoder is ON. With the internal mixer, only BrabeRix sound reaches the stream. Check the equalizer OUTPUT level and that the program meter moves.

MUSIC SOUNDS DOUBLED OR ECHOED WHEN THE MIC IS ON: Your USB mixer sends the program back; turn on MIXER SENDS PROGRAM BACK (section 10).

DISTORTION ON THE STREAM: If CLIP GUARD lights often, lower the equalizer OUTPUT or the boosted bands.

CAN'T HEAR ANYTHING LOCALLY: Check that MUTE (Alt+O) is green, MASTER VOLUME is up, and the PROGRAM OUTPUT DEVICE is the one you are listening to.

AN EVENT DID NOT RUN: Check that its ON box is checked, ALL EVENTS is on, the days and times are right, the file is not ⚠ MISSING, and that Do not run if delayed did not skip it (see the log).

SONG SHOWS THE WRONG NAME: Re-import the playlist and use the CHECK PLAYLIST choices, or use EDIT ARTIST AND TITLE.

PRELISTEN IS SILENT: Choose a PRELISTEN OUTPUT in VOICE TRACK AND PRELISTEN DEVICES and press REFRESH DEVICES.

SCREEN LOOKS CUT OFF: Maximize BrabeRix and check Windows display scaling.

BRABERIX CLOSED UNEXPECTEDLY OR RESTARTED BY ITSELF: With the watchdog on, BrabeRix restarts by itself and the next song after the one that was playing is lined up. The Daily Summary lists the start as ""watchdog restart"" with the reason, and the diagnostic log shows ""Last watchdog history"". If restarts happen often, send the diagnostic log and watchdog-history.log for review.";
        /// <summary>
        /// Builds the result in two steps, and their order matters. The first `Replace` turns every
        /// CR+LF pair into a bare LF, so all endings become LF. The second turns every LF into
        /// `Environment.NewLine`. Replacing LF directly would turn an existing CR+LF into CR+CR+LF,
        /// which is a doubled break. Worked example on Windows, where `NewLine` is CR+LF: the input
        /// "A\r\nB\nC" becomes "A\nB\nC" after the first step, and then "A\r\nB\r\nC" after the
        /// second. On a platform whose `NewLine` is LF, the second step leaves "A\nB\nC" as it is.
        /// A lone CR with no LF after it matches neither pattern and is kept unchanged. The getter
        /// does the work again on every read, since nothing is cached, so callers that read it
        /// often may want to keep the returned string.
        /// </summary>
        internal static string Value { get { return Text.Replace("\r\n", "\n").Replace("\n", System.Environment.NewLine); } }
    }
}
