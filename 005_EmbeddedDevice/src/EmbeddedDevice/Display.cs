/*
 * Drives the device's Glide screens: one dashboard per configured device, a program-settings
 * screen and a disconnected panel. Each screen is loaded from a window template resource and
 * filled through shared helpers that set fonts, text and colours on named controls. Static state
 * ties them together: CurrentDeviceID picks the device, and CurrentWindow records the last
 * template loaded and gates every dashboard refresh. panelDashBoard caches the built dashboard, so
 * it is reused until another device is chosen. Button handlers call back into the static show
 * methods, which ask Connection for configs, readings and status before swapping or sliding the
 * main window.
 */
using GHI.Glide;
using GHI.Glide.Display;
using GHI.Glide.UI;
using Microsoft.SPOT;
using Microsoft.SPOT.Presentation.Media;

using System;
using System.Collections;


namespace EmbeddedDevice
{
    internal partial class Display
    {
        #region Variables

        /// <summary>
        /// Zero means no device has been chosen yet; DashBoardShow(bool) then asks Connection for
        /// one.
        /// </summary>
        public static long CurrentDeviceID;
        /// <summary>
        /// Set by LoadWindowsFromResource whenever any form is built, so opening settings or the
        /// disconnected panel stops dashboard updates until a dashboard is shown again.
        /// </summary>
        public static Resources.StringResources CurrentWindow;
        /// <summary>
        /// Kept across navigation and rebuilt only when a different device ID is requested.
        /// </summary>
        private static DashBoard panelDashBoard;
        #endregion

        #region Set Windows

        /// <summary>
        /// Replaces the main window at once, without a slide, with a freshly built panel showing
        /// msg.
        /// </summary>
        internal static void ShowPanelDisconected(string msg)
        {
            GHI.Glide.Glide.MainWindow = new PanelDisconected(msg).window;
        }

        /// <summary>
        /// Advances to the next device when asked, or picks a first one while CurrentDeviceID is
        /// still 0; for example, with current ID 0, the config returned by DeviceConfigGetNext(0)
        /// becomes current, and the ID overload then builds and shows it.
        /// </summary>
        internal static void DashBoardShow(bool ShowNext, SlideDirection SlideWindow = SlideDirection.None)
        {
            if (ShowNext || CurrentDeviceID == 0)
            {
                var device = Connection.DeviceConfigGetNext(CurrentDeviceID);
                CurrentDeviceID = device.DeviceID;
            }
            DashBoardShow(CurrentDeviceID, SlideWindow);
        }

        /// <summary>
        /// Handles a pushed reading: the clock refreshes whenever the dashboard is current, but
        /// data is applied only when the reading belongs to the shown device, so readings for other
        /// devices merely refresh the time.
        /// </summary>
        internal static void DashBoardUpdate(MessageTypes.IPSmartBoard.Data.ItemNotify deviceData)
        {

            if (CurrentWindow != Resources.StringResources.Dashboard) return;

            panelDashBoard.UpdateTime();

            if (CurrentDeviceID == deviceData.DeviceID)
            {
                panelDashBoard.UpdateData(deviceData, Connection.CurrentStatus(), false);
            }

            // Reassigning the main window makes Glide redraw the changed labels.
            GHI.Glide.Glide.MainWindow = panelDashBoard.window;
        }


