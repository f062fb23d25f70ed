/*
 * Constant route segments for the update endpoints: one shared prefix and four action names.
 */
namespace FenriRix.Web.Common
{
    public static class UpdateRoutes
    {
        public const string ROUTE_PREFIX = "api/update";

        public const string CHECK_FOR_UPDATE = "check";
        public const string GET_DOWNLOAD_INFORMATION = "download";
        public const string VERIFY_DOWNLOAD = "verify";
        public const string RESET_CACHE = "reset";
    }
}
