/*
 * Builds and switches the device's touch screens with the Glide UI library: a dashboard showing
 * two temperatures for one device at a time, a settings screen for its program and manual offset,
 * and a disconnected panel. The static Display methods are the entry points. Each screen is a
 * WindowBase subclass that loads its window layout from a string resource and styles its controls
 * by name. CurrentDeviceID and CurrentWindow are shared state: dashboard refreshes, from the clock
 * timer or from data notifications, run only while CurrentWindow is Dashboard. The dashboard
 * object is cached and rebuilt only when the shown device changes.
 */
using System;
using System.Collections;
using System.Text;

using Microsoft.SPOT.Presentation.Media;

using GHI.Glide;
using GHI.Glide.UI;

using static MessageTypes.IPSmartBoard;
using static MessageTypes.IPSmartBoard.Data;

namespace EmbeddedDevice
{
    internal class Display
    {
        /// <summary>
        /// Zero means no device has been chosen yet; DashBoardShow(bool) then fetches the first
        /// configuration through Connection.DeviceConfigGetNext.
        /// </summary>
        public static long CurrentDeviceID = 0;
        /// <summary>
        /// The screen most recently loaded, or the dashboard when it is shown again; the update
        /// methods compare against it so they don't write into a window that is no longer on
        /// screen.
        /// </summary>
        public static Resources.StringResources CurrentWindow;

        internal enum SlideDirection
        {
            None, Left, Right
        }

        /// <summary>
        /// One shared font cache, loaded when Display is first used, so each font resource is read
        /// once and then reused by every control on every screen.
        /// </summary>
        private static Fonts fntTable = new Fonts();
        /// <summary>
        /// Replaces the main window at once, with no slide, and builds a new panel on each call.
        /// </summary>
        internal static void ShowPanelDisconected(string msg)
        {
            GHI.Glide.Glide.MainWindow = new PanelDisconected(msg).window;
        }

        /// <summary>
        /// With ShowNext, or before any device has been picked, asks Connection for the
        /// configuration after CurrentDeviceID and moves to it; otherwise shows the current device
        /// again. The Next button passes ShowNext so that repeated taps cycle through the
        /// configured devices.
        /// </summary>
        internal static void DashBoardShow(bool ShowNext, SlideDirection SlideWindow = SlideDirection.None)
        {
            if(ShowNext || CurrentDeviceID==0)
            {
                DeviceConfig d = Connection.DeviceConfigGetNext(CurrentDeviceID);
                CurrentDeviceID = d.DeviceID;
            }
            DashBoardShow(CurrentDeviceID, SlideWindow);
        }

        /// <summary>
        /// Cached dashboard for CurrentDeviceID; stays null until the first configuration lookup
        /// succeeds.
        /// </summary>
        private static DashBoard panelDashBoard;
        /// <summary>
        /// Handles a data notification for any device. The clock is refreshed whenever the
        /// dashboard is on screen, but the readings are applied only when the notification belongs
        /// to the device being shown, so data for other devices is ignored here.
        /// </summary>
        internal static void DashBoardUpdate(ItemNotify deviceData)
        {
            if (CurrentWindow != Resources.StringResources.Dashboard) return;

            panelDashBoard.UpdateTime();
            if (CurrentDeviceID == deviceData.DeviceID)
            {
                panelDashBoard.UpdateData(deviceData, Connection.CurrentStatus(), false);
            }

            GHI.Glide.Glide.MainWindow = panelDashBoard.window;
        }

