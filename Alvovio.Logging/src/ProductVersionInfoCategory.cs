/*
 * Log category with the fixed name ProductVersionInfo; setting Name always throws
 * NotImplementedException.
 */
using System;

namespace Alvovio.Logging {
    public class ProductVersionInfoCategory : ILogMessageCategory {
        private const string _name = "ProductVersionInfo";
        public string Name { get { return _name; } set { throw new NotImplementedException("ProductVersionInfoCategory.Name.Set is read-only"); } }
    }
}
