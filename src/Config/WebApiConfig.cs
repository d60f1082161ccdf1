/*
 * Maps a single Web API route whose URLs are the BaseUrl prefix followed by controller, action and
 * an optional id segment.
 */
using System.Web.Http;

namespace DalleNor.Config
{
   public static class WebApiConfig
   {
      public static void RegisterRoute( HttpConfiguration config )
      {
         config.Routes.MapHttpRoute(
            "DalleNor",
            BaseUrl +"/{controller}/{action}/{id}",
            new {id = RouteParameter.Optional}
            );
      }

      public static string BaseUrl
      {
         get { return "api/KSDW"; }
      }
   }
}