        /// <summary>
        /// Refreshes the dashboard and puts it on screen. The once-per-second timer in Program
        /// passes CurrentStatusOnly true, so only the clock changes and no data is read from
        /// Connection. A full refresh reads the latest stored data for CurrentDeviceID.
        /// </summary>
        internal static void DashBoardUpdate(bool CurrentStatusOnly=false, SlideDirection SlideWindow = SlideDirection.None)
        {
            if (panelDashBoard!=null && CurrentWindow == Resources.StringResources.Dashboard)
            {
                panelDashBoard.UpdateTime();
                if (!CurrentStatusOnly)
                {
                    panelDashBoard.UpdateData(Connection.DeviceDataRead(CurrentDeviceID), Connection.CurrentStatus(), false);
                }

                if (SlideWindow == SlideDirection.None)
                {
                    GHI.Glide.Glide.MainWindow = panelDashBoard.window;
                }
                else
                {
                    // The slide back to the dashboard uses 100 animation steps; the settings
                    // screen uses 50.
                    Tween.NumSteps = new Steps() { SlideWindow = 100 };
                    // Left and Right pick the slide direction: the Back button on settings passes
                    // Left, and the Next button passes Right.
                    Tween.SlideWindow(GHI.Glide.Glide.MainWindow, panelDashBoard.window, SlideWindow == SlideDirection.Left ? GHI.Glide.Direction.Left : GHI.Glide.Direction.Right);
                }
            }
        }

        /// <summary>
        /// Every screen goes through here, so CurrentWindow names the last layout loaded; the
        /// resource string holds the Glide window layout.
        /// </summary>
        private static GHI.Glide.Display.Window LoadWindowsFromResource(Resources.StringResources resource)
        {
            CurrentWindow = resource;
            return GHI.Glide.GlideLoader.LoadWindow(Resources.GetString(CurrentWindow));
        }
        
        /// <summary>
        /// A dashboard is rebuilt only when none exists or it belongs to another device. If the
        /// configuration lookup returns null, the old dashboard and CurrentDeviceID are kept and
        /// shown again.
        /// </summary>
        internal static void DashBoardShow(long deviceID, SlideDirection SlideWindow = SlideDirection.None)
        {
            if(panelDashBoard==null || panelDashBoard.device.DeviceID!=deviceID)
            {
                DeviceConfig device = Connection.DeviceConfigGet(deviceID);
                if (device != null)
                {
                    CurrentDeviceID = deviceID;
                    panelDashBoard = new DashBoard(device);
                }
            }

            // Set explicitly because a reused dashboard does not pass through
            // LoadWindowsFromResource again, and the settings screen may have changed
            // CurrentWindow in the meantime. With no dashboard built it stays as it is.
            if (panelDashBoard != null) CurrentWindow = Resources.StringResources.Dashboard;
            DashBoardUpdate(false, SlideWindow);
        }

        /// <summary>
        /// Opens settings for CurrentDeviceID; the dashboard's Config button calls the overload
        /// below with its own device.
        /// </summary>
        internal static void ProgramSettingsShow()
        {
            DeviceConfig device = Connection.DeviceConfigGet(CurrentDeviceID);
            ProgramSettingsShow(device);
        }
        /// <summary>
        /// Each call builds a new settings screen, which sets CurrentWindow to Settings, so
        /// dashboard refreshes stop until Back is tapped.
        /// </summary>
        internal static void ProgramSettingsShow(DeviceConfig device)
        {
            ProgramSettings settings = new ProgramSettings(device);
            Tween.NumSteps = new Steps() { SlideWindow = 50 };
            Tween.SlideWindow(GHI.Glide.Glide.MainWindow, settings.window, Direction.Right);
        }

        /// <summary>
        /// Base for the screens: holds the loaded Glide window and offers helpers that find a
        /// control by name and set its font, text or colour according to the control's runtime type
        /// name. Control types not listed in a switch are left unchanged without error.
        /// </summary>
        class WindowBase : GHI.Glide.Display.Window
        {
            public GHI.Glide.Display.Window window;

