using System.IO;
using System.Net;

namespace ObdeNix.Common.Controllers
{
    /// <summary>
    /// One shared FTP client for the process: the host sets the address and credentials on Instance
    /// once, and every download uses them.
    /// </summary>
    public class FTPController
    {
        private static FTPController _instance;

        /// <summary>
        /// FTP server address, set by the host
        /// </summary>
        public string ServerAddress { get; set; } = "ftp://localhost";

        /// <summary>
        /// FTP user name
        /// </summary>
        public string UserName { get; set; } = "anonymous";

        /// <summary>
        /// FTP password
        /// </summary>
        public string Password { get; set; } = "";

        /// <summary>
        /// Download a file from the FTP server
        /// </summary>
        /// <param name="path"></param>
        /// <returns>file bytes, null when it can't be had</returns>
        public byte[] DownloadFileFTP(string path)
        {
            try
            {
                var request = (FtpWebRequest)WebRequest.Create(ServerAddress.TrimEnd('/') + "/" + path.TrimStart('/'));
                request.Method = WebRequestMethods.Ftp.DownloadFile;
                request.Credentials = new NetworkCredential(UserName, Password);
                using (var response = request.GetResponse())
                using (var stream = response.GetResponseStream())
                using (var ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    return ms.ToArray();
                }
            }
            catch
            {
                // Every failure, from a bad address to a missing file, comes back as null, and
                // callers treat null as "no image".
                return null;
            }
        }

        public static FTPController Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new FTPController();
                }
                return _instance;
            }
        }
    }
}
