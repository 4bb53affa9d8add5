/*
 * Converts strings to and from Base64 text, turning characters into bytes through one encoding
 * chosen at construction, UTF-8 by default.
 */
using System;
using System.Text;

namespace ChannelPointRecorder
{
    class CPRBase64
    {
        private Encoding enc;

        public CPRBase64()
        {
            this.enc = Encoding.UTF8;
        }
        public CPRBase64(string es)
        {
            // If the platform does not recognise the encoding name, UTF-8 is used instead and
            // construction does not fail.
            try {
                this.enc = Encoding.GetEncoding(es);
            }
            catch (Exception) {
                this.enc = Encoding.UTF8;
            }
        }
        public string Encode(string str)
        {
            return Convert.ToBase64String(enc.GetBytes(str));
        }
        public string Decode(string str)
        {
            if (str == "")
            {
                return "";
            }
            return enc.GetString(Convert.FromBase64String(str));
        }
    }
}