            public void Font(string ctrlName, Resources.FontResources fontName)
            {
                // Any exception, for example from a name not in the layout, is printed and
                // swallowed, so one bad control name does not stop a screen from being built.
                try
                {
                    GHI.Glide.Display.DisplayObject obj = window.GetChildByName(ctrlName);
                    switch (obj.GetType().Name)
                    {
                        case "TextBlock":
                            ((TextBlock)obj).Font = fntTable.Get(fontName);
                            break;
                        case "Button":
                            ((Button)obj).Font = fntTable.Get(fontName);
                            break;
                        case "DataGrid":
                            ((DataGrid)obj).Font = fntTable.Get(fontName);
                            break;
                        case "Dropdown":
                            ((Dropdown)obj).Font = fntTable.Get(fontName);
                            break;
                    }
                }
                catch (Exception ex) { Microsoft.SPOT.Debug.Print("ERROR: WPF Template error, ctrl " + ctrlName + " not found! " + ex.Message); }
            }

            /// <summary>
            /// Invalidate is needed when the window is already on screen, as for the slider and
            /// program labels; during construction the first draw shows the text anyway.
            /// </summary>
            public void Text(string ctrlName, string text, bool Invalidate=false)
            {
                try
                {
                    GHI.Glide.Display.DisplayObject obj = window.GetChildByName(ctrlName);
                    switch (obj.GetType().Name)
                    {
                        case "TextBlock":
                            ((TextBlock)obj).Text = text;
                            break;
                        case "Button":
                            ((Button)obj).Text = text;
                            break;
                    }
                    if (Invalidate) obj.Invalidate();
                }
                catch (Exception ex) { Microsoft.SPOT.Debug.Print("ERROR: WPF Template error, ctrl " + ctrlName + " not found! " + ex.Message); }
            }

            public void Color(string ctrlName, Microsoft.SPOT.Presentation.Media.Color color)
            {
                try
                {
                    GHI.Glide.Display.DisplayObject obj = window.GetChildByName(ctrlName);
                    switch (obj.GetType().Name)
                    {
                        case "TextBlock":
                            ((TextBlock)obj).FontColor = color;
                            break;
                        case "Button":
                            ((Button)obj).FontColor = color;
                            break;
                    }
                }
                catch (Exception ex) { Microsoft.SPOT.Debug.Print("ERROR: WPF Template error, ctrl " + ctrlName + " not found! " + ex.Message); }
            }

            /// <summary>
            /// Frees the Glide window when the wrapper is collected, for example a dashboard that
            /// has been replaced.
            /// </summary>
            ~WindowBase()
            {
                window.Dispose();
            }
        }
        
        /// <summary>
        /// Settings screen for one device: choose its program from a dropdown and set a manual
        /// offset with a slider.
        /// </summary>
        class ProgramSettings : WindowBase
        {
            List list = null;
            /// <summary>
            /// Maps program id text to the program's original name, so the label can show the name
            /// with diacritics while the dropdown list shows the stripped version.
            /// </summary>
            Hashtable programShadowCopy = new Hashtable();
            /// <summary>
            /// Last offset written to the label. It starts at 0, so an initial offset of 0 leaves
            /// the template's label text in place.
            /// </summary>
            long ManualOverloadValue = 0;

