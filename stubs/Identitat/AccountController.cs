// Stand-in for the sign-in service (ASP.NET Identity), which is not part of this program: a plain form that signs in,
// with Forms authentication, a user whose e-mail is in AspNetUsers. No passwords are checked here.
using System.Data.SqlClient;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;

namespace IoT_Web.Controllers
{
    public class AccountController : Controller
    {
        public ActionResult Login(string returnUrl)
        {
            return Formulari(returnUrl, null);
        }

        [HttpPost]
        public ActionResult Login(string email, string returnUrl)
        {
            int usuaris = 0;
            if (!string.IsNullOrEmpty(email))
            {
                using (var conn = new SqlConnection(Constants.CONNECTION_USUARIS))
                using (var cmd = new SqlCommand("SELECT Count(*) FROM AspNetUsers WHERE Email = @email", conn))
                {
                    cmd.Parameters.AddWithValue("@email", email);
                    conn.Open();
                    usuaris = (int)cmd.ExecuteScalar();
                }
            }
            if (usuaris == 0) return Formulari(returnUrl, "Unknown e-mail");

            Session.Clear();
            FormsAuthentication.SetAuthCookie(email, false);
            if (!string.IsNullOrEmpty(returnUrl) && Url.IsLocalUrl(returnUrl)) return Redirect(returnUrl);
            return RedirectToAction("ChooseCompany", "Settings");
        }

        public ActionResult LogOff()
        {
            FormsAuthentication.SignOut();
            Session.Abandon();
            return RedirectToAction("Login");
        }

        private ActionResult Formulari(string returnUrl, string error)
        {
            return Content("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>IoT_Web</title></head><body>"
                + (error == null ? "" : "<p class=\"error\">" + HttpUtility.HtmlEncode(error) + "</p>")
                + "<form method=\"post\" action=\"" + Url.Action("Login", "Account") + "\">"
                + "<input type=\"hidden\" name=\"returnUrl\" value=\"" + HttpUtility.HtmlAttributeEncode(returnUrl) + "\">"
                + "<label>E-mail <input type=\"email\" name=\"email\"></label> <button type=\"submit\">Sign in</button>"
                + "</form></body></html>", "text/html");
        }
    }
}
