/*
 * Connects Prism logging to App Center: TrackEvent forwards the event name and properties to App
 * Center Analytics, Report hands exceptions to the base AppCenterLogger, and Log has an empty
 * body, so messages passed to it produce no output.
 */
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Prism;
using Prism.Logging;
using Prism.Logging.AppCenter;
using Eldavo.RalveNix.Core.Seguranca;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Eldavo.RalveNix.Core.Infraestrutura
{
    public class EldavoAppCenterLogger : AppCenterLogger
    {
        public EldavoAppCenterLogger()
        {
        }

        public override void Log(string message, IDictionary<string, string> properties)
        {
        }

        public override void TrackEvent(string name, IDictionary<string, string> properties)
        {
            Analytics.TrackEvent(name, properties);
        }

        /// <summary>
        /// Writes the message, then one indented "key: value" line per property, to
        /// System.Diagnostics.Trace; a null dictionary prints only the message.
        /// </summary>
        private void DebugLog(string message, IDictionary<string, string> properties)
        {
            System.Diagnostics.Trace.WriteLine(message);
            if (properties != null)
            {
                var props = properties ?? new Dictionary<string, string>();
                foreach (var prop in props)
                {
                    System.Diagnostics.Trace.WriteLine($" {prop.Key}: {prop.Value}");
                }
            }
        }

        public override void Report(Exception ex, IDictionary<string, string> properties)
        {
            base.Report(ex, properties);
        }
    }
}
