using System;

namespace DORDEBEX_Core.Helper
{
    public class UtilConvert
    {
        /// <summary>
        /// The whole number of a value; an enum gives its own number.
        /// </summary>
        public static int ObjToInt(object thisValue)
        {
            return Convert.ToInt32(thisValue);
        }
    }
}
