/*
 * Starts the plugin: one fiber for the radar key and marker movement, and one fiber that clears a
 * speeding flag after Settings.LockTime seconds. It then loads settings and builds the menu, whose
 * Main hibernates this entry fiber. Turning the radar on creates a Marker and subscribes the two
 * frame-render handlers. The marker's position is then recomputed on every tick from the player's
 * position and heading plus three adjustable offsets. Settings must load before the menu is built,
 * because the menu items take their starting values from the Settings fields.
 */
using System.Drawing;
using System.Windows.Forms;
using Rage;
using Rage.Attributes;
using Rage.Native;
using RAGENativeUI;
using SimpleSpeedRadar.Classes;

[assembly: Plugin("Simple Speed Radar", Description = "Reads the speed, plate and model of vehicles passing a radar marker ahead of the player's car and flags speeders.", EntryPoint = "SimpleSpeedRadar.EntryPoint.Main")]

namespace SimpleSpeedRadar
{
    public static class EntryPoint
    {
        /// <summary>
        /// Flipped only by the toggle key. Render handlers and the timeout logic read it.
        /// </summary>
        public static bool isRadarActive = false;
        /// <summary>
        /// Set true when the radar is enabled. Set false when a flag is cleared while the radar is
        /// off.
        /// </summary>
        public static bool isSpeedWindowActive = true;
        /// <summary>
        /// The current Marker, or null while the radar is off.
        /// </summary>
        private static Marker radarMarker = null;
        public static string PathModifier = "Plugins/SimpleSpeedRadar/";
        public static string UIExtension = ".png";

        // Radar position offsets
        private static float radarForwardOffset = 8f;
        /// <summary>
        /// Offsets are in world units along the player's forward, right and up directions. They
        /// keep their values across toggles until ResetRadarPosition restores 8, 0 and 1.
        /// </summary>
        private static float radarRightOffset = 0f;
        private static float radarHeightOffset = 1f;
        public static Texture radarTexture;

        /// <summary>
        /// The two fibers are started first. The settings are loaded and then the menu is built
        /// last, because the menu's Main never returns.
        /// </summary>
        public static void Main()
        {
            Game.LogTrivial("Speed Radar Plugin initialized");
            
            // Start key toggle handler
            GameFiber.StartNew(HandleRadarToggle);
            GameFiber.StartNew(HandleBlippedVehicles);
            // Removing a handler that was never added is a no-op for a C# event.
            Game.FrameRender -= RenderSpeedRadar;
            
            // Load settings
            Settings.LoadSettings();
            
            // Load menu
            Menu.Main();
        }

        /// <summary>
        /// Once a flag is set, this fiber sleeps LockTime × 1000 ms; for example, 60 gives 60000
        /// ms. It then dismisses the vehicle, deletes the blip and clears the flag. A vehicle that
        /// replaces the flag during the sleep is cleared when the same sleep ends. A LockTime of 0
        /// clears the flag on the next tick.
        /// </summary>
        private static void HandleBlippedVehicles()
        {
            while (true)
            {
                GameFiber.Yield();

                if (Marker.isVehicleBlipped)
                {
                    GameFiber.Sleep(Settings.LockTime * 1000);
                  
                    if(Marker.BlippedVehicle.Exists())
                    {
                        Marker.BlippedVehicle.Dismiss();
                    }

                    if (Marker.SpeedingVehicleBlip.Exists())
                    {    
                        Marker.SpeedingVehicleBlip.Delete();
                    }

                    Marker.isVehicleBlipped = false;
                    Game.LogTrivial("Blipped vehicle dismissed and blip deleted");

                    if(!isRadarActive && isSpeedWindowActive == true)
                    {
                        isSpeedWindowActive = false;
                    }
                }
            }
        }
        
