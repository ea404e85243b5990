// Stand-in for Syromex.DrFone.Common.GATracker (the product's analytics client): instead of sending events
// it appends each one as a line "category<TAB>action<TAB>label" to ga_events.log in the data folder given to Init.
// Instance is never null; before Init (or when Init disables tracking) events are only traced.
using System;
using System.Diagnostics;
using System.IO;

namespace Syromex.DrFone.Common.GATracker
{
    public class GATracker
    {
        private static readonly GATracker instance = new GATracker();
        private string eventFile;

        public static GATracker Instance
        {
            get { return instance; }
        }

        public static void Init(string trackingId, string clientId, string appName, string appVersion, string language, int pid, string dataDir, string company, bool enabled)
        {
            lock (instance)
            {
                instance.eventFile = enabled ? Path.Combine(dataDir, "ga_events.log") : null;
            }
        }

        public void TrackEvent(string category, string action, string label)
        {
            string line = category + "\t" + action + "\t" + label;
            lock (this)
            {
                if (eventFile == null)
                {
                    Trace.WriteLine("<GATracker> not tracked: " + line);
                    return;
                }
                File.AppendAllText(eventFile, line + Environment.NewLine);
            }
        }
    }
}
