using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace SimpleSpeedRadar.Tests
{
    // Each test starts the plugin in the stand-in host, in a folder of its own, and types commands to it.
    // The output is split at each "world" command's first line, so part N follows the Nth "world".
    public class JobTests
    {
        /// <summary>
        /// A vehicle 8 m straight ahead of the player's start, where the marker sits by default (0
        /// 8 1). It goes 30 m/s, which the expected texts show as 67 MPH, high enough to be alerted
        /// with default settings.
        /// </summary>
        private const string Speeder = "vehicle ADDER FAST01 0 8 0 30";
        /// <summary>
        /// xUnit builds a new JobTests for each test, so each test gets its own folder. The two Run
        /// calls inside one test share it, settings file included.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Relative to the host's working directory, which Run sets to folder.
        /// </summary>
        private string SettingsFile => Path.Combine(folder, "plugins", "SimpleSpeedRadar.ini");

        [Fact]
        public void StartLogsAndCreatesTheSettingsFile()
        {
            // With no commands the host runs only its two start-up ticks and exits at end of
            // input, so all output lands in part 0.
            Assert.Contains("[LOG] Speed Radar Plugin initialized", Run(null)[0]);
            Assert.True(File.Exists(SettingsFile));
        }

        [Fact]
        public void SettingsFileValuesTakeEffectAtStart()
        {
            // Every key is moved off its default, and the radar keys swap places pairwise (forward
            // on NumPad2 rather than NumPad8, and so on). The hold counts of
            // MarkerMovesWithTheKeysAndFollowsThePlayer then reach the same 1 9 2 only if the file
            // was read.
            string settings = "[Keys]\nToggleRadar=F7\nMenuKey=F8\nLockTarget=K\nRadarForward=NumPad2\nRadarBackward=NumPad8\nRadarRight=NumPad4\nRadarLeft=NumPad6\n"
                + "RadarUp=NumPad3\nRadarDown=NumPad9\n[UI]\nWindowX=100\nSpeedingAlertY=200\nMarkerColor=Red\n[System]\nFastSpeed=40\nMarkerSize=5\nDrawBlip=false\nLockTime=1\n";
            string[] parts = Run(settings, "vehicle CAR CAR01 0 12 0 20", "key F7", "wait 0.1", "frame", "world",
                "hold NumPad2 8", "hold NumPad8 4", "hold NumPad4 8", "hold NumPad6 4", "hold NumPad3 8", "hold NumPad9 4", "frame", "world", "key K", "key F8", "frame");
            // Size 5 and red come from the file. The panel moves to X 100 and the alert to Y 200,
            // and their other coordinates keep the defaults.
            Assert.Contains("DRAW_MARKER 1 0 8 1 0 0 0 0 0 0 5 5 5 255 0 0 100", parts[0]);
            Assert.Contains("DrawRectangle (100 525 320 160)", parts[0]);
            Assert.Contains("DrawRectangle (30 200 400 70)", parts[0]);
            // CAR01 at 20 m/s (45 MPH) passes FastSpeed 40 yet must get no red blip, since
            // DrawBlip is false. The 36 held ticks (1.8 s) outlast LockTime 1, so the dismissal is
            // logged before the second listing.
            Assert.DoesNotContain("Red on CAR01", parts[1]);
            Assert.Contains("Blipped vehicle dismissed", parts[1]);
            Assert.Contains("DRAW_MARKER 1 1 9 2 ", parts[1]);
            // K stands in for the lock key and F8 for the menu key, whose title must be drawn in
            // the last frame.
            Assert.Contains("Radar target locked.", parts[2]);
            Assert.Contains("\"Simple Speed Radar\"", parts[2]);
        }

        [Fact]
        public void MissingOrUnreadableSettingsFallBackToTheirDefaults()
        {
            // An unknown key name, text for a number and an empty size must each fall back to the
            // default. F5 still toggles, the marker is size 3 and blue, and 25 m/s (56 MPH) stays
            // below the default fast speed.
            string[] parts = Run("[Keys]\nToggleRadar=Nope\n[System]\nFastSpeed=abc\nMarkerSize=\n", "vehicle CAR CAR01 0 8 0 25", "key F5", "wait 0.1", "frame");
            Assert.Contains("DRAW_MARKER 1 0 8 1 0 0 0 0 0 0 3 3 3 0 0 255 100", parts[0]);
            Assert.Contains("\"56 MPH\"", parts[0]);
            Assert.DoesNotContain("SPEEDING VEHICLE DETECTED", parts[0]);
        }

        [Fact]
        public void RadarTurnsOnAndOff()
        {
            // 10 m/s reads far below the fast speed, so only the radar window is expected. The
            // second F5 turns the radar off, and the last frame must draw nothing of it.
            string[] parts = Run(null, "vehicle CAR CAR01 0 8 0 10", "key F5", "wait 0.1", "frame", "world", "key F5", "frame");
            Assert.Contains("[SUBTITLE] Speed Radar Activated", parts[0]);
            // The whole native argument list is pinned down here, so any change to the marker call
            // fails this line.
            Assert.Contains("DRAW_MARKER 1 0 8 1 0 0 0 0 0 0 3 3 3 0 0 255 100 False True 2 False \"\" \"\" False", parts[0]);
            Assert.Contains("\"SPEED RADAR\"", parts[0]);
            Assert.Contains("[SUBTITLE] Speed Radar Deactivated", parts[1]);
            Assert.DoesNotContain("DRAW_MARKER", parts[1]);
            Assert.DoesNotContain("SPEED RADAR", parts[1]);
        }

        [Fact]
        public void MarkerMovesWithTheKeysAndFollowsThePlayer()
        {
            // Net four held ticks on each axis (8 one way, 4 back) take the marker from 0 8 1 to 1
            // 9 2, 1 m further ahead, right and up. The player then moves to 10 0 0 at heading 90,
            // where forward is -X and right is +Y. The same offsets (9 ahead, 1 right, 2 up) give
            // 10 - 9, 0 + 1, 2, which is 1 1 2 after the marker type 1.
            string[] parts = Run(null, "key F5", "hold NumPad8 8", "hold NumPad2 4", "hold NumPad6 8", "hold NumPad4 4", "hold NumPad9 8", "hold NumPad3 4", "frame", "world", "player 10 0 0 90 in", "frame");
            Assert.Contains("DRAW_MARKER 1 1 9 2 ", parts[0]);
            Assert.Contains("DRAW_MARKER 1 1 1 2 ", parts[1]);
        }

        [Fact]
        public void SpeedPanelShowsTheVehicleReadWhileThePlayerIsInAVehicle()
        {
            // CAR01 is 8 m ahead, shown as 26 FT, and 20 m/s shows as 45 MPH in lime green. Once
            // the player is on foot ("out"), neither the window nor the marker may be drawn.
            string[] parts = Run(null, "vehicle ADDER CAR01 0 8 0 20", "key F5", "wait 0.1", "frame", "world", "player 0 0 0 0 out", "frame");
            Assert.Contains("DrawRectangle (30 525 320 160)", parts[0]);
            Assert.Contains("DrawText \"45 MPH\" \"Arial Bold\" 34 (40 560) LimeGreen", parts[0]);
            Assert.Contains("\"PLATE: CAR01\"", parts[0]);
            Assert.Contains("\"MODEL: ADDER\"", parts[0]);
            Assert.Contains("\"DIST: 26 FT\"", parts[0]);
            Assert.Contains("\"[TRACKING]\"", parts[0]);
            Assert.DoesNotContain("SPEED RADAR", parts[1]);
            Assert.DoesNotContain("DRAW_MARKER", parts[1]);
        }

        [Fact]
        public void SpeedColourTurnsOrangeTenBelowFastSpeedAndRedFromIt()
        {
            // CAR01 is deleted so that CAR02 is the one read. 23 m/s shows as 51 MPH, expected
            // orange, and 27 m/s as 60 MPH, expected red, both against the default fast speed.
            string[] parts = Run(null, "vehicle CAR CAR01 0 8 0 23", "key F5", "wait 0.1", "frame", "world", "delete CAR01", "vehicle CAR CAR02 0 8 0 27", "wait 0.1", "frame");
            Assert.Contains("\"51 MPH\" \"Arial Bold\" 34 (40 560) Orange", parts[0]);
            Assert.Contains("\"60 MPH\" \"Arial Bold\" 34 (40 560) Red", parts[1]);
        }

        [Fact]
        public void SpeederIsBlippedAndAlerted()
        {
            // With default settings the alert box sits at 30 435 and names speed, plate and model.
            // The listing must show the speeder made persistent, with an unnamed red blip.
            string[] parts = Run(null, Speeder, "key F5", "wait 0.1", "frame", "world");
            Assert.Contains("DrawRectangle (30 435 400 70)", parts[0]);
            Assert.Contains("\"SPEEDING VEHICLE DETECTED\"", parts[0]);
            Assert.Contains("DrawText \"67 MPH | FAST01 | ADDER\" \"Arial Bold\" 18 (40 470)", parts[0]);
            Assert.Contains("vehicle FAST01 ADDER at 0 8 0 speed 30 persistent", parts[1]);
            Assert.Contains("blip \"\" Red on FAST01", parts[1]);
        }

        [Fact]
        public void FasterSpeederReplacesTheBlippedOneAndSlowerDoesNot()
        {
            // The three speeders sit 100 m apart, and the player stops 8 m behind each in turn for
            // two ticks. FAST02 (35 m/s) must take over from FAST01 (30 m/s), while FAST03 (32
            // m/s), slower than the blipped one, is left alone.
            string[] parts = Run(null, Speeder, "vehicle ADDER FAST02 0 108 0 35", "vehicle ADDER FAST03 0 208 0 32", "key F5", "wait 0.1",
                "player 0 100 0 0 in", "wait 0.1", "player 0 200 0 0 in", "wait 0.1", "frame", "world");
            Assert.Contains("\"78 MPH | FAST02 | ADDER\"", parts[0]);
            // The newline right after the speed checks that no " persistent" follows on FAST01's
            // line.
            Assert.Contains("FAST01 ADDER at 0 8 0 speed 30\n", parts[1]);
            Assert.Contains("FAST02 ADDER at 0 108 0 speed 35 persistent", parts[1]);
            Assert.Contains("FAST03 ADDER at 0 208 0 speed 32\n", parts[1]);
            // Exactly one blip line may remain.
            Assert.Single(parts[1].Split('\n'), line => line.StartsWith("blip"));
            Assert.Contains("blip \"\" Red on FAST02", parts[1]);
        }

        [Fact]
        public void AlertClearsAfterLockTimeAndWhenThePlayerIsOver300MetresAway()
        {
            // Part 1 starts with the listing taken before the 1.5 s wait, so it still shows the
            // blip. It then holds the dismissal log and a frame without the alert, since the wait
            // outlasts LockTime 1. Part 2 must list no blip and no persistent vehicle.
            string[] parts = Run("[System]\nLockTime=1\n", Speeder, "key F5", "wait 0.1", "world", "wait 1.5", "frame", "world");
            Assert.Contains("blip \"\" Red on FAST01", parts[1]);
            Assert.Contains("[LOG] Blipped vehicle dismissed and blip deleted", parts[1]);
            Assert.DoesNotContain("SPEEDING VEHICLE DETECTED", parts[1]);
            Assert.DoesNotContain("blip", parts[2]);
            Assert.DoesNotContain("persistent", parts[2]);

            // The same folder means the first Run's LockTime 1 file is read again, but this run
            // lasts only about 0.4 s. At 0 299 0 the player is 291 m from FAST01 and the alert
            // stays. At 0 400 0 the player is 392 m away, and part 2, the listing after that move
            // plus the last frame, must show everything released.
            parts = Run(null, Speeder, "key F5", "wait 0.1", "player 0 299 0 0 in", "frame", "world", "player 0 400 0 0 in", "frame", "world", "frame", "world");
            Assert.Contains("SPEEDING VEHICLE DETECTED", parts[0]);
            Assert.Contains("blip \"\" Red on FAST01", parts[1]);
            Assert.DoesNotContain("blip", parts[2]);
            Assert.DoesNotContain("persistent", parts[2]);
            Assert.DoesNotContain("SPEEDING VEHICLE DETECTED", parts[2]);
        }

        [Fact]
        public void LockKeyLocksAndUnlocksTheLastVehicleRead()
        {
            // CAR01 is read at 10 m/s and locked. The player then moves 92 m away and the same
            // plate is set to 20 m/s. The locked panel must show 45 MPH, with no marker drawn
            // while locked. The second L must remove the cyan "Locked Target" blip.
            string[] parts = Run(null, "vehicle ADDER CAR01 0 8 0 10", "key F5", "wait 0.1", "key L", "player 0 100 0 0 in", "vehicle ADDER CAR01 0 8 0 20", "wait 0.5", "frame", "world", "key L", "frame", "world");
            Assert.Contains("[NOTIFICATION] ~b~Radar target locked.", parts[0]);
            Assert.Contains("\"[TARGET LOCKED]\"", parts[0]);
            Assert.Contains("\"45 MPH\"", parts[0]);
            Assert.DoesNotContain("DRAW_MARKER", parts[0]);
            Assert.Contains("blip \"Locked Target\" Cyan on CAR01", parts[1]);
            Assert.Contains("CAR01 ADDER at 0 8 0 speed 20 persistent", parts[1]);
            Assert.Contains("[NOTIFICATION] ~g~Radar target unlocked.", parts[1]);
            Assert.DoesNotContain("Locked Target", parts[2]);
        }

        [Fact]
        public void LockKeyDoesNothingWithNoVehicleReadAndUnlocksWhenTheLockedVehicleIsGone()
        {
            // With no vehicle read, the L press must leave no lock message and the marker is drawn
            // as usual.
            string[] parts = Run(null, "key F5", "wait 0.1", "key L", "wait 0.5", "frame", "world");
            Assert.DoesNotContain("locked", parts[0]);
            Assert.Contains("DRAW_MARKER", parts[0]);
            Assert.DoesNotContain("blip", parts[1]);

            // After the locked vehicle is deleted, the marker must be drawn again.
            parts = Run(null, "vehicle ADDER CAR01 0 8 0 10", "key F5", "wait 0.1", "key L", "wait 0.5", "world", "delete CAR01", "wait 0.5", "frame");
            Assert.Contains("Radar target locked.", parts[0]);
            Assert.Contains("DRAW_MARKER", parts[1]);
        }

        [Fact]
        public void MenuKeyOpensAndClosesTheMenuAndTheKeysMoveThroughIt()
        {
            // Down then Return opens UI Settings. Back returns to the main menu, and F6 closes it,
            // so part 2 holds no DrawText at all. F6 once more reopens the menu in part 3.
            string[] parts = Run(null, "key F6", "frame", "world", "key Down", "key Return", "frame", "world", "key Back", "key F6", "frame", "world", "key F6", "frame");
            Assert.Contains("\"Simple Speed Radar\"", parts[0]);
            Assert.Contains("\"> Radar Settings\"", parts[0]);
            Assert.Contains("\"  UI Settings\"", parts[0]);
            Assert.Contains("\"  System Tools\"", parts[0]);
            Assert.Contains("\"  ~b~Save Settings\"", parts[0]);
            Assert.Contains("\"> Window X Position < 30 >\"", parts[1]);
            Assert.DoesNotContain("DrawText", parts[2]);
            Assert.Contains("\"Simple Speed Radar\"", parts[3]);
        }

        [Fact]
        public void RadarSettingsChangeTheRunningRadar()
        {
            // Inside Radar Settings, four Lefts on the first item lower the fast speed so that a
            // 25 m/s car (56 MPH) is alerted. One Right on the second item takes the marker size
            // from 3 to 4. 59 Lefts on the third item cut the lock time from 60 far enough that
            // the alert has expired 1.5 s later.
            string[] parts = Run(null, "key F6", "key Return", Repeat("key Left", 4), "key Down", "key Right", "key Down", Repeat("key Left", 59), "key F6",
                "vehicle CAR CAR01 0 8 0 25", "key F5", "wait 0.1", "frame", "world", "wait 1.5", "frame");
            Assert.Contains("DRAW_MARKER 1 0 8 1 0 0 0 0 0 0 4 4 4 ", parts[0]);
            Assert.Contains("\"56 MPH | CAR01 | CAR\"", parts[0]);
            Assert.Contains("Blipped vehicle dismissed", parts[1]);
            Assert.DoesNotContain("SPEEDING VEHICLE DETECTED", parts[1]);
        }

        [Fact]
        public void UISettingsMoveThePanelAndTheAlert()
        {
            // One Right on each of the four UI Settings items moves the panel and the alert by 1
            // each way: panel 30 525 to 31 526, alert 30 435 to 31 436.
            string[] parts = Run(null, "key F6", "key Down", "key Return", "key Right", "key Down", "key Right", "key Down", "key Right", "key Down", "key Right", "key F6",
                Speeder, "key F5", "wait 0.1", "frame");
            Assert.Contains("DrawRectangle (31 526 320 160)", parts[0]);
            Assert.Contains("DrawRectangle (31 436 400 70)", parts[0]);
        }

        [Fact]
        public void ClearBlippedVehicleDismissesItAndClearsTheAlert()
        {
            // Down, Down, Return opens System Tools, and the next Return picks its first item.
            // That must clear the alert, the blip and the persistence.
            string[] parts = Run(null, Speeder, "key F5", "wait 0.1", "key F6", "key Down", "key Down", "key Return", "key Return", "frame", "world");
            Assert.Contains("\"SPEED RADAR\"", parts[0]);
            Assert.DoesNotContain("SPEEDING VEHICLE DETECTED", parts[0]);
            Assert.DoesNotContain("blip", parts[1]);
            Assert.DoesNotContain("persistent", parts[1]);
        }

        [Fact]
        public void ResetMarkerPositionBringsTheMarkerBackInMarkerColor()
        {
            // The marker is first pushed 1 m forward, right and up. System Tools' second item then
            // puts it back at 0 8 1, still red from the file.
            string[] parts = Run("[UI]\nMarkerColor=Red\n", "key F5", "hold NumPad8 4", "hold NumPad6 4", "hold NumPad9 4",
                "key F6", "key Down", "key Down", "key Return", "key Down", "key Return", "wait 0.1", "frame");
            Assert.Contains("[NOTIFICATION] ~b~Simple Speed Radar~s~\nRadar moved to your current position.", parts[0]);
            Assert.Contains("DRAW_MARKER 1 0 8 1 0 0 0 0 0 0 3 3 3 255 0 0 100", parts[0]);
        }

        [Fact]
        public void SaveSettingsWritesTheFileThatTheNextStartReads()
        {
            // Return enters Radar Settings, Right raises Fast Speed, and Back returns to the main
            // menu. Up then wraps from the first item to the last, Save Settings. The file must
            // hold the defaults except Fast Speed 65, and a second start must show 65 on that
            // item.
            Assert.Contains("[NOTIFICATION] ~b~Settings Saved!", Run(null, "key F6", "key Return", "key Right", "key Back", "key Up", "key Return")[0]);
            string saved = File.ReadAllText(SettingsFile);
            foreach (string key in new[] { "WindowX = 30", "WindowY = 525", "SpeedingAlertX = 30", "SpeedingAlertY = 435", "FastSpeed = 65", "MarkerSize = 3", "LockTime = 60" })
            {
                Assert.Contains(key, saved);
            }
            Assert.Contains("\"> Fast Speed < 65 >\"", Run(null, "key F6", "key Return", "frame")[0]);
        }

        /// <summary>
        /// Joins the copies with newlines, so one params entry stands for several command lines.
        /// </summary>
        private static string Repeat(string command, int times) => string.Join("\n", Enumerable.Repeat(command, times));

        /// <summary>
        /// A null settings leaves any file already in the folder alone. Otherwise the text replaces
        /// the settings file before the host starts.
        /// </summary>
        private string[] Run(string settings, params string[] commands)
        {
            Directory.CreateDirectory(folder);
            if (settings != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
                File.WriteAllText(SettingsFile, settings);
            }
            // The host and the plugin are taken from the test's own output folder.
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            ProcessStartInfo start = new ProcessStartInfo("mono", $"\"{Path.Combine(bin, "RagePluginHook.exe")}\" \"{Path.Combine(bin, "SimpleSpeedRadar.dll")}\"")
            {
                WorkingDirectory = folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            using (Process host = Process.Start(start))
            {
                // Closing input right after the last command lets the host reach end of input and
                // exit. Reading all output before WaitForExit keeps the host from blocking on a
                // full pipe.
                host.StandardInput.Write(string.Join("\n", commands));
                host.StandardInput.Close();
                string output = host.StandardOutput.ReadToEnd();
                host.WaitForExit();
                // The separator is dropped by Split, so each part after the first begins with the
                // player's position.
                return output.Split(new[] { "player at " }, StringSplitOptions.None);
            }
        }
    }
}
