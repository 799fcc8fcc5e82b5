/*
 * Shows and edits one device chosen by the ID query value. Each request loads the device row and
 * its programs into the page. A postback first applies a program change, or a manual overload
 * change, through DeviceRepository, then pushes it out through the SignalR singleton. Program
 * changes arrive as a raw postback targeted at SetProgramID. Overload changes come from the group
 * button's click event, which fires after Page_Load has already filled the page.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using MessageTypes;
using System.Web.Services;

using Microsoft.Win32;

namespace WebManagement
{
    /// <summary>
    /// Настройка устройства по ID
    /// </summary>
    public partial class Settings : System.Web.UI.Page
    {
        
        public long deviceId;
        public dsRemoteControl.DeviceRow device;
        

        protected void Page_Load(object sender, EventArgs e)
        {
            ctrlGroupButton.OnClick += new ctrlGroupButton.OnClickHandler(ctrlGroupButton_OnClick);
            try
            {
                // A missing or non-numeric ID throws here, and the redirect ends the response, so
                // nothing below runs for a bad ID.
                deviceId = Convert.ToInt64(Request["ID"]);
            }
            catch
            {
                Response.Redirect("/");               
            }
            

            if(IsPostBack)
            {
                // Applied before ZobrazData so the name and repeater show the saved program.
                ProgramChangeRequest();
            }
            ZobrazData(deviceId);
            
        }

        private DeviceRepository clsDevices = new DeviceRepository();

        /// <summary>
        /// Обработчик вызванный при нажатии элемента формы
        /// </summary>
        private void ProgramChangeRequest()
        {
            // Matches a client postback whose event target is SetProgramID; its event argument is
            // parsed as the program ID.
            if(Request[postEventSourceID]=="SetProgramID")
            {             
                long programId=Convert.ToInt64(Request[postEventArgumentID]);
                DeviceProgramChange(deviceId, programId);
            }
        }

        void ctrlGroupButton_OnClick(object sender, ctrlGroupButton.OnClickEventArgs args)
        {
            DeviceManualOverLoadChange(deviceId , args.Value);
            // Needed because the click event runs after Page_Load, when ZobrazData already set the
            // button to the old stored value.
            ctrlGroupButton.DefaultValue =args.Value;
        }



        /// <summary>
        /// Зобразит данные устройства по конкретному ID
        /// </summary>
        /// <param name="DeviceID">ID устройства</param>
        private void ZobrazData(long DeviceID)
        {
            try
            {
                device = clsDevices.DeviceRow(DeviceID);
                deviceName.Text = device.Name;
                ctrlGroupButton.DefaultValue = device.ManualOverload;
                MessageTypes.IPSmartBoard.ModeProgram.Program[] programs = clsDevices.DeviceProgram(true);
                // Keeps only the returned programs whose DeviceId equals this device.
                var data = programs.Where(t=>t.DeviceId == DeviceID);
                
                Repeater1.DataSource = data;
                Repeater1.DataBind();

            }
            catch (Exception ex)
            {
                // Any exception while loading or binding sends the user to the site root.
                Response.Redirect("/");                 
            }            
        }

        private void DeviceManualOverLoadChange(long deviceId,long Value)
        {
            device = clsDevices.DeviceRow(deviceId);
            device.ManualOverload = Value;
            clsDevices.DeviceRowUpdate(device);
            WebManagement.SignalRConnection.Instance.updateDeviceConfig(deviceId);
        }

        private void DeviceProgramChange(long deviceId,long programId)
        {
            device = clsDevices.DeviceRow(deviceId);
            device.ProgramId = programId;
            clsDevices.DeviceRowUpdate(device);
            WebManagement.SignalRConnection.Instance.deviceProgramChange(deviceId,device.ProgramId);
        }
    }
}
