using System.Web;
using System.Web.Http;
using DalleNor.Config;

namespace Example
{
    /// <summary>
    /// The example web app: registers the back end's routes when ASP.NET starts it.
    /// </summary>
    public class Global : HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(WebApiConfig.RegisterRoute);
        }
    }
}