            public ProgramSettings(DeviceConfig device)
            {
                window = LoadWindowsFromResource(Resources.StringResources.Settings);
                
                Font("lblNazev", Resources.FontResources.segoe18);
                Font("btnBack", Resources.FontResources.segoe18);
                Font("lblProgram", Resources.FontResources.segoe18);
                Font("lblManualOverload", Resources.FontResources.segoe18);
                Font("lblManualOverloadValue", Resources.FontResources.segoe18);
                Font("cmbProgram", Resources.FontResources.segoe18);
                Font("cmbText", Resources.FontResources.segoe18);
                // Nine labels, slideVal0 to slideVal8, one per slider position.
                for (int i = 0; i < 9; i++)
                    Font("slideVal" + i.ToString(), Resources.FontResources.segoe12);

                Text("lblNazev", device.Name);
                window.GetChildByName("btnBack").TapEvent += new OnTap(btnBack_OnClick);

                Dropdown cmbProgram = (Dropdown)window.GetChildByName("cmbProgram");
                cmbProgram.TapEvent += new OnTap(cmbProgram_Open);
                cmbProgram.Options.Clear();

                // Each option is a pair of label and id text; Hashtable.Add throws on a repeated
                // program id.
                foreach (ModeProgram.Program p in Connection.DeviceProgramsGet(CurrentDeviceID))
                {
                    string RemovedDiacritics = StringRemoveDiacritics(p.Name);
                    object[] item = { RemovedDiacritics, p.Id.ToString() };
                    programShadowCopy.Add(p.Id.ToString(), p.Name);
                    cmbProgram.Options.Add(item);

                    // If no program matches device.ProgramId, cmbText keeps its template text.
                    if (p.Id == device.ProgramId)
                        Text("cmbText", p.Name);
                }

                list = new List(cmbProgram.Options, 150);
                list.CloseEvent += new OnClose(cmbProgram_OnClose);
                list.TapOptionEvent += new OnTapOption(cmbProgram_SelectionChanged);

                var slider = (Slider)window.GetChildByName("sliderManualOverload");
                // The slider runs from 0 to 8 while the offset runs from -4 to +4, so the value is
                // shifted by 4: an offset of -2 puts the slider at 2.
                slider.Value = device.ManualOverLoad + 4; //value (0-8)
                sliderSetValueText(device.ManualOverLoad); //value (-4 - +4)
                slider.ValueChangedEvent += new OnValueChanged(slider_ValueChangedEvent);

                var bitmapLine = new Microsoft.SPOT.Bitmap(Resources.GetBytes(Resources.BinaryResources.line_blue), Microsoft.SPOT.Bitmap.BitmapImageType.Jpeg);
                ((Image)window.GetChildByName("lineTop")).Bitmap = bitmapLine;
                ((Image)window.GetChildByName("lineBottom")).Bitmap = bitmapLine;
            }
            
            /// <summary>
            /// Reads the RemoveDiacritics resource as lines of character pairs and replaces every
            /// occurrence of each line's first character with its second. Every line needs at least
            /// two characters, or the indexing throws.
            /// </summary>
            string StringRemoveDiacritics(string txt)
            {
                StringBuilder sb = new StringBuilder(txt);
                string[] arr = Resources.GetString(Resources.StringResources.RemoveDiacritics).Split('\n');
                foreach (string s in arr)
                    sb = sb.Replace(s[0], s[1]);
                return sb.ToString();
            }

            void slider_ValueChangedEvent(object sender)
            {
                Slider slider = (Slider)sender;
                // Formats the slider value with no decimals, parses it and shifts it back by 4: a
                // value of 6 gives an offset of +2. The offset is sent to Connection before the
                // label is updated.
                int sliderValue = int.Parse(slider.Value.ToString("F0"))-4;
                Connection.deviceManualOverloadChange(CurrentDeviceID, sliderValue);
                sliderSetValueText(sliderValue);
            }
            /// <summary>
            /// Writes the label only when the value changes: 3 shows "+3 [°C]" and -2 shows "-2
            /// [°C]"; the plus sign is added only for positive values.
            /// </summary>
            void sliderSetValueText(long newVal)
            {
                if (ManualOverloadValue != newVal)
                {
                    ManualOverloadValue = newVal;
                    string value = "";
                    if (newVal > 0)
                        value = "+";
                    value += newVal.ToString() + " [°C]";
                    Text("lblManualOverloadValue", value, true);
                }
            }
            /// <summary>
            /// args.Value is the id text stored with the option. The change is sent and the label
            /// takes the original name from programShadowCopy; any failure, such as id text that
            /// does not parse, shows "-" instead.
            /// </summary>
            void cmbProgram_SelectionChanged(object sender, TapOptionEventArgs args)
            {
                Microsoft.SPOT.Debug.Print("DeviceProgramChange(DeviceID=" + Display.CurrentDeviceID.ToString() + ",  ProgramID: " + args.Value.ToString() + ")   [" + args.Label + "]");

                string val;
                try
                {
                    Connection.DeviceProgramsChange(Display.CurrentDeviceID, long.Parse(args.Value.ToString()));
                    val = (string)programShadowCopy[args.Value];
                }
                catch { val = "-"; }
                Text("cmbText", val, true);
            }

