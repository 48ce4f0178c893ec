/*
 * Builds relative API paths of the form api/controller/action/id?query; each overload falls back
 * to the next shorter one when its last argument is null or empty.
 */
namespace Agilent.Instrumentation.Framework.Core.RedCargoServices
{
    public static class RedCargoRequestUri
    {
        private const string API = "api";

        public static string RequestUri(string controller)
        {
            return string.Format("{0}/{1}", API, controller);
        }

        public static string RequestUri(string controller, string idOrActionName)
        {
            if (string.IsNullOrEmpty(idOrActionName))
            {
                return RequestUri(controller);
            }

            return string.Format("{0}/{1}/{2}", API, controller, idOrActionName);
        }

        public static string RequestUri(string controller, string actionName, string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return RequestUri(controller, actionName);
            }

            return string.Format("{0}/{1}/{2}/{3}", API, controller, actionName, id);
        }

        public static string RequestUri(string controller, string actionName, string id, string queryString)
        {
            // Only the query string is tested here, so RequestUri("c", "a", null, "q") gives
            // api/c/a/?q, while an empty query with an empty id gives api/c/a.
            if (string.IsNullOrEmpty(queryString))
            {
                return RequestUri(controller, actionName, id);
            }

            return string.Format("{0}/{1}/{2}/{3}?{4}", API, controller, actionName, id, queryString);
        }
    }
}
