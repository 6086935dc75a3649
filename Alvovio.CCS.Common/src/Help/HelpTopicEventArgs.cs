/*
 * Event arguments carrying the help topic string given at construction, readable through
 * HelpTopic.
 */
using System;

namespace Alvovio.CCS.Common.Help {
    public class HelpTopicEventArgs : EventArgs {
        private string _HelpTopic;
        public HelpTopicEventArgs(string helpTopic) {
            _HelpTopic = helpTopic;
        }

        public string HelpTopic {
            get {
                return _HelpTopic;
            }
        }
    }
}
