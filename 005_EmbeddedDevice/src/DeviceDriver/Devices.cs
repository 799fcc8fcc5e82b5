using System;
using System.Net;
using System.Net.Sockets;

using Microsoft.SPOT;
using Microsoft.SPOT.Hardware;



using Json.NETMF;
using MessageTypes;


using REST;

namespace DeviceDriver
{
    class Devices
    {
        public Devices() { }

        public class IpSmartboard
        {
            private String BaseUrlAddress = @"";

            public double hysteresis = 1.0;

            public IpSmartboard(string IPAddress)
            {
                // The base URL always ends with "/", so callers append only a page name such as
                // "status.xml" or "C3".
                this.BaseUrlAddress = "http://" + IPAddress + "/";
            }

            public string GetData()
            {
                RestClient rest = new RestClient(this.BaseUrlAddress + "status.xml");

                // This does not throw on network errors. RestClient then returns status 500 with
                // the exception message in Data, so Data may hold error text instead of XML.
                RestClient.HttpResponse response = rest.CreateWebRequest("",RestClient.RequestMethod.GET); 
                return response.Data;
            }


            public bool SetTemp(double tempValue, string tempId= "Temp1")
            {
                if (this.BaseUrlAddress == @"http://10.1.1.10:4001/" ||
                    this.BaseUrlAddress == @"http://192.168.1.11/")
                {
                    return true;
                }
                // The range is centred on tempValue and is hysteresis wide. With tempValue 21.0
                // and hysteresis 1.0 the board gets 20.5 and 21.5. "f1" formats to one decimal
                // place.
                string fromTemp = (tempValue - hysteresis / 2).ToString("f1");				// Povinný parametr, dolní mez teploty
                string toTemp = (tempValue + hysteresis / 2).ToString("f1");					// Povinný parametr, horní mez teploty

                RestClient.ParamsList tbl = new RestClient.ParamsList();

                tbl.Add("Q41", "1");  // Toto tam musí být The FIRST OUTPUT MODE PARAMETER value: normal 0 // Standby 1  // Alarm 2 // Alarm 3
                tbl.Add("Q63", "T1");
                tbl.Add("Q42", "<");
                tbl.Add("Q43", fromTemp);
                tbl.Add("Q44", "1");   // Toto tam musí být The SECOND OUTPUT MODE PARAMETER value: normal 0 // Standby 1  // Alarm 2 // Alarm 3
                tbl.Add("Q45", "");
                tbl.Add("Q64", "T2");
                tbl.Add("Q46", ">");
                tbl.Add("Q47", "0");
                tbl.Add("Q48", "1");	// Toto tam musí být The THIRD OUTPUT MODE PARAMETER value: normal 0 // Standby 1  // Alarm 2 // Alarm 3
                tbl.Add("Q49", "1");
                tbl.Add("Q65", "T1");
                tbl.Add("Q50", ">");
                tbl.Add("Q51", toTemp);
                tbl.Add("Q52", "0");	// Toto tam musí být The FOURTH OUTPUT MODE PARAMETER value: normal 0 // Standby 1  // Alarm 2 // Alarm 3
                tbl.Add("Q66", "T2");
                tbl.Add("Q54", "<");
                tbl.Add("Q55", "0");
                tbl.Add("Q56", "0");

                RestClient rest = new RestClient(this.BaseUrlAddress + "C3");

                RestClient.HttpResponse response = rest.CreateWebRequest(tbl.GetParams(),RestClient.RequestMethod.POST); 
                // Any other status means failure and returns false. This includes the 500 that
                // RestClient reports for any exception during the request.
                if (response.Status == HttpStatusCode.OK || response.Status == HttpStatusCode.Found)   // Post succeded
                {
                    return true;
                }

                return false;
            }
        }


    }
}
