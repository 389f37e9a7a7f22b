/*
 * Places a marker in the world and reads the first vehicle that passes within Settings.MarkerSize
 * of it. The reading records the vehicle's speed in mph, its plate and its model. Any vehicle
 * faster than Settings.FastSpeed is flagged through static fields and can get a red blip. Each
 * instance runs its own GameFiber loop, which draws the marker, samples vehicles and watches the
 * lock key. The lock key pins sampling to one vehicle. Two frame-render methods draw the HUD: one
 * for the last sampled vehicle, and one flashing alert for the flagged vehicle. The flag lives in
 * static fields, which EntryPoint and Menu also read and clear.
 */
using System;
using Rage;
using Rage.Native;
using System.Windows.Forms;
using System.Drawing;

namespace SimpleSpeedRadar.Classes
{
    /// <summary>
    /// Each instance owns one fiber. The lock state and the flagged-vehicle state are static, so
    /// every instance shares them, and they outlive Dispose.
    /// </summary>
    class Marker
    {
        public Color Color { get; set; }
        public bool Visible { get; set; }
        public Vector3 Position { get; set; }
        public float Scale { get; set; }
        public int MarkerType { get; set; }

        /// <summary>
        /// Process checks this on every iteration. Dispose clears it.
        /// </summary>
        private bool loop = true;
        private GameFiber process;

        /// <summary>
        /// Holds the latest reading. CheckVehicles writes these fields on the fiber, and
        /// DrawVehicleInfo reads them on the render callback. The speed is already in mph.
        /// </summary>
        private Vehicle lastVehicle = null;
        private float lastVehicleSpeed = 0f;
        private string lastVehiclePlate;
        private string lastVehicleModel;

        /// <summary>
        /// Shared with EntryPoint and Menu, which delete these blips when a flag is cleared.
        /// </summary>
        public static Blip SpeedingVehicleBlip;
        public static Blip LockedVehicleBlip;
        /// <summary>
        /// A snapshot of the flagged vehicle. The alert box shows these values even if the vehicle
        /// later changes speed.
        /// </summary>
        public static Vehicle BlippedVehicle;
        public static string BlippedVehiclePlate;
        public static string BlippedVehicleModel;
        public static float BlippedVehicleSpeed;
        /// <summary>
        /// While true, the alert box is drawn and EntryPoint's timeout fiber counts down to clear
        /// the flag.
        /// </summary>
        public static bool isVehicleBlipped = false;

        /// <summary>
        /// Because these are static, a lock survives ResetRadarPosition, which replaces the
        /// instance.
        /// </summary>
        private static bool isTargetLocked = false;
        private static Vehicle LockedVehicle = null;

        /// <summary>
        /// Starts the fiber at once, so the marker is live as soon as it is constructed and stays
        /// live until Dispose.
        /// </summary>
        public Marker(Vector3 pos, Color color, float scale = 3.0f, int markerType = 1, bool visible = true)
        {
            Position = pos;
            Color = color;
            Scale = Settings.MarkerSize;
            MarkerType = markerType;
            Visible = visible;

            process = new GameFiber(Process);
            process.Start();
        }

        /// <summary>
        /// Stops only the loop. Any locked or flagged vehicle, and its blips, stay as they are.
        /// </summary>
        public void Dispose()
        {
            loop = false;
            process.Abort();
        }

        /// <summary>
        /// Each tick it yields and skips while hidden or while the player is on foot. The marker is
        /// drawn only when nothing is locked, but vehicles are sampled either way. The lock key is
        /// read with IsKeyDown, so one press toggles once.
        /// </summary>
        private void Process()
        {
            while (loop)
            {
                GameFiber.Yield();

                if (!Visible) continue;
                if (!Game.LocalPlayer.Character.IsInAnyVehicle(false)) continue;

                if (!isTargetLocked)
                {
                    DrawMarker();
                }

                CheckVehicles();

                if (Game.IsKeyDown(Settings.LockTargetKey))
                {
                    ToggleTargetLock();
                    // Pauses this fiber for 250 ms after a toggle, so no marker is drawn and no
                    // vehicle is sampled during that time.
                    GameFiber.Sleep(250);
                }
            }
        }

        /// <summary>
        /// Locking needs an existing last-sampled vehicle. If there is none, the press does nothing
        /// and shows no notification. Unlocking deletes the cyan blip and clears both lock fields.
        /// </summary>
        private void ToggleTargetLock()
        {
            if (!isTargetLocked)
            {
                if (lastVehicle != null && lastVehicle.Exists())
                {
                    LockedVehicle = lastVehicle;
                    isTargetLocked = true;

                    if(LockedVehicle.Exists())
                    { 
                        // Marks the locked vehicle persistent so the game keeps it while it is
                        // being tracked.
                        LockedVehicle.MakePersistent();
                        LockedVehicleBlip = LockedVehicle.AttachBlip();
                        LockedVehicleBlip.Color = Color.Cyan;
                        LockedVehicleBlip.Name = "Locked Target";
                        LockedVehicleBlip.IsRouteEnabled = false;
                    }
                    Game.DisplayNotification("~b~Radar target locked.");
                }
            }
            else
            {
                LockedVehicle = null;
                isTargetLocked = false;

                if (LockedVehicleBlip != null && LockedVehicleBlip.Exists())
                {
                    LockedVehicleBlip.Delete();
                }

                LockedVehicle = null;
                isTargetLocked = false;
                Game.DisplayNotification("~g~Radar target unlocked.");
            }
        }

