/*
 * Holds configuration in static fields that Marker, EntryPoint and Menu read directly.
 * LoadSettings fills every field from plugins/SimpleSpeedRadar.ini, with a default for any missing
 * entry. WriteSettings saves only the window and alert positions, FastSpeed, MarkerSize and
 * LockTime. The keys, MarkerColor and DrawBlip are only ever read from the file.
 */
using System.Drawing;
using System.Windows.Forms;
using Rage;
using Rage.Attributes;
using Rage.Native;
using RAGENativeUI;
using SimpleSpeedRadar.Classes;

namespace SimpleSpeedRadar
{
    class Settings
    {
        // Keys
        internal static Keys ToggleRadar;
        internal static Keys MenuKey;
        internal static Keys RadarLeft;
        internal static Keys RadarRight;
        internal static Keys RadarForward;
        internal static Keys RadarBackward;
        internal static Keys RadarUp;
        internal static Keys RadarDown;
        internal static Keys LockTargetKey;

        //Window Settings
        internal static float WindowX;
        internal static float WindowY;

        internal static float SpeedingAlertX;
        internal static float SpeedingAlertY;

        // System Settings
        internal static Color MarkerColor;
        internal static float FastSpeed;
        internal static float MarkerSize;
        internal static bool DrawBlip;
        internal static int LockTime;

        /// <summary>
        /// The path is relative to the working directory. Each Read or ReadEnum returns the given
        /// default when its key is absent from the file.
        /// </summary>
        internal static void LoadSettings()
        {
            string settingsFile = "plugins/SimpleSpeedRadar.ini";
            InitializationFile ini = new InitializationFile(settingsFile);
            ini.Create();

            // Keys
            ToggleRadar = ini.ReadEnum("Keys", "ToggleRadar", Keys.F5);
            RadarLeft = ini.ReadEnum("Keys", "RadarLeft", Keys.NumPad4);
            RadarRight = ini.ReadEnum("Keys", "RadarRight", Keys.NumPad6);
            RadarForward = ini.ReadEnum("Keys", "RadarForward", Keys.NumPad8);
            RadarBackward = ini.ReadEnum("Keys", "RadarBackward", Keys.NumPad2);
            RadarUp = ini.ReadEnum("Keys", "RadarUp", Keys.NumPad9);
            RadarDown = ini.ReadEnum("Keys", "RadarDown", Keys.NumPad3);
            LockTargetKey = ini.ReadEnum("Keys", "LockTarget", Keys.L);
            MenuKey = ini.ReadEnum("Keys", "MenuKey", Keys.F6);

            // UI Settings
            WindowX = ini.Read<float>("UI", "WindowX", 30f);
            WindowY = ini.Read<float>("UI", "WindowY", 525f);

            SpeedingAlertX = ini.Read<float>("UI", "SpeedingAlertX", 30f);
            SpeedingAlertY = ini.Read<float>("UI", "SpeedingAlertY", 435f);

            // Color.FromName gives a colour with all components zero for an unknown name. Marker
            // passes only R, G and B, with a fixed alpha.
            MarkerColor = Color.FromName(ini.Read<string>("UI", "MarkerColor", "Blue"));

            // System Settings
            FastSpeed = ini.Read<float>("System", "FastSpeed", 60f);
            MarkerSize = ini.Read<float>("System", "MarkerSize", 3f);
            DrawBlip = ini.Read<bool>("System", "DrawBlip", true);
            // Measured in seconds. EntryPoint multiplies it by 1000 for the timeout sleep.
            LockTime = ini.Read<int>("System", "LockTime", 60);
        }

        /// <summary>
        /// Opens the same path without calling Create. A notification confirms the save once the
        /// writes return.
        /// </summary>
        internal static void WriteSettings()
        {
            string settingsFile = "plugins/SimpleSpeedRadar.ini";
            InitializationFile ini = new InitializationFile(settingsFile);

            //UI Settings
            ini.Write("UI", "WindowX", WindowX);
            ini.Write("UI", "WindowY", WindowY);


            ini.Write("UI", "SpeedingAlertX", SpeedingAlertX);
            ini.Write("UI", "SpeedingAlertY", SpeedingAlertY);

            // System Settings
            ini.Write("System", "FastSpeed", FastSpeed);
            ini.Write("System", "MarkerSize", MarkerSize);
            
            ini.Write("System", "LockTime", LockTime);

            Game.DisplayNotification("~b~Settings Saved!");
        }
    }
}
