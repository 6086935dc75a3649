/*
 * Exposes a help topic and raises HelpTopicChanged with HelpTopicEventArgs.
 */
using System;

namespace Alvovio.CCS.Common.Help
{
    public interface IHasHelp
    {
        string HelpTopic { get; }

        event EventHandler<HelpTopicEventArgs> HelpTopicChanged;
    }
}