        /// <summary>
        /// The native draws only for the current frame, so Process calls this on every tick. The
        /// size comes from Settings.MarkerSize on all three axes, and the alpha is fixed at 100.
        /// </summary>
        private void DrawMarker()
        {
            NativeFunction.CallByName<uint>("DRAW_MARKER",
                MarkerType,
                Position.X, Position.Y, Position.Z,
                0f, 0f, 0f,
                0f, 0f, 0f,
                Settings.MarkerSize, Settings.MarkerSize, Settings.MarkerSize,
                Color.R, Color.G, Color.B, 100,
                false,
                true,
                2,
                false,
                "",
                "",
                false
            );
        }

        /// <summary>
        /// While locked, it copies the locked vehicle's live readings on every tick and returns
        /// without scanning. If the locked vehicle is gone, it drops the lock and falls through to
        /// scan in the same tick. The scan takes the first vehicle within Settings.MarkerSize of
        /// Position and stops there.
        /// </summary>
        private void CheckVehicles()
        {
            if (isTargetLocked)
            {
                if (LockedVehicle == null || !LockedVehicle.Exists())
                {
                    if (LockedVehicleBlip != null && LockedVehicleBlip.Exists()) LockedVehicleBlip.Delete();
                    isTargetLocked = false;
                    LockedVehicle = null;
                }
                else
                {
                    lastVehicle = LockedVehicle;
                    // Converts metres per second to mph. For example, 30 m/s × 2.23694 ≈ 67.1 MPH.
                    lastVehicleSpeed = LockedVehicle.Speed * 2.23694f;
                    lastVehiclePlate = LockedVehicle.LicensePlate;
                    lastVehicleModel = LockedVehicle.Model.Name;
                    return;
                }
            }

            foreach (Vehicle vehicle in World.GetAllVehicles())
            {
                if (vehicle == null || !vehicle.Exists()) continue;

                if (Vector3.Distance(this.Position, vehicle.Position) < Settings.MarkerSize)
                {
                    // A vehicle that stays inside the radius is not re-read. The shown speed is
                    // the one measured when it first entered.
                    if (lastVehicle != vehicle)
                    {
                        lastVehicle = vehicle;
                        lastVehicleSpeed = vehicle.Speed * 2.23694f;
                        lastVehiclePlate = vehicle.LicensePlate;
                        lastVehicleModel = vehicle.Model.Name;

                        // With no flag set, any vehicle over FastSpeed is flagged. With a flag
                        // set, only a faster vehicle replaces it. For example, with FastSpeed 60
                        // and a flagged car at 70, a car at 65 is ignored and a car at 75 takes
                        // over. BlipVehicle still rejects speeds at or below FastSpeed.
                        if (lastVehicleSpeed > Settings.FastSpeed && !isVehicleBlipped)
                        {
                            BlipVehicle(vehicle, lastVehicleSpeed);
                        }
                        else if (lastVehicleSpeed > BlippedVehicleSpeed)
                        {
                            BlipVehicle(vehicle, lastVehicleSpeed);
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Returns at or below FastSpeed. Otherwise it dismisses the previous flagged vehicle and
        /// deletes its blip, then takes the new vehicle and makes it persistent. It adds a red blip
        /// only if Settings.DrawBlip is set, and stores the snapshot.
        /// </summary>
        private void BlipVehicle(Vehicle vehicle, float speed)
        {
            if (speed <= Settings.FastSpeed) return;

            if (BlippedVehicle != null && BlippedVehicle.Exists())
            {
                //DISMISS EXISTING VEHICLE
                BlippedVehicle.Dismiss();

                if (SpeedingVehicleBlip.Exists())
                {
                    SpeedingVehicleBlip.Delete();
                }
            }

            BlippedVehicle = vehicle;

            // If the vehicle has vanished, it stops here. The flag and the snapshot keep their
            // earlier values.
            if (!vehicle.Exists()) return;

            BlippedVehicle = vehicle;

            if(BlippedVehicle.Exists()) BlippedVehicle.MakePersistent();
            
            if(Settings.DrawBlip)
            {
                SpeedingVehicleBlip = BlippedVehicle.AttachBlip();
                SpeedingVehicleBlip.Color = Color.Red;
            }

            BlippedVehicleSpeed = speed;
            BlippedVehiclePlate = BlippedVehicle.LicensePlate;
            BlippedVehicleModel = BlippedVehicle.Model.Name;
            // Setting the flag turns on the alert box and starts EntryPoint's LockTime countdown.
            isVehicleBlipped = true;

            Game.LogTrivial("Blipped vehicle and created blip");
        }

        /// <summary>
        /// A frame-render handler that draws a 320×160 panel at Settings.WindowX/WindowY. It clears
        /// lastVehicle once that vehicle stops existing, and draws nothing while the player is
        /// outside a vehicle.
        /// </summary>
        public void DrawVehicleInfo(object sender, GraphicsEventArgs e)
        {
            if (lastVehicle == null) return;
            if (!lastVehicle.Exists()) { lastVehicle = null; return; }
            if (!Game.LocalPlayer.Character.Exists()) return;
            if (!Game.LocalPlayer.Character.IsInAnyVehicle(true)) return;

            RectangleF rect = new RectangleF(Settings.WindowX, Settings.WindowY, 320, 160);
            e.Graphics.DrawRectangle(rect, Color.FromArgb(190, 10, 10, 10));
            e.Graphics.DrawRectangle(new RectangleF(rect.X, rect.Y, rect.Width, 28), Color.FromArgb(220, 0, 60, 90));
            e.Graphics.DrawText("SPEED RADAR", "Arial Bold", 16f, new PointF(rect.X + 10, rect.Y + 4), Color.White, rect);

            Color speedColor = Color.LimeGreen;
            // With FastSpeed 60, readings of 60 or more show red, 50 up to 60 show orange, and
            // lower readings show green.
            if (lastVehicleSpeed >= Settings.FastSpeed) speedColor = Color.Red;
            else if (lastVehicleSpeed >= Settings.FastSpeed - 10) speedColor = Color.Orange;

            e.Graphics.DrawText($"{Math.Round(lastVehicleSpeed)} MPH", "Arial Bold", 34f, new PointF(rect.X + 10, rect.Y + 35), speedColor, rect);
            e.Graphics.DrawLine(new Vector2(rect.X + 10, rect.Y + 85), new Vector2(rect.X + 310, rect.Y + 85), Color.Gray);
            e.Graphics.DrawText("PLATE: " + lastVehiclePlate, "Arial", 15f, new PointF(rect.X + 10, rect.Y + 95), Color.White, rect);
            e.Graphics.DrawText("MODEL: " + lastVehicleModel, "Arial", 15f, new PointF(rect.X + 10, rect.Y + 120), Color.White, rect);

            // Game distance is treated as metres and converted to feet. For example, 10 × 3.28084
            // ≈ 33 FT.
            float dist = Game.LocalPlayer.Character.DistanceTo(lastVehicle) * 3.28084f;
            e.Graphics.DrawText($"DIST: {Math.Round(dist)} FT", "Arial", 15f, new PointF(rect.X + 180, rect.Y + 95), Color.LightGray, rect);

            Color lockColor = isTargetLocked ? Color.Cyan : Color.Lime;
            e.Graphics.DrawText(isTargetLocked ? "[TARGET LOCKED]" : "[TRACKING]", "Arial Bold", 15f, new PointF(rect.X + 180, rect.Y + 120), lockColor, rect);
        }

        /// <summary>
        /// Shared by all calls. The title colour flips when more than 500 ms have passed since the
        /// last flip.
        /// </summary>
        static bool flashState = true;
        static DateTime lastFlash = DateTime.Now;
        /// <summary>
        /// Draws a 400×70 alert at Settings.SpeedingAlertX/SpeedingAlertY while a flag is set. It
        /// also clears the flag once the player is more than 300 units from the flagged vehicle.
        /// </summary>
        public static void DrawBlippedVehicleInfo(object sender, GraphicsEventArgs e)
        {
            if (!isVehicleBlipped) return;

            if ((DateTime.Now - lastFlash).TotalMilliseconds > 500)
            {
                flashState = !flashState;
                lastFlash = DateTime.Now;
            }

            RectangleF rect = new RectangleF(Settings.SpeedingAlertX, Settings.SpeedingAlertY, 400, 70);

            e.Graphics.DrawRectangle(rect, Color.FromArgb(220, 120, 0, 0));

            e.Graphics.DrawText("SPEEDING VEHICLE DETECTED", "Arial Bold", 18f,
                new PointF(rect.X + 10, rect.Y + 5), flashState ? Color.White : Color.Yellow, rect);

            e.Graphics.DrawText(
                $"{Math.Round(BlippedVehicleSpeed)} MPH | {BlippedVehiclePlate} | {BlippedVehicleModel}",
                "Arial Bold", 18f, new PointF(rect.X + 10, rect.Y + 35),
                Color.Yellow, rect
            );

            if (BlippedVehicle.Exists() && Game.LocalPlayer.Character.DistanceTo(BlippedVehicle.Position) > 300f)
            {
                BlippedVehicle.Dismiss();
                if (SpeedingVehicleBlip.Exists()) SpeedingVehicleBlip.Delete();
                isVehicleBlipped = false;
            }
        }
    }
}
