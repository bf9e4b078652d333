using System;
using System.Globalization;

namespace Intel.DAL.Common.Utils
{
    public static class DalConvert
    {
        /// <summary>
        /// Converts decimal text, or hex text that starts with 0x, to an int.
        /// </summary>
        public static int ToI32(string text)
        {
            text = text.Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return (int)uint.Parse(text.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
            }
            return int.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