        /// <summary>
        /// Refreshes the cached dashboard by pulling the current device's data and status from
        /// Connection; when CurrentStatusOnly is true only the clock label changes. Nothing happens
        /// unless a dashboard exists and is the current window.
        /// </summary>
        internal static void DashBoardUpdate(bool CurrentStatusOnly = false, SlideDirection SlideWindow = SlideDirection.None)
        {
            if (panelDashBoard != null && CurrentWindow == Resources.StringResources.Dashboard)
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
                    // The tween step count is shared static state, so it is set before each slide;
                    // ProgramSettingsShow sets its own count.
                    GHI.Glide.Tween.NumSteps = new GHI.Glide.Steps() { SlideWindow = 100 };
                    // With None handled above, anything but Left here is Right and slides right.
                    GHI.Glide.Tween.SlideWindow(GHI.Glide.Glide.MainWindow, panelDashBoard.window, (SlideWindow == SlideDirection.Left) ? GHI.Glide.Direction.Left : GHI.Glide.Direction.Right);
                }
            }
        }

        /// <summary>
        /// Records the resource as the current window before loading, which is why every form
        /// constructor changes CurrentWindow as a side effect.
        /// </summary>
        private static GHI.Glide.Display.Window LoadWindowsFromResource(Resources.StringResources resource)
        {
           CurrentWindow = resource;
           return GHI.Glide.GlideLoader.LoadWindow(EmbeddedDevice.Resources.GetString(CurrentWindow));

        }

        #endregion

        #region Library

        internal enum SlideDirection { None, Left, Right }


        /// <summary>
        /// Builds a dashboard only when none is cached or the cached one is for another device. If
        /// Connection has no config for deviceID, CurrentDeviceID is not changed here and the
        /// cached dashboard, if any, is shown again.
        /// </summary>
        internal static void DashBoardShow(long deviceID, SlideDirection SlideWindow = SlideDirection.None)
        {
            if (panelDashBoard == null || panelDashBoard.device.DeviceID != deviceID)
            {
                MessageTypes.IPSmartBoard.DeviceConfig device = Connection.DeviceConfigGet(deviceID);

                if (device != null)
                {
                    CurrentDeviceID = deviceID;
                    panelDashBoard = new DashBoard(device);
                }
            }

            // Must be set before DashBoardUpdate, which does nothing unless the current window is
            // Dashboard; with no dashboard built the current window stays as it is.
            if (panelDashBoard != null) CurrentWindow = Resources.StringResources.Dashboard;
            DashBoardUpdate(CurrentStatusOnly: false, SlideWindow: SlideWindow);
        }

        /// <summary>
        /// Opens settings for the currently shown device.
        /// </summary>
        internal static void ProgramSettingsShow()
        {
            MessageTypes.IPSmartBoard.DeviceConfig device = Connection.DeviceConfigGet(CurrentDeviceID);
            ProgramSettingsShow(device);
        }

        /// <summary>
        /// A new settings form is built on each call, which reloads the program list from
        /// Connection.
        /// </summary>
        internal static void ProgramSettingsShow(MessageTypes.IPSmartBoard.DeviceConfig device)
        {
            ProgramSettings settings = new ProgramSettings(device);
            GHI.Glide.Tween.NumSteps = new GHI.Glide.Steps() { SlideWindow = 50 };
            GHI.Glide.Tween.SlideWindow(GHI.Glide.Glide.MainWindow, settings.window, GHI.Glide.Direction.Right);
        }
        #endregion

        #region Forms

        /// <summary>
        /// Base for the forms: wraps a window loaded from a template and offers by-name helpers
        /// that dispatch on the control's runtime type name; control types not listed in a helper
        /// are left unchanged.
        /// </summary>
        private class WindowBase : GHI.Glide.Display.Window
        {
            public GHI.Glide.Display.Window window;
            
            public void Font(string ctrlName, Resources.FontResources fontName)
            {
                // Any exception, such as a name missing from the template, is caught and printed,
                // so a mismatched template doesn't abort building the form; Text and Color follow
                // the same pattern.
                try
                {
                    var ctrl = window.GetChildByName(ctrlName);

                    switch (ctrl.GetType().Name)
                    {
                        case "TextBlock":
                            ((GHI.Glide.UI.TextBlock)ctrl).Font = fntTable.Get(fontName);
                            break;

                        case "Button":
                            ((GHI.Glide.UI.Button)ctrl).Font = fntTable.Get(fontName);
                            break;

                        case "DataGrid":
                            ((GHI.Glide.UI.DataGrid)ctrl).Font = fntTable.Get(fontName);
                            break;

                        case "Dropdown":
                            ((GHI.Glide.UI.Dropdown)ctrl).Font = fntTable.Get(fontName);
                            break;

                        default:
                            break;
                    }
                }
                catch (Exception e)
                {
                    Debug.Print("ERROR: WPF Template error, ctrl " + ctrlName + " not found! " + e.Message);
                }
            }

            public void Text(string ctrlName, string text, bool Invalidate = false)
            {
                try
                {
                    var ctrl = window.GetChildByName(ctrlName);

                    switch (ctrl.GetType().Name)
                    {
                        case "TextBlock":
                            ((GHI.Glide.UI.TextBlock)ctrl).Text = text;
                            break;

                        case "Button":
                            ((GHI.Glide.UI.Button)ctrl).Text = text;
                            break;

                        default:
                            break;
                    }
                    // Callers pass true when the window is already on screen, as the slider and
                    // program handlers do, so the control redraws at once.
                    if (Invalidate) ctrl.Invalidate();
                }
                catch (Exception e)
                {
                    Debug.Print("ERROR: WPF Template error, ctrl " + ctrlName + " not found! " + e.Message);
                }
            }

            public void Color(string ctrlName, Microsoft.SPOT.Presentation.Media.Color color)
            {
                try
                {
                    var ctrl = window.GetChildByName(ctrlName);

                    switch (ctrl.GetType().Name)
                    {
                        case "TextBlock":
                            ((GHI.Glide.UI.TextBlock)ctrl).FontColor = color;
                            break;

                        case "Button":
                            ((GHI.Glide.UI.Button)ctrl).FontColor = color;
                            break;

                        default:
                            break;
                    }
                    
                }
                catch (Exception e)
                {
                    Debug.Print("ERROR: WPF Template error, ctrl " + ctrlName + " not found! " + e.Message);
                }
            }

            // destructor of object
            ~WindowBase()
            {
                // The finalizer frees the Glide window when the form is collected.
                window.Dispose();
            }
        }

        // fonts
        private static Fonts fntTable = new Fonts();

        /// <summary>
        /// Settings form: lists the device's programs in a dropdown and edits the manual offset
        /// with a slider; each change is sent to Connection as soon as it is made.
        /// </summary>
        private class ProgramSettings : WindowBase
        {
            private GHI.Glide.UI.List list = null;
            /// <summary>
            /// Maps program ID strings to the original names, so the chosen entry is shown
            /// unstripped even though the dropdown lists stripped names.
            /// </summary>
            private Hashtable programShadowCopy = new Hashtable();
            /// <summary>
            /// Last offset written to the label; it starts at 0, so an initial offset of 0 leaves
            /// the template's label text in place.
            /// </summary>
            private long ManualOverloadValue = 0;

            public ProgramSettings(MessageTypes.IPSmartBoard.DeviceConfig device)
            {
                window = LoadWindowsFromResource(Resources.StringResources.Settings);

                Font("lblNazev", Resources.FontResources.segoe18);
                Font("btnBack", Resources.FontResources.segoe18);

                Font("lblProgram", Resources.FontResources.segoe18);
                Font("lblManualOverload", Resources.FontResources.segoe18);
                Font("lblManualOverloadValue", Resources.FontResources.segoe18);

                Font("cmbProgram", Resources.FontResources.segoe18);
                Font("cmbText", Resources.FontResources.segoe18);
                for (int i = 0; i < 9; i++)
                    Font("slideVal" + i.ToString(), Resources.FontResources.segoe12);

                Text("lblNazev", device.Name);
                window.GetChildByName("btnBack").TapEvent += new OnTap(btnBack_OnClick);

                var cmbProgram = (GHI.Glide.UI.Dropdown)window.GetChildByName("cmbProgram");
                cmbProgram.TapEvent += new OnTap(cmbProgram_Open);
                cmbProgram.Options.Clear();

                // Programs come from CurrentDeviceID, not from device, so callers pass the current
                // device's config, as ProgramSettingsShow() does.
                MessageTypes.IPSmartBoard.ModeProgram.Program[] programs = Connection.DeviceProgramsGet(CurrentDeviceID);
                foreach (var program in programs)
                {
                    var removedDiacritics = StringRemoveDiacritics(program.Name);
                    Object[] item = { removedDiacritics, program.Id.ToString() };

                    // Program IDs must be unique, since Hashtable.Add throws on a repeated key.
                    programShadowCopy.Add(program.Id.ToString(), program.Name);
                    cmbProgram.Options.Add(item);
                    // The program matching the device's active ID sets the dropdown caption; if
                    // none matches, the template caption stays.
                    if (program.Id == device.ProgramId) Text("cmbText", program.Name);
                }

                // The option list is built once here and reused each time the dropdown opens.
                list = new GHI.Glide.UI.List(cmbProgram.Options, 150);
                list.CloseEvent += new GHI.Glide.OnClose(cmbProgram_OnClose);
                list.TapOptionEvent += new GHI.Glide.OnTapOption(cmbProgram_SelectionChanged);


                GHI.Glide.UI.Slider slider = (GHI.Glide.UI.Slider)window.GetChildByName("sliderManualOverload");
                // The slider holds the offset shifted up by 4; for example, an offset of -2 sits
                // at slider value 2, and slider_ValueChangedEvent subtracts the 4 again.
                slider.Value = device.ManualOverLoad + 4;
                sliderSetValueText(device.ManualOverLoad);
                slider.ValueChangedEvent += new GHI.Glide.OnValueChanged(slider_ValueChangedEvent);

                Bitmap bmp = new Bitmap(EmbeddedDevice.Resources.GetBytes(EmbeddedDevice.Resources.BinaryResources.line_blue), Bitmap.BitmapImageType.Jpeg);
                ((GHI.Glide.UI.Image)window.GetChildByName("lineTop")).Bitmap = bmp;
                ((GHI.Glide.UI.Image)window.GetChildByName("lineBottom")).Bitmap = bmp;
            }

            /// <summary>
            /// Each line of the RemoveDiacritics resource is taken as a pair: every occurrence of
            /// its first character is replaced by its second, with lines applied in order.
            /// </summary>
            private string StringRemoveDiacritics(string txt)
            {

                var sb = new System.Text.StringBuilder(txt);
                var diacrMap = EmbeddedDevice.Resources.GetString(EmbeddedDevice.Resources.StringResources.RemoveDiacritics).Split('\n');
                foreach (var diacr in diacrMap)
                    sb = sb.Replace(diacr[0], diacr[1]);
                return sb.ToString();
            }

            private void slider_ValueChangedEvent(object sender)
            {
                var slide = (GHI.Glide.UI.Slider)sender;
                // The slider value is formatted with no decimals, parsed and shifted back by 4, so
                // a slider value of 6 sends +2.
                int newVal = int.Parse(slide.Value.ToString("F0")) - 4;

                Connection.deviceManualOverloadChange(CurrentDeviceID, newVal);
                sliderSetValueText(newVal);
            }

            /// <summary>
            /// Rewrites the label only when the value changes. Positive values get a leading plus
            /// and negatives keep their own minus, so 3 shows as +3 [°C] and -1 as -1 [°C].
            /// </summary>
            private void sliderSetValueText(long newVal)
            {
                if (ManualOverloadValue != newVal)
                {
                    ManualOverloadValue = newVal;

                    string newText = "";
                    if (newVal > 0) newText = "+";
                    newText = newText + newVal.ToString() + " [°C]";
                    Text("lblManualOverloadValue", newText, Invalidate: true);
                }
            }

            // ComboBox Items changed
            private void cmbProgram_SelectionChanged(object sender, TapOptionEventArgs args)
            {
                Microsoft.SPOT.Debug.Print("DeviceProgramChange(DeviceID=" + CurrentDeviceID.ToString() + ",  ProgramID: " + args.Value.ToString() + ")   [" + args.Label + "]");
                string val;
                // If sending the change or reading the name throws, the caption shows a dash
                // instead.
                try
                {
                    Connection.DeviceProgramsChange(CurrentDeviceID, long.Parse(args.Value.ToString()));
                    // args.Value is the ID string stored in the option, so it keys
                    // programShadowCopy directly.
                    val = (string)programShadowCopy[args.Value];
                }
                catch
                {
                    val = "-";
                }
                Text("cmbText", val, Invalidate: true);

            }

            // when ComboBox list is closed
            private void cmbProgram_OnClose(object sender)
            {
                GHI.Glide.Glide.CloseList();
            }

            // when back button clicked
            private void btnBack_OnClick(object sender)
            {
                // Goes back to the cached dashboard for the same device, which sets CurrentWindow
                // to Dashboard again and refreshes its data while sliding left.
                DashBoardShow(ShowNext: false, SlideWindow: SlideDirection.Left);
            }

            private void cmbProgram_Open(object sender)
            {
                try
                {
                    GHI.Glide.Glide.OpenList(sender, list);
                }
                catch (Exception e)
                {
                    // Prints only the first 15 characters of the message, and nothing of it when
                    // the message is null.
                    Debug.Print("Glide.OpenList - Exception " + (e.Message == null ? "" : e.Message.Substring(0, System.Math.Min(15, e.Message.Length))));
                }
            }
        }

        /// <summary>
        /// Shown when the connection is lost; its reload button asks Connection to restart.
        /// </summary>
        private class PanelDisconected : WindowBase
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

            private void btnReload_Click(object sender)
            {
                Connection.Restart();
            }
        }

        /// <summary>
        /// One device's dashboard: names from the config are set once here, while readings, trend
        /// glyphs, relay state, info, status and time are filled later by UpdateData and
        /// UpdateTime.
        /// </summary>
        private class DashBoard : WindowBase
        {
            public MessageTypes.IPSmartBoard.DeviceConfig device;
            public MessageTypes.IPSmartBoard.Data.ItemNotify data;
            /// <summary>
            /// Maps each temperature trend to a one-character string drawn in the symbol24 font
            /// that the constructor sets on the Chng labels.
            /// </summary>
            public Hashtable tblTemChange = new Hashtable();

            public DashBoard(MessageTypes.IPSmartBoard.DeviceConfig device)
            {
                tblTemChange.Add(MessageTypes.IPSmartBoard.Data.TempChng.DOWN, "ò");
                tblTemChange.Add(MessageTypes.IPSmartBoard.Data.TempChng.SAME, "ð");
                tblTemChange.Add(MessageTypes.IPSmartBoard.Data.TempChng.UP, "ñ");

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

                Bitmap bmp = new Bitmap(EmbeddedDevice.Resources.GetBytes(EmbeddedDevice.Resources.BinaryResources.line_blue), Bitmap.BitmapImageType.Jpeg);
                ((GHI.Glide.UI.Image)window.GetChildByName("lineTop")).Bitmap =  bmp;
                ((GHI.Glide.UI.Image)window.GetChildByName("lineBottom")).Bitmap =  bmp;

            }

            private void btnConfig_Click(object sender)
            {
                Debug.Print("btnConfig_click(" + this.device.DeviceID.ToString() + ")");
                // Works from the global CurrentDeviceID, not from this.device.
                ProgramSettingsShow();
            }

            private void btnNext_Click(object sender)
            {
                Debug.Print("btnNext_click(" + this.device.DeviceID.ToString() + ")");
                // Moves to the next device from Connection and slides its dashboard in to the
                // right.
                DashBoardShow(ShowNext: true, SlideWindow: SlideDirection.Right);
            }

            public void UpdateTime()
            {
                // Uses the long time pattern T.
                Text("lblCurrentTime", System.DateTime.Now.ToString("T"));
            }

            /// <summary>
            /// Returns after printing when data is null or another window is current, leaving the
            /// last shown values in place; temperatures are formatted with one decimal, so 21.0
            /// shows as 21.0°C.
            /// </summary>
            public void UpdateData(MessageTypes.IPSmartBoard.Data.ItemNotify data, string statusText, bool slideWindow = false)
            {
                Debug.Print("DISPLAY: refresh data (" + (data == null ? "" : data.Info) + ")");
                if (data == null || CurrentWindow != Resources.StringResources.Dashboard) return;

                this.data = data;


                Text("lblSenzor1Temp", data.Temp1.ToString("f1") + "°C");
                Text("lblSenzor2Temp", data.Temp2.ToString("f1") + "°C");

                // The trend glyph and its colour come from the same value, so the two labels
                // always agree.
                Text("lblSenzor1Chng", tblTemChange[data.Temp1Chng].ToString());
                Text("lblSenzor2Chng", tblTemChange[data.Temp2Chng].ToString());
                Color("lblSenzor1Chng", GetColor(data.Temp1Chng));
                Color("lblSenzor2Chng", GetColor(data.Temp2Chng));


                // Shows a fixed word while the relay is on and a blank otherwise.
                Text("lblRelayStatus", data.Relay ? "TOPÍ" : "");
                Text("lblInfo", data.Info);

                Text("lblStatus", statusText);
                
            }

            /// <summary>
            /// DOWN gives red and UP gives green; any other trend, including SAME, gives black.
            /// </summary>
            private Color GetColor(MessageTypes.IPSmartBoard.Data.TempChng tempChng)
            {
                switch (tempChng)
                {
                    case MessageTypes.IPSmartBoard.Data.TempChng.DOWN: return GHI.Glide.Colors.Red;
                    case MessageTypes.IPSmartBoard.Data.TempChng.UP: return GHI.Glide.Colors.Green;
                    default: return GHI.Glide.Colors.Black;
                }
            }
        }
        #endregion
    }
}
