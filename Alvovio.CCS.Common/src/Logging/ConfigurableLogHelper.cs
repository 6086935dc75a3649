/*
 * Turns a set of enabled message types into the logging singleton's filtered-category list for one
 * category's Debug, Details and Summary loggers, and clears those filters on Dispose.
 */
using Scm = Alvovio.Logging;
using Scs = Alvovio.CCS.Common.CSharp;


namespace Alvovio.CCS.Common.Logging
{
    public class ConfigurableLogHelper
        : LogHelper, System.IDisposable
    {
        // Data

        private static object _cs = new object();


        // Types

        [System.Flags]
        public enum MessageType
        {
            /// <summary>
            /// Values can be combined; e.g. Debug | Summary is 5.
            /// </summary>
            Debug    = 1 << 0,
            Details  = 1 << 1,
            Summary  = 1 << 2,
        }


        // Methods

        public
        ConfigurableLogHelper (string logCategory, MessageType enabledMessageTypes)
            : base(logCategory)
        {
            // The static lock is shared by every instance, so updates made through this class
            // never interleave.
            lock(_cs)
            {
                // Clears any earlier setting for these three names first, so only this call's
                // flags decide what is filtered.
                Scm.LogSingleton.Instance.FilteredCategories.Remove(Debug.Category.Name);
                Scm.LogSingleton.Instance.FilteredCategories.Remove(Details.Category.Name);
                Scm.LogSingleton.Instance.FilteredCategories.Remove(Summary.Category.Name);

                // Each type whose flag is not set is added to the filtered list; e.g. Summary
                // alone filters the "_Debug" and "_Details" categories.
                if(!Scs.Enum<MessageType>.IsFlagSet(enabledMessageTypes, MessageType.Debug))
                {
                    Scm.LogSingleton.Instance.FilteredCategories.Add(Debug.Category.Name);
                }
                if(!Scs.Enum<MessageType>.IsFlagSet(enabledMessageTypes, MessageType.Details))
                {
                    Scm.LogSingleton.Instance.FilteredCategories.Add(Details.Category.Name);
                }
                if(!Scs.Enum<MessageType>.IsFlagSet(enabledMessageTypes, MessageType.Summary))
                {
                    Scm.LogSingleton.Instance.FilteredCategories.Add(Summary.Category.Name);
                }
            }
        }

        public void
        Dispose ()
        {
            // Removes all three names, leaving none filtered; two helpers for the same category
            // share these names, so disposing either one clears both.
            lock(_cs)
            {
                Scm.LogSingleton.Instance.FilteredCategories.Remove(Debug.Category.Name);
                Scm.LogSingleton.Instance.FilteredCategories.Remove(Details.Category.Name);
                Scm.LogSingleton.Instance.FilteredCategories.Remove(Summary.Category.Name);
            }
        }
    }//class ConfigurableLogHelper
}//namespace Alvovio.CCS.Common.Logging
