/*
 * Default ADAM LDAP ports, plain and SSL, and the distinguished name of the infrastructure
 * container.
 */
namespace Alvovio.CCS.Common.DirectoryServices
{
    public static class Constants
    {
        public const int DefaultAdamPort = 3890;
        public const int DefaultAdamSSLPort = 6360;
        public const string LDAPInfrastructureContainer = "OU=Infrastructure,O=Alvovio";
    }
}
