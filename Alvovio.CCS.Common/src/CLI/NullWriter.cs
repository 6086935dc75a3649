using System.Text;
using System.IO;

namespace Alvovio.CCS.Common.CLI
{
    /// <summary>
    /// A writer that writes to null used to eat output that you don't want to see.
    /// </summary>
    public class NullWriter : TextWriter
    {
        public NullWriter()
        { }

        #region implementation of TextWriter members

        public override Encoding Encoding
        {
#pragma warning disable IDE0060
            get { return System.Text.Encoding.Default; }
#pragma warning restore IDE0060
        }

#pragma warning disable IDE0060
        /// <summary>
        /// Only the formatted overloads are overridden; other Write calls go to the base
        /// TextWriter.
        /// </summary>
        public override void Write(string format, params object[] arg)
        {
            return;
        }

        public override void WriteLine(string format, params object[] arg)
        {
            return;
        }
#pragma warning restore IDE0060
        #endregion
    }
}
