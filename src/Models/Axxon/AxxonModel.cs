/*
 * Exports a short clip around a given moment from a camera on an Axxon server through its HTTP
 * API, and sends the MP4 to the current web response as a download. It also exposes camera ids, a
 * date string and a frame height for the page. ExportVideo first calls EstablirParametres, which
 * fills the host, server-name and camera-endpoint fields from the session. It then creates an
 * export job, polls its status once a second, downloads the finished file, deletes the job on the
 * server and writes the bytes to the response.
 */
using IoT_Web.InfoSessio;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;

namespace IoT_Web.Models.Axxon
{
    public class AxxonModel : BaseViewModel
    {
        public enum PlayerMode
        {
            live,
            archive
        }
        /// <summary>
        /// Members are matched by position to the integer "state" field of the status JSON, so
        /// Waiting is 0, Exporting 1, Done 2, Error 3 and NotEnoughSpace 4; reordering them changes
        /// how server states are read.
        /// </summary>
        public enum ExportStatus
        {
            Waiting,
            Exporting,
            Done,
            Error,
            NotEnoughSpace
        }

        #region - Propietats -

        /// <summary>
        /// Llistat de Camere
        /// </summary>
        public List<int> Cameres { get; set; } = new List<int>();
        /// <summary>
        /// Defaults to archive when the caller does not set a mode.
        /// </summary>
        public PlayerMode Mode { get; set; } = PlayerMode.archive;

        #endregion

        #region - Camps -

        /// <summary>
        /// Filled by EstablirParametres and read by ExportVideo to build every request URL; they
        /// are empty until that call.
        /// </summary>
        string ipApiAxxon;
        string nomServidor;
        string idCamera;

        /// <summary>
        /// Sent as HTTP Basic credentials on every request of the export.
        /// </summary>
        readonly string userApiAxxon = "IoT";
        readonly string passApiAxxon = "AXXON_API_PASSWORD";
        /// <summary>
        /// Session helper that supplies the Axxon host and server name.
        /// </summary>
        readonly Sessio s = new Sessio();
        /// <summary>
        /// Ip de la maquina Axxon.
        /// </summary>
        public string IP { get; set; }

        /// <summary>
        /// Ids de camares separats per ';' utilitzat en Javascript
        /// </summary>
        public string CameresStr
        {
            // Joins the ids with ';', so cameras 3 and 7 give "3;7" and an empty list gives an
            // empty string.
            get { return string.Join(";", this.Cameres); }
        }
        /// <summary>
        /// Data actual del sistema.
        /// </summary>
        public DateTime Data { get; set; }
        /// <summary>
        /// Data dessada en string.
        /// </summary>
        public string DataStr
        {
            get
            {
                // Zero-padded components in 24-hour time separated by ';', so 9:05:03 ends in
                // ";09;05;03".
                return Data.ToString("yyyy;MM;dd;HH;mm;ss");
            }
        }

        public string FrameHeight
        {
            get
            {
                // Reserves 604 px per camera plus 20 px, so two cameras give "1228px" and none
                // gives "20px".
                return $"{(this.Cameres.Count * 604 + 20)}px";
            }
        }
        #endregion

