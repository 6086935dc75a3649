namespace Alvovio.CCS.Common.Uri
{
    /// <summary>
    /// URI string helpers.
    /// </summary>
    public static class UriHelper
    {
        /// <summary>
        /// Removes the scheme and its "//" from a URI such as a code base ("file:///C:/a.dll" gives
        /// "/C:/a.dll"); a string with no scheme comes back unchanged.
        /// </summary>
        public static string RemoveUriPrefix(string uri)
        {
            int index = uri.IndexOf("://", System.StringComparison.Ordinal);
            return (index < 0) ? uri : uri.Substring(index + 3);
        }
    }
}
