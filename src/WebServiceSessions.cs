/*
 * Keeps one process-wide table of web service sessions keyed by token, shared through the static
 * Instance. A timer sweeps the table every 60 seconds and drops sessions whose timestamp has aged
 * past the limit; AddSession and GetSession refresh a session's timestamp so active ones survive.
 * Every access to the table, including the timer callback, locks the dictionary.
 */
using System;
using System.Timers;
using System.Linq;
using System.Collections.Generic;

namespace Silver.BusinessControllers
{
    /// <summary>
    /// We are a singleton class to the extent that were are maintaining a dictionary of sessions
    /// for which we are only allowed one.
    /// </summary>
    [Serializable]
    public sealed class WebServiceSessions
    {
        public static WebServiceSessions Instance
        {
            get
            {
                return instance;
            }
        }

        private Dictionary<string, SilverWebServiceSessionBase> sessions = new Dictionary<string, SilverWebServiceSessionBase>();
        private Timer timer = null;

        private WebServiceSessions()
        {
            // don't decay till a minute in
            int MAX_AGE_SESSION_IN_MINUTES = -1;
            // With a 60000 ms sweep and a one-minute age limit, an idle session is removed between
            // one and two minutes after its last refresh.
            int MILLISECONDS_TO_SESSION_SWEEP = 60000;

            timer = new Timer(MILLISECONDS_TO_SESSION_SWEEP);
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the sweep takes the
            // same lock as the public methods; keys are copied to an array first because a
            // dictionary cannot change while being enumerated.
            timer.Elapsed += delegate (Object sender, ElapsedEventArgs e)
            {
                lock (sessions)
                {
                    var keys = sessions.Where(kvp => kvp.Value.TimeStamp < DateTime.Now.AddMinutes(MAX_AGE_SESSION_IN_MINUTES)).Select(kvp => kvp.Key).ToArray();
                    foreach (string key in keys)
                    {
                        sessions.Remove(key);
                    }
                }
            };
            timer.AutoReset = true;
            timer.Enabled = true;
        }

        public void AddSession(string token, SilverWebServiceSessionBase session)
        {
            lock (sessions)
            {
                // A duplicate token keeps the stored session and discards the passed one, only
                // refreshing its timestamp.
                if (!sessions.ContainsKey(token))
                    sessions.Add(token, session);
                else
                    sessions[token].ResetTimeStamp();
            }
        }

        public bool ConsumerAlreadyLoggedIn(string consumerToken)
        {
            bool retVal = false;

            lock (sessions)
            {
                // An empty token returns false without scanning the sessions.
                retVal = consumerToken.Length > 0 ? sessions.Any(s => s.Value.ConsumerToken == consumerToken) : false;
            }

            return retVal;
        }

        public SilverWebServiceSessionBase GetSession(string impersonatedUserToken)
        {
            SilverWebServiceSessionBase session = null;

            lock (sessions)
            {
                if (sessions.ContainsKey(impersonatedUserToken))
                {
                    session = sessions[impersonatedUserToken];
                    session.ResetTimeStamp();
                }
            }

            return session;
        }

        static readonly WebServiceSessions instance = new WebServiceSessions();
    }
}
