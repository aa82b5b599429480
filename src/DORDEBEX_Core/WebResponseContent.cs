/*
 * Holds a reply's code and message; each read of Instance makes a new object.
 */
namespace DORDEBEX_Core
{
    public class WebResponseContent
    {
        public int Code { get; set; }
        public string Message { get; set; }

        public static WebResponseContent Instance
        {
            get { return new WebResponseContent(); }
        }

        /// <summary>
        /// Sets only Message, so Code stays at its current value, and returns this same object.
        /// </summary>
        public WebResponseContent Error(string message)
        {
            Message = message;
            return this;
        }
    }
}