        /// <summary>
        /// Nothing is written to the response unless the export is created (202), ends as Done and
        /// its file download returns 200. In every other case the method returns without output.
        /// </summary>
        public void ExportVideo(DateTime data, string idCam)
        {
            EstablirParametres(idCam);
            // The moment is converted to UTC first and the window is ±10 s, so a UTC instant of
            // 12:00:30 gives a start ending in T120020 and an end ending in T120040.
            DateTime start = data.ToUniversalTime();
            string dateStart = start.AddSeconds(-10).ToString("yyyyMMddTHHmmss");
            string dateEnd = start.AddSeconds(10).ToString("yyyyMMddTHHmmss");

            string urlGETWebAxxonUI = "http://" + this.ipApiAxxon;
            // Path is /export/archive/{server}/{camera endpoint}/{start}/{end}, built from the
            // fields EstablirParametres has just set.
            string GetURLExport = urlGETWebAxxonUI + "/export/archive/" + nomServidor + "/" + idCamera + "/" + dateStart + "/" + dateEnd;
            using (var client = new System.Net.Http.HttpClient())
            {
                var authToken = Encoding.ASCII.GetBytes($"{userApiAxxon}:{passApiAxxon}");
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Convert.ToBase64String(authToken));
                // idCam is concatenated as is into the JSON text of the request body.
                string objJSONExport = "{ \"format\": \"mp4\", \"vc\": 3, \"comment\": \"Càmera " + idCam + "\"}";
                var data2 = new System.Net.Http.StringContent(objJSONExport, Encoding.UTF8, "application/json");

                // The POST is awaited synchronously; only 202 Accepted counts as a created export.
                var createResult = client.PostAsync(GetURLExport, data2).Result;
                if (createResult.StatusCode == System.Net.HttpStatusCode.Accepted) //Export created
                {
                    //Headers.Location contains an url of created obj: http://ip:port/export/archive/{provider_id}/{export_id}
                    string location = createResult.Headers.Location.ToString();
                    // Status and file URLs are built by appending the Location value to the base
                    // address.
                    string statusURL = urlGETWebAxxonUI + location + "/status";
                    string error = null; //Info about errors during object export
                    string afilename = null; //Relative path to a file with exported video

                    // Starting as Waiting makes the loop run at least once.
                    ExportStatus status = ExportStatus.Waiting;
                    while (status == ExportStatus.Waiting || status == ExportStatus.Exporting)
                    {
                        var message1 = client.GetAsync(statusURL).Result;
                        // A non-OK status reply leaves status at Waiting or Exporting, so no
                        // download follows.
                        if (message1.StatusCode != System.Net.HttpStatusCode.OK)
                            break;

                        string json = message1.Content.ReadAsStringAsync().Result;
                        JObject dataJson = JObject.Parse(json);
                        // The integer state is cast directly onto ExportStatus; Error or
                        // NotEnoughSpace end the loop and skip the download.
                        status = (ExportStatus)(int)dataJson["state"]; //Exporting state
                        float progress = (float)dataJson["progress"]; //Export progress from 0.0 to 1.0
                        error = (string)dataJson["error"]; //Error string 
                        // Only Done with full progress records the first file path and stops
                        // polling.
                        if (progress >= 1.0f && status == ExportStatus.Done)
                        {
                            afilename = (string)dataJson["files"][0]; //Relative path to a file with exported video
                            break;
                        }
                        // Polling repeats every second for as long as the server keeps reporting
                        // Waiting or Exporting.
                        Thread.Sleep(1000);
                    }

                    if (status == ExportStatus.Done)
                    {
                        // The relative file path goes into the name query parameter.
                        string VideoURL = urlGETWebAxxonUI + location + "/file?name=" + afilename;
                        var messageFile = client.GetAsync(VideoURL).Result;
                        if (messageFile.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            // The whole clip is held in memory before it is written out.
                            byte[] Content = messageFile.Content.ReadAsByteArrayAsync().Result;

                            //Esborrem l'arxiu de la api perque no es quedi guardat
                            string GetURLDelete = urlGETWebAxxonUI + location;
                            // The server-side export is deleted before the bytes are sent; the
                            // delete result is not checked.
                            var delete = client.DeleteAsync(GetURLDelete).Result;

                            // Clearing first leaves only the video in the output. The attachment
                            // header names the file after the exported path, and Response.End
                            // stops further processing of the request.
                            HttpContext.Current.Response.Clear();
                            HttpContext.Current.Response.ContentType = "video/mp4";
                            HttpContext.Current.Response.AddHeader("Content-Disposition", "attachment;filename=" + afilename);
                            HttpContext.Current.Response.Cache.SetCacheability(HttpCacheability.NoCache);
                            HttpContext.Current.Response.BinaryWrite(Content);
                            HttpContext.Current.Response.End();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Must run before any URL is built. For idCam "12" it builds
        /// "DeviceIpint.12/SourceEndpoint.video:0:0" and reads the host and server name from the
        /// session.
        /// </summary>
        void EstablirParametres(string idCam)
        {
            idCamera = "DeviceIpint." + idCam + "/SourceEndpoint.video:0:0";
            ipApiAxxon = s.GetIpAxxonLinia();
            nomServidor = s.GetNomServidorAxxon();
            // A host without ":80" gets it appended, so "camhost" becomes "camhost:80".
            if (!ipApiAxxon.Contains(":80"))
            {
                ipApiAxxon += ":80";
            }
        }

    }
}
