/*
 * A log sink with a severity threshold and selectable fields, plus a setup step that reads an
 * ILogConfiguration and handlers for messages and product version changes.
 */
using System;

namespace Alvovio.Logging
{
    /// <summary>
    /// Same shape as Instance_OnMessage.
    /// </summary>
    public delegate void OnLogWriteHandler(Object sender, ILogMessage ea);

    public interface ILogWriter
    {


        LogMessageLevels Severity
        {
            get;
            set;
        }

        string[] Fields
        {
            get;
            set;
        }

        void SetupLogConfiguration(ILogConfiguration LogConfig);

        void Instance_OnMessage(object sender, ILogMessage ea);

        void Instance_OnProductVersionInfoChange(object sender, string productVersionInfo);
    }


}
