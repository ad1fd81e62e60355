/*
 * Login carries an email, a password and a keep-email flag, and Token carries a single token
 * string.
 */
using System.Collections.Generic;

namespace IIoTEnablement
{
    public class Login
    {
        public string email { get; set; }
        public bool isKeepEmail { get; set; }
        public string password { get; set; }
    }

    public class Token
    {
        public string token { get; set; }
    }
    #region === Migrations===
    /// <summary>
    /// JSONFirmware pairs a Delay with a FileAccess, whose Url goes with an AccessToken held in
    /// Headers. ConfigImport reuses Headers.
    /// </summary>
    public class Meta {
        public string Image { get; set; }
        public List<object> ChannelChart { get; set; }
    }

    public class Headers
    {
        public string AccessToken { get; set; }
    }

    public class FileAccess
    {
        public string Url { get; set; }
        public Headers Headers { get; set; }
    }

    public class JSONFirmware
    {
        public int Delay { get; set; }
        public FileAccess File { get; set; }
    }
    #endregion ===Migrations===
}