        /// <summary>
        /// On each tick it handles the toggle key as a single press, then, if the radar is on,
        /// applies held movement keys and repositions the marker.
        /// </summary>
        private static void HandleRadarToggle()
        {
            while (true)
            {
                GameFiber.Yield();

                // Toggle radar with key
                if (Game.IsKeyDown(Settings.ToggleRadar))
                {
                    // Enabling creates a new Marker at the player and subscribes both render
                    // handlers. Disabling disposes the marker and unsubscribes RenderSpeedRadar.
                    isRadarActive = !isRadarActive;
                    
                    // Display notification
                    Game.DisplaySubtitle(isRadarActive 
                        ? "Speed Radar Activated" 
                        : "Speed Radar Deactivated", 3000);
                    
                    // Create or destroy radar marker
                    if (isRadarActive)
                    {
                        // Create marker at player position
                        radarMarker = new Marker(
                            Game.LocalPlayer.Character.Position,
                            Settings.MarkerColor,
                            3f
                        );
                        
                        // Add render handler
                        Game.FrameRender += RenderSpeedRadar;
                        Game.FrameRender += RenderSpeedWindow;
                        isSpeedWindowActive = true;
                        Game.LogTrivial("Radar enabled");
                    }
                    else
                    {
                        // Clean up marker
                        radarMarker?.Dispose();
                        radarMarker = null;
                        
                        // Remove render handler
                        Game.FrameRender -= RenderSpeedRadar;
                        Game.LogTrivial("Radar disable");
                    }
                }
                
                // Move radar marker with the configured keys when active
                if (isRadarActive && radarMarker != null)
                {
                    // IsKeyDownRightNow reports a held key, so holding one moves 0.25 per tick.
                    // For example, forward held for 4 ticks raises the offset from 8 to 9.
                    Ped player = Game.LocalPlayer.Character;
                    
                    // Move in 0.25 unit increments
                    if (Game.IsKeyDownRightNow(Settings.RadarForward)) radarForwardOffset += 0.25f;
                    if (Game.IsKeyDownRightNow(Settings.RadarBackward)) radarForwardOffset -= 0.25f;
                    if (Game.IsKeyDownRightNow(Settings.RadarRight)) radarRightOffset += 0.25f;
                    if (Game.IsKeyDownRightNow(Settings.RadarLeft)) radarRightOffset -= 0.25f;
                    if (Game.IsKeyDownRightNow(Settings.RadarUp)) radarHeightOffset += 0.25f;
                    if (Game.IsKeyDownRightNow(Settings.RadarDown)) radarHeightOffset -= 0.25f;
                    
                    // Calculate new position
                    Vector3 newPos = (player.Position 
                        + (player.ForwardVector * radarForwardOffset) 
                        + (player.RightVector * radarRightOffset) 
                        + (Vector3.WorldUp * radarHeightOffset));
                        
                    // Written every tick, so the marker stays fixed relative to the player's car
                    // as it moves and turns.
                    radarMarker.Position = newPos;
                }
            }
        }
        
        /// <summary>
        /// Draws only while the radar is on and a marker exists, so a handler left subscribed after
        /// disabling draws nothing.
        /// </summary>
        private static void RenderSpeedRadar(object sender, GraphicsEventArgs e)
        {
            if (isRadarActive && radarMarker != null)
            {
                radarMarker.DrawVehicleInfo(sender, e);
            }
        }

        /// <summary>
        /// Forwards to the static alert drawer only while a flag is set.
        /// </summary>
        private static void RenderSpeedWindow(object sender, GraphicsEventArgs e)
        {
            if (Marker.isVehicleBlipped)
            {
                Marker.DrawBlippedVehicleInfo(sender, e);
            }
        }

        /// <summary>
        /// Works only while a marker exists. It disposes the old marker, restores the default
        /// offsets and builds a new one. The toggle fiber moves the new marker to 8 units ahead and
        /// 1 up on its next tick.
        /// </summary>
        public static void ResetRadarPosition()
        {
            if(radarMarker != null)
            {
                radarMarker.Dispose();
                radarForwardOffset = 8f;
                radarRightOffset = 0f;
                radarHeightOffset = 1f;
                radarMarker = new Marker(
                    Game.LocalPlayer.Character.Position,
                    Settings.MarkerColor,
                    3f
                );

                Game.DisplayNotification("~b~Simple Speed Radar~s~\nRadar moved to your current position.");
            }
        }
    }
}
