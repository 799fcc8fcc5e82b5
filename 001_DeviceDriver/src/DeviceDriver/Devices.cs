using System.Xml.Serialization;


namespace DeviceDriver
{
    class Devices
    {
        public Devices()
        {

        }

        public class IpSmartboard
        {
            private string BaseUrlAddress = "";
            public double hysteresis = 1; //hystereze pro sepicky module prisvitu 
            public IpSmartboard(string IPAddress)
            {
                //IPAddress = fyzicka adresa IP (v9.9.9.9) pristroje, ktery se chceme dotazovat. Bez "http://"
                BaseUrlAddress = "http://" + IPAddress + "/";
            }

            /// <summary>
            /// Nacte data ze smartboardu jako XML string
            /// </summary>
            /// <returns></returns>
            public string GetData()
            {
                REST.RestClient client = new REST.RestClient(BaseUrlAddress + "status.xml");
                REST.RestClient.HttpResponse result = client.CreateWebRequest("", REST.RestClient.RequestMethod.GET);

                // On a network or read failure this holds the exception message, not XML, because
                // RestClient reports errors through Data with status 500.
                return result.Data;
            }


            /// <summary>
            /// Bude odesílat teplotu do smatboardu, který obsahuje sepický modul pre Prisvit
            /// True - je OK, False - je ERROR a hlášení
            /// </summary>
            /// <param name="tempValue">Teplota</param>
            /// <param name="tempId">(Temp1/Temp2)</param>
            /// <returns></returns>
            public bool SetTemp(double tempValue, string tempId = "Temp1")
            {
               
                // For these two addresses nothing is sent and success is reported.
                if (BaseUrlAddress == "http://10.1.1.10:4001/" || BaseUrlAddress == "http://192.168.1.11/") //pouze zatím, pozdeji se uvolní i pro jiná zařízení
                {
                    return true;
                }
                else
                {
                    // Sends a band centred on tempValue, half the hysteresis below and above; with
                    // hysteresis 1 and tempValue 21.0 the board gets 20.5 and 21.5, formatted with
                    // "f1" in the current culture.
                    string minTempValueFormat = (tempValue - hysteresis / 2.0).ToString("f1"); 
                    string maxTempValueFormat = (tempValue + hysteresis / 2.0).ToString("f1");

                    // Order of the form fields is kept as added; the Q keys are the board's own
                    // field names and are passed through unchanged.
                    REST.RestClient.ParamsList postParams = new REST.RestClient.ParamsList();
                    postParams.Add("Q41", "1");
                    postParams.Add("Q63", "T1");
                    postParams.Add("Q42", "<");
                    postParams.Add("Q43", minTempValueFormat); //minimalní teplota
                    postParams.Add("Q44", "1");
                    postParams.Add("Q45", "");
                    postParams.Add("Q64", "T2");
                    postParams.Add("Q46", ">");
                    postParams.Add("Q47", "0");
                    postParams.Add("Q48", "1");
                    postParams.Add("Q49", "1");
                    postParams.Add("Q65", "T1");
                    postParams.Add("Q50", ">");
                    postParams.Add("Q51", maxTempValueFormat); //maximalní teplota
                    postParams.Add("Q52", "0");
                    postParams.Add("Q66", "T2");
                    postParams.Add("Q54", "<");
                    postParams.Add("Q55", "0"); 
                    postParams.Add("Q56", "0");

                    REST.RestClient client = new REST.RestClient(BaseUrlAddress + "C3");

                    REST.RestClient.HttpResponse result = client.CreateWebRequest(postParams.GetParams(), REST.RestClient.RequestMethod.POST);
                    // The board may answer the form post with a redirect, so 302 counts as success
                    // alongside 200; a failed request comes back as 500 from RestClient and yields
                    // false.
                    return (result.Status == System.Net.HttpStatusCode.OK || result.Status == System.Net.HttpStatusCode.Found);  //302
                }
                    
            }
        }

    }
}
