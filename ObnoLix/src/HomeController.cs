/*
 * Serves the MVC home page. Index renders its default view with a page title, and StartPage
 * redirects the browser to the static Index.html.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace ObnoLix.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            ViewBag.Title = "Home Page";

            return View();
        }

        public ActionResult StartPage()
        {
            return Redirect("~/static/Index.html");
        }
    }
}
