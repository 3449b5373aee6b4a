/*
 * Adds MVC's HandleErrorAttribute to every MVC controller action; ApiController actions do not
 * pass through these filters.
 */
using System.Web;
using System.Web.Mvc;

namespace NFLcito_WEBAPI
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
