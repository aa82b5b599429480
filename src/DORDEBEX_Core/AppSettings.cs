using Microsoft.Extensions.Configuration;

namespace DORDEBEX_Core.Helper
{
    public class AppSettings
    {
        /// <summary>
        /// The program's settings; the start loads appsettings.json into it.
        /// </summary>
        public static IConfiguration Configuration { get; set; }
    }
}
