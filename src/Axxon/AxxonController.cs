/*
 * Parses inici with Convert.ToDateTime, which throws FormatException on malformed text, then asks
 * AxxonModel to export that camera's video from that time; the action returns nothing.
 */
using DynamicObj;
using IoT_Web.Models.Axxon;
using System;
using System.Web;
using System.Web.Mvc;

namespace IoT_Web.Controllers.Axxon
{
    public class AxxonController : Controller
    {
        public void DescarregarVideo(string inici, string idCamera)
        {
            AxxonModel model = new AxxonModel();

            model.ExportVideo(Convert.ToDateTime(inici), idCamera);
        }
    }
}
