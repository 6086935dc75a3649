/*
 * Holds the server address and optional credentials for a directory connection. The Server setter
 * turns any non-empty value into name:port, filling in Constants.DefaultAdamPort. The getter turns
 * an empty value into localhost with that port unless PreserveEmptyServerName is set. ServerName
 * and ServerPort split the stored value again. Equals, GetHashCode and ToString all read through
 * the getters, so an empty user name, and a password hidden behind it, count as absent.
 */
using System;
using System.Security.Principal;

namespace Alvovio.CCS.Common.DirectoryServices
{
    public class AdamConnectionInformation
    {
        private String _Server;
        private String _UserName;
        private String _Password;

        /// <summary>
        /// Setting Server parses any port with int.Parse, so a value such as host:abc throws
        /// FormatException here.
        /// </summary>
        public AdamConnectionInformation(String server, String userName, String password)
        {
            Server = server;
            UserName = userName;
            Password = password;
        }

        public AdamConnectionInformation(String server)
        {
            Server = server;
        }

        public AdamConnectionInformation()
        {
            // Stores null, which the getter reports as localhost on the default port.
            Server = null;
        }

        /// <summary>If true, an empty server name is kept empty instead of defaulting to the local machine.
        /// </summary>
        public bool PreserveEmptyServerName { set; get; }

        public String Server
        {
            get
            {
                // PreserveEmptyServerName is read on every get, so setting it after construction
                // still changes what an empty server returns.
                if (string.IsNullOrEmpty(this._Server) && !PreserveEmptyServerName)
                    return String.Format("localhost:{0}", Constants.DefaultAdamPort);

                return _Server;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                    this._Server = null;
                else
                {
                    string serverName;
                    int serverPort;
                    SplitServer(value, out serverName, out serverPort);

                    // Example: dc1 is stored as dc1, a colon and the default port, and dc1:50000
                    // stays as it is.
                    _Server = String.Format("{0}:{1}", serverName, serverPort);
                }
            }
        }

        private void SplitServer(String server, out String serverName, out int serverPort)
        {
            // At most two parts are taken and empty ones are dropped. So a:b:c gives name a and
            // tries to parse b:c as the port, and a bare colon gives localhost.
            String[] split = server.Split(":".ToCharArray(), 2, StringSplitOptions.RemoveEmptyEntries);
            if (split.GetLength(0) == 2)
            {
                serverName = split[0];
                serverPort = int.Parse(split[1]);
            }
            else if (split.GetLength(0) == 1)
            {
                // unable to totally tell if this is just the server serverName, or an IP (ipv4 / ipv6) address
                // so assume default port
                serverName = split[0];
                serverPort = Constants.DefaultAdamPort;
            }
            else
            {
                serverName = "localhost";
                serverPort = Constants.DefaultAdamPort;
            }
        }

        public String ServerName
        {
            get
            {
                // Null only when no server is stored and PreserveEmptyServerName is true; in every
                // other case Server is name:port.
                if (String.IsNullOrEmpty(this.Server))
                {
                    return null;
                }
                string serverName;
                int serverPort;
                SplitServer(this.Server, out serverName, out serverPort);
                return serverName;
            }
        }

        public int ServerPort
        {
            get
            {
                if (String.IsNullOrEmpty(this.Server))
                {
                    return Constants.DefaultAdamPort;
                }
                string serverName;
                int serverPort;
                SplitServer(this.Server, out serverName, out serverPort);
                return serverPort;
            }
        }

        public String UserName
        {
            get
            {
                // An empty name is reported as null, so Equals treats an empty user name and a
                // missing one alike.
                if (String.IsNullOrEmpty(this._UserName))
                {
                    return null;
                }
                return this._UserName;
            }
            set
            {
                this._UserName = value;
            }
        }

        public String Password
        {
            get
            {
                // The password is hidden while there is no user name, so Equals and GetHashCode
                // ignore it in that case.
                if (String.IsNullOrEmpty(this.UserName))
                {
                    return null;
                }
                return this._Password;
            }
            set
            {
                this._Password = value;
            }
        }

        public override bool Equals(object obj)
        {
            AdamConnectionInformation ci = obj as AdamConnectionInformation;
            if (ci == null) return false;
            return (Object.Equals(this.Server, ci.Server) && Object.Equals(this.UserName, ci.UserName) && Object.Equals(this.Password, ci.Password));
        }

        public override int GetHashCode()
        {
            return (String.Format("{0}.{1}.{2}", String.IsNullOrEmpty(this.Server) ? "[default]" : this.Server,
                this.UserName, this.Password).GetHashCode());
        }

        public override string ToString()
        {
            // Gives two backslashes, the server, then "as" and the user. With no user set it uses
            // the current Windows account followed by (current user), and an empty server shows as
            // [default].
            return string.Format("\\\\{1} as {0}",
                String.IsNullOrEmpty(this.UserName) ? WindowsIdentity.GetCurrent().Name + " (current user)" : this.UserName,
                String.IsNullOrEmpty(this.Server) ? "[default]" : this.Server);
        }
    }
}
