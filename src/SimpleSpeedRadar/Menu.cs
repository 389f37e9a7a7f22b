/*
 * Builds a RAGENativeUI menu with Radar Settings, UI Settings and System Tools submenus plus a
 * Save item. Every scroller writes straight to a Settings field when it changes, so edits take
 * effect at once. Save Settings writes them to the ini file. The tools clear the current speeding
 * flag or rebuild the marker through EntryPoint. A background fiber toggles the menu with
 * Settings.MenuKey and runs MenuPool processing on every tick. Main then hibernates the calling
 * fiber.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using Rage;
using Rage.Native;
using RAGENativeUI;
using RAGENativeUI.Elements;
using SimpleSpeedRadar.Classes;

namespace SimpleSpeedRadar
{
    static class Menu
    {
        /// <summary>
        /// Holds every menu and submenu, so one ProcessMenus call drives them all and CloseAllMenus
        /// can close any of them.
        /// </summary>
        private static MenuPool _menuPool;
        private static UIMenu mainMenu;

        /// <summary>
        /// Submenus are added before MainOptions, so Save Settings appears last. MainLogic must
        /// start before Hibernate, because Hibernate suspends this fiber indefinitely.
        /// </summary>
        public static void Main()
        {
            _menuPool = new MenuPool();
            mainMenu = new UIMenu("Simple Speed Radar", "~w~Traffic Enforcement System ~b~v1.9.1");
            _menuPool.Add(mainMenu);

            SystemSettings(mainMenu);
            UISettings(mainMenu);
            Tools(mainMenu);

            MainOptions();

            mainMenu.AllowCameraMovement = true;
            mainMenu.MouseControlsEnabled = false;

            MainLogic();
            GameFiber.Hibernate();
        }

        private static void MainOptions()
        {
            UIMenuItem SaveSettings = new UIMenuItem("~b~Save Settings", "");

            mainMenu.AddItem(SaveSettings);

            // Matches by reference to the item built just above, so this fires only for the Save
            // item.
            mainMenu.OnItemSelect += delegate (UIMenu sender, UIMenuItem item, int index)
            {
                if (item == SaveSettings)
                {
                    Settings.WriteSettings();
                }
            };
        }

        private static void UISettings(UIMenu menu)
        {
            UIMenu subSettings = _menuPool.AddSubMenu(menu, "UI Settings");
            subSettings.AllowCameraMovement = true;
            subSettings.MouseControlsEnabled = false;

            // Ranges from 0 to 3000 pixels in steps of 1. The starting Value comes from Settings,
            // so LoadSettings must already have run.
            UIMenuNumericScrollerItem<float> WindowX = new UIMenuNumericScrollerItem<float>("Window X Position", "", 0f, 3000, 1f);
            WindowX.Value = Settings.WindowX;
            subSettings.AddItem(WindowX);
            // Fires on each scroll step, and Value already holds the new number, which the HUD
            // reads on its next frame.
            WindowX.IndexChanged += delegate (UIMenuScrollerItem item, int oldIndex, int newIndex)
            {
                Settings.WindowX = WindowX.Value;
            };

            UIMenuNumericScrollerItem<float> WindowY = new UIMenuNumericScrollerItem<float>("Window Y Position", "", 0f, 3000, 1f);
            WindowY.Value = Settings.WindowY;
            subSettings.AddItem(WindowY);
            WindowY.IndexChanged += delegate (UIMenuScrollerItem item, int oldIndex, int newIndex)
            {
                Settings.WindowY = WindowY.Value;
            };

            UIMenuNumericScrollerItem<float> SpeedAlertX = new UIMenuNumericScrollerItem<float>("Speed Alert X Position", "", 0f, 3000, 1f);
            SpeedAlertX.Value = Settings.SpeedingAlertX;
            subSettings.AddItem(SpeedAlertX);
            SpeedAlertX.IndexChanged += delegate (UIMenuScrollerItem item, int oldIndex, int newIndex)
            {
                Settings.SpeedingAlertX = SpeedAlertX.Value;
            };
           
            UIMenuNumericScrollerItem<float> SpeedAlertY = new UIMenuNumericScrollerItem<float>("Speed Alert Y Position", "", 0f, 3000, 1f);
            SpeedAlertY.Value = Settings.SpeedingAlertY;
            subSettings.AddItem(SpeedAlertY);
            SpeedAlertY.IndexChanged += delegate (UIMenuScrollerItem item, int oldIndex, int newIndex)
            {
                Settings.SpeedingAlertY = SpeedAlertY.Value;
            };
        }

        private static void SystemSettings(UIMenu menu)
        {
            UIMenu subSettings = _menuPool.AddSubMenu(menu, "Radar Settings");
            subSettings.AllowCameraMovement = true;
            subSettings.MouseControlsEnabled = false;

            // Ranges from 0 to 200 in steps of 5. The value is in mph, because Marker compares it
            // against speeds already converted to mph.
            UIMenuNumericScrollerItem<float> FastSpeed = new UIMenuNumericScrollerItem<float>("Fast Speed", "Speed at which a vehicle will be targetted", 0f, 200f, 5f);
            FastSpeed.Value = Settings.FastSpeed;
            subSettings.AddItem(FastSpeed);
            FastSpeed.IndexChanged += delegate (UIMenuScrollerItem item, int oldIndex, int newIndex)
            {
                Settings.FastSpeed = FastSpeed.Value;
            };

            // Marker reads Settings.MarkerSize live for both the drawn size and the detection
            // radius, so a change applies on the next tick.
            UIMenuNumericScrollerItem<float> MarkerSize = new UIMenuNumericScrollerItem<float>("Marker Size", "Size of the speed radar marker", 0f, 20f, 1f);
            MarkerSize.Value = Settings.MarkerSize;
            subSettings.AddItem(MarkerSize);
            MarkerSize.IndexChanged += delegate (UIMenuScrollerItem item, int oldIndex, int newIndex)
            {  
                Settings.MarkerSize = MarkerSize.Value;
            };

            // Ranges from 0 to 600 seconds. EntryPoint reads it when a timeout sleep starts, so a
            // change applies to the next flag and not to one already counting down.
            UIMenuNumericScrollerItem<int> LockTime = new UIMenuNumericScrollerItem<int>("Vehicle Lock Time", "How long speeding vehicle information will be locked in ~b~seconds",0 , 600, 1);
            LockTime.Value = Settings.LockTime;
            subSettings.AddItem(LockTime);
            LockTime.IndexChanged += delegate (UIMenuScrollerItem item, int oldIndex, int newIndex)
            {
                Settings.LockTime = LockTime.Value;
            };
        }

        private static void Tools(UIMenu menu)
        {
            UIMenu subSettings = _menuPool.AddSubMenu(menu, "System Tools");
            subSettings.AllowCameraMovement = true;
            subSettings.MouseControlsEnabled = false;

            // Clears the flag with the same steps as EntryPoint's timeout: dismiss the vehicle,
            // delete the blip and clear the flag.
            UIMenuItem ClearBlippedVehicle = new UIMenuItem("Clear Blipped Vehicle", "");
            subSettings.AddItem(ClearBlippedVehicle);
            // Each item has its own OnItemSelect handler on this submenu, and each one checks for
            // its own item.
            subSettings.OnItemSelect += delegate (UIMenu sender, UIMenuItem item, int index)
            {
                if (item == ClearBlippedVehicle)
                {
                    if(Marker.isVehicleBlipped)
                    {
                        //Directly Command Blipped Vehicle to Dismiss and Delete Blip
                        if (Marker.BlippedVehicle.Exists())
                        {
                            Marker.BlippedVehicle.Dismiss();
                        }

                        if (Marker.SpeedingVehicleBlip.Exists())
                        {
                            Marker.SpeedingVehicleBlip.Delete();
                        }

                        // Mirrors EntryPoint.HandleBlippedVehicles. The window flag is lowered
                        // only when the radar is off.
                        if (EntryPoint.isRadarActive == false
                         && EntryPoint.isSpeedWindowActive == true)
                        {
                            EntryPoint.isSpeedWindowActive = false;
                        }
                            
                        Marker.isVehicleBlipped = false;
                    }
                }
            };

            UIMenuItem ResetMarkerPosition = new UIMenuItem("Reset Marker Position", "");
            subSettings.AddItem(ResetMarkerPosition);
            subSettings.OnItemSelect += delegate (UIMenu sender, UIMenuItem item, int index)
            {
                if (item == ResetMarkerPosition)
                {
                    // Does nothing while the radar is off, because ResetRadarPosition requires a
                    // live marker.
                    EntryPoint.ResetRadarPosition();
                }
            };
        }

        /// <summary>
        /// On each tick, a menu-key press closes every open menu, including submenus, or else shows
        /// or hides the main menu. ProcessMenus must run every tick for the menus to draw and take
        /// input.
        /// </summary>
        private static void MainLogic()
        {
            // Update items background.
            GameFiber.StartNew(delegate
            {
                while (true)
                {
                    GameFiber.Yield();

                    if (Game.IsKeyDown(Settings.MenuKey))
                    {
                        if (_menuPool.IsAnyMenuOpen() == true)
                        {
                            _menuPool.CloseAllMenus();
                        }
                        else
                        {
                            mainMenu.Visible = !mainMenu.Visible;
                        }
                    }
                    _menuPool.ProcessMenus();
                }
            });
        }
    }
}
