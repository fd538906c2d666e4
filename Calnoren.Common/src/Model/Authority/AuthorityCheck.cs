/*
 * Keeps a process-wide licence flag, IsAuthorityOK, which a timer refreshes immediately and then
 * every 60 seconds. Each check first looks at whether checking is enabled in app settings. When
 * checking is off, the check just sets the flag true. Otherwise it tries a SuperDog hardware key
 * login. If that fails, it sends a UDP request to a configured authority server and accepts only
 * one exact reply text. The static constructor creates the timer, reads both app settings and
 * builds the UDP client and endpoint.
 */
using System;
using System.Text;
using System.Threading;
using SuperDog;
using System.Net;
using System.Net.Sockets;
using System.Configuration;

namespace Calnoren.Common.Model.Authority
{
    public static class AuthorityCheck
    {
        /// <summary>
        /// Starts true, so callers see the process as authorised until a check overwrites the flag.
        /// </summary>
        public static bool IsAuthorityOK { get; set; } = true;
        private static bool _isCheckAuthorityNecessary = false;
        public static System.Threading.Timer AuthorityCheckTimer = null;
        public static UdpClient RemoteCheckClient = null;
        private static byte[] CHECKBUFFER = null;
        private static IPEndPoint AuthorityServer = null;
        static AuthorityCheck()
        {
            _isCheckAuthorityNecessary = false;
            //初始化定时器
            AuthorityCheckTimer = new System.Threading.Timer(OnAuthorityCheck, null, 0, 60000);
            CHECKBUFFER = Encoding.UTF8.GetBytes("AuthorityCheck");
            // A missing setting is treated as "true", so checking stays on unless the config turns
            // it off; an unparsable value such as "yes" also turns checking on.
            string val = ConfigurationManager.AppSettings["AuthorityCheck"];
            if (bool.TryParse(val ?? "true",out bool checked1))
            {
                _isCheckAuthorityNecessary = checked1;
            }
            else
            {
                _isCheckAuthorityNecessary = true;
            }

            // Expected as ip:port. With "ip:5000" the port becomes 5000; with no port, or a
            // non-numeric one, the port stays 11001.
            string RemoteServerWithPort = ConfigurationManager.AppSettings["AuthorityServer"];
            if(!string.IsNullOrWhiteSpace(RemoteServerWithPort))
            {
                RemoteCheckClient = new UdpClient();
                RemoteCheckClient.EnableBroadcast = true;
                // Receive waits at most one second, so a silent server makes Receive throw instead
                // of blocking the timer thread indefinitely.
                RemoteCheckClient.Client.ReceiveTimeout = 1000;

                var tokens = RemoteServerWithPort.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                var serverIp = tokens[0];
                var port = 11001;
                if(tokens.Length>1 && int.TryParse(tokens[1],out var customPort))
                {
                    port = customPort;
                }
                // If the host part is not a literal IP address, AuthorityServer stays null and the
                // remote fallback is skipped, even though the client was created.
                if(IPAddress.TryParse(serverIp,out var destIp))
                {
                    AuthorityServer = new IPEndPoint(destIp,port);
                }
            }
        }

        private static void OnAuthorityCheck(object state)
        {
            AuthorityCheckOperation();
        }

        public static bool AuthorityCheckOperation()
        {
            // When checking is disabled, the flag is forced true and neither the key nor the
            // network is consulted.
            if (!_isCheckAuthorityNecessary)
            {
                IsAuthorityOK = true;
                return IsAuthorityOK;
            }
            // Logs in to feature 1 of the hardware key; the Dog is disposed straight away, so only
            // the returned login status is kept.
            DogFeature dogFeature = new DogFeature(1);

            DogStatus ret = DogStatus.StdOK;
            using (Dog dog = new Dog(dogFeature))
            {
                string vendorCode = "YOUR_VENDOR_CODE";
                string scope = "<dogscope />";
                ret = dog.Login(vendorCode, scope);
            }

            if (ret == DogStatus.StdOK)
            {
                IsAuthorityOK = true;
                return IsAuthorityOK;
            }
            else
            {
                
                // Cleared before the remote attempt, so any failure there, including a receive
                // timeout, leaves the result false.
                IsAuthorityOK = false;
                if(RemoteCheckClient != null && AuthorityServer != null)
                {
                    //发起远程身份验证
                    try
                    {
                        RemoteCheckClient.Send(CHECKBUFFER,CHECKBUFFER.Length,AuthorityServer);
                        IPEndPoint remoteIp = null;
                        var recBytes = RemoteCheckClient.Receive(ref remoteIp);
                        // Only the exact UTF-8 reply "AuthorityOK" grants access; any other text
                        // sets the flag false.
                        var msg = Encoding.UTF8.GetString(recBytes);
                        //对于验证
                        IsAuthorityOK = msg == "AuthorityOK";
                    }
                    catch(Exception ex)
                    {
                        // The exception is only written to the console, and the flag stays false.
                        Console.WriteLine("远程权限检测失败," + ex.Message);
                    }
                }
                    
            }

            return IsAuthorityOK;
        }
    }
}