            void cmbProgram_OnClose(object sender)
            {
                GHI.Glide.Glide.CloseList();
            }

            void btnBack_OnClick(object sender)
            {
                DashBoardShow(false, SlideDirection.Left);
            }

            void cmbProgram_Open(object sender)
            {
                try
                {
                    GHI.Glide.Glide.OpenList(sender, list);
                }
                catch (Exception ex)
                {
                    // Only the first 15 characters of the message are printed; Math.Min keeps
                    // Substring in range for shorter messages.
                    Microsoft.SPOT.Debug.Print("Glide.OpenList - Exception " + ex.Message.Substring(0, System.Math.Min(15, ex.Message.Length)));
                }
            }
        }

        /// <summary>
        /// Shown when the service connection is lost; the Reload button asks Connection to restart.
        /// </summary>
        class PanelDisconected : WindowBase
        {
            public PanelDisconected(string message)
            {
                window = LoadWindowsFromResource(Resources.StringResources.PanelDisconnected);
                Font("lblCaption", Resources.FontResources.segoe24);
                Font("lblMsg", Resources.FontResources.segoe24);
                Font("btnReload", Resources.FontResources.segoe24);
                window.GetChildByName("btnReload").TapEvent += new OnTap(btnReload_Click);
                Text("lblMsg", message);
            }

            void btnReload_Click(object sender)
            {
                Connection.Restart();
            }
        }

        /// <summary>
        /// Dashboard for one device: the names and readings of two sensors, a trend symbol and
        /// colour for each, the relay state, info and status text, and the clock.
        /// </summary>
        class DashBoard : WindowBase
        {
            public DeviceConfig device;
            /// <summary>
            /// Last notification shown.
            /// </summary>
            public ItemNotify data;
            /// <summary>
            /// Maps each TempChng value to a character drawn with the symbol24 font of the trend
            /// labels.
            /// </summary>
            public Hashtable tblTemChange = new Hashtable();
            public DashBoard(DeviceConfig device)
            {
                tblTemChange.Add(TempChng.DOWN, "ò");
                tblTemChange.Add(TempChng.SAME, "ð");
                tblTemChange.Add(TempChng.UP, "ñ");

                this.device = device;
                window = LoadWindowsFromResource(Resources.StringResources.Dashboard);

                Font("lblNazev", Resources.FontResources.segoe18);
                Font("lblSenzor1Name", Resources.FontResources.segoe24);
                Font("lblSenzor1Temp", Resources.FontResources.segoe24);
                Font("lblSenzor1Chng", Resources.FontResources.symbol24);
                Font("lblSenzor2Name", Resources.FontResources.segoe24);
                Font("lblSenzor2Temp", Resources.FontResources.segoe24);
                Font("lblSenzor2Chng", Resources.FontResources.symbol24);
                Font("btnNext", Resources.FontResources.segoe18);
                window.GetChildByName("btnNext").TapEvent += new OnTap(btnNext_Click);
                Font("btnConfig", Resources.FontResources.segoe18);
                window.GetChildByName("btnConfig").TapEvent += new OnTap(btnConfig_Click);
                Font("lblInfo", Resources.FontResources.segoe18);
                Font("lblStatus", Resources.FontResources.segoe12);
                Font("lblCurrentTime", Resources.FontResources.segoe12);
                Text("lblNazev", device.Name);
                Text("lblSenzor1Name", device.T1Name);
                Text("lblSenzor2Name", device.T2Name);
                Font("lblRelayStatus", Resources.FontResources.segoe18);

                var bitmapLine = new Microsoft.SPOT.Bitmap(Resources.GetBytes(Resources.BinaryResources.line_blue), Microsoft.SPOT.Bitmap.BitmapImageType.Jpeg);
                ((Image)window.GetChildByName("lineTop")).Bitmap = bitmapLine;
                ((Image)window.GetChildByName("lineBottom")).Bitmap = bitmapLine;
            }

