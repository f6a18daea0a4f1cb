/*
 * Holds the app's environment flag, the service base address and the endpoint addresses built from
 * it. The base address comes from OBNOLIN_BASE_URL when that variable is set, and otherwise from a
 * fixed default.
 */
namespace ObnoLin.Common
{
    public class Constants
    {
        public const Environment currentEnvironment = Environment.Live;

        public static string BaseUrl
        {
            get
            {
                return System.Environment.GetEnvironmentVariable("OBNOLIN_BASE_URL") ?? "https://app.bonus-portal.example/";
            }
        }

        /// <summary>
        /// These fields are computed once, when the type is first used. A later change to
        /// OBNOLIN_BASE_URL does not reach them. Each path is appended straight after the base, so
        /// the base must end with a slash.
        /// </summary>
        public static readonly string QrUrl = $"{BaseUrl}qr/";
        public static readonly string QrValidateUrl = $"{BaseUrl}qr/check/";
        public static readonly string BonusUrl = $"{BaseUrl}api/Bonus/";
        public static readonly string Complete = $"{BaseUrl}api/Bonus/complete/";
        public static readonly string SearchUrl = $"{BaseUrl}api/Search?search=";
        public static readonly string NewsAPI = System.Environment.GetEnvironmentVariable("OBNOLIN_NEWS_API") ?? "https://api.music-news.example/graphql";

        public enum Environment
        {
            Stage = 0,
            Live = 1
        }
    }
}
