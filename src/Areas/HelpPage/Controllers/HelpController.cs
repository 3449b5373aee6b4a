/*
 * Serves the help pages: Index hands its view every API description from the Web API explorer, and
 * Api picks the one whose friendly id matches apiId, ignoring case. Api answers 404 when none
 * matches, and otherwise passes the configured media-type samples through ViewBag.
 */
using System;
using System.Linq;
using System.Web.Http;
using System.Web.Mvc;

namespace NFLcito_WEBAPI.Areas.HelpPage.Controllers
{
    /// <summary>
    /// The controller that will handle requests for the help page.
    /// </summary>
    public class HelpController : Controller
    {
        public ActionResult Index()
        {
            return View(GlobalConfiguration.Configuration.Services.GetApiExplorer().ApiDescriptions);
        }

        public ActionResult Api(string apiId)
        {
            var apiModel = GlobalConfiguration.Configuration.Services.GetApiExplorer().ApiDescriptions
                .FirstOrDefault(api => String.Equals(api.GetFriendlyId(), apiId, StringComparison.OrdinalIgnoreCase));
            if (apiModel == null)
            {
                return HttpNotFound();
            }

            ViewBag.Samples = GlobalConfiguration.Configuration.GetSamples();
            return View(apiModel);
        }
    }
}