            void btnConfig_Click(object sender)
            {
                Microsoft.SPOT.Debug.Print("btnConfig_click(" + device.DeviceID.ToString() + ")");
                ProgramSettingsShow(device);
            }
            void btnNext_Click(object sender)
            {
                Microsoft.SPOT.Debug.Print("btnNext_click(" + device.DeviceID.ToString() + ")");
                DashBoardShow(true, SlideDirection.Right);
            }

            public void UpdateTime()
            {
                Text("lblCurrentTime", System.DateTime.Now.ToString("T"));
            }

            public void UpdateData(ItemNotify data, string statusText, bool slideWindow = false)
            {
                Microsoft.SPOT.Debug.Print("DISPLAY: refresh data (" + (data == null ? "" : data.Info) + ")");
                // Null data, for example before any reading has been stored, or another screen on
                // top skips the refresh.
                if (data == null || CurrentWindow != Resources.StringResources.Dashboard) return;
                this.data = data;

                // f1 keeps one decimal: 21.46 shows as 21.5°C.
                Text("lblSenzor1Temp", data.Temp1.ToString("f1") + "°C");
                Text("lblSenzor2Temp", data.Temp2.ToString("f1") + "°C");
                Text("lblSenzor1Chng", tblTemChange[data.Temp1Chng].ToString());
                Text("lblSenzor2Chng", tblTemChange[data.Temp2Chng].ToString());
                Color("lblSenzor1Chng", GetColor(data.Temp1Chng));
                Color("lblSenzor2Chng", GetColor(data.Temp2Chng));
                // The relay label shows text only while the relay is on and is cleared otherwise.
                Text("lblRelayStatus", data.Relay ? "TOPÍ" : "");
                Text("lblInfo", data.Info);
                Text("lblStatus", statusText);
            }

            /// <summary>
            /// A falling temperature is red, a rising one green, and unchanged or any other value
            /// black.
            /// </summary>
            private Microsoft.SPOT.Presentation.Media.Color GetColor(TempChng tempChng)
            {

                switch(tempChng)
                {
                    case TempChng.DOWN:
                        return Colors.Red;
                    case TempChng.UP:
                        return Colors.Green;
                    default:
                        return Colors.Black;
                }
            }
        }

        /// <summary>
        /// Preloads eight of the font resources into a table keyed by their enum value.
        /// </summary>
        class Fonts
        {
            Hashtable fntTable = new Hashtable();
            public Fonts()
            {
                fntTable.Add(Resources.FontResources.segoe12, Resources.GetFont(Resources.FontResources.segoe12));
                fntTable.Add(Resources.FontResources.segoe18, Resources.GetFont(Resources.FontResources.segoe18));
                fntTable.Add(Resources.FontResources.segoe24, Resources.GetFont(Resources.FontResources.segoe24));
                fntTable.Add(Resources.FontResources.segoe32, Resources.GetFont(Resources.FontResources.segoe32));
                fntTable.Add(Resources.FontResources.segoe32bold, Resources.GetFont(Resources.FontResources.segoe32bold));
                fntTable.Add(Resources.FontResources.symbol18, Resources.GetFont(Resources.FontResources.symbol18));
                fntTable.Add(Resources.FontResources.symbol24, Resources.GetFont(Resources.FontResources.symbol24));
                fntTable.Add(Resources.FontResources.symbol32, Resources.GetFont(Resources.FontResources.symbol32));
            }

            /// <summary>
            /// Returns the preloaded font for Name; all controls styled with it share the one
            /// instance.
            /// </summary>
            public Microsoft.SPOT.Font Get(Resources.FontResources Name)
            {
                try
                {
                    return (Microsoft.SPOT.Font)fntTable[Name];
                }
                catch
                {
                    return (Microsoft.SPOT.Font)fntTable[Resources.FontResources.segoe12];
                }
            }
        }
    }
}
