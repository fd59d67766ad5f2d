/*
 * Lets nested wrappers on one thread share a single WebEntities context through reference
 * counting. Each constructor creates the context if none exists and increments the counter. Each
 * Dispose decrements it and disposes and clears the context at zero. For example: outer wrapper
 * count 1, inner count 2, inner disposed count 1, outer disposed count 0. At that point the
 * context is disposed, and the next wrapper builds a new one.
 */
using System;
using CommonServersLib;

namespace ServerLogic.Models
{
    public class WebEntityWrapper : IDisposable
    {
        /// <summary>
        /// Thread-static, so every thread has its own context and counter.
        /// </summary>
        [ThreadStatic]
        private static WebEntities m_entityContext = new WebEntities(ConfigurationManager.Instance.LoadConfiguration());

        [ThreadStatic]
        private static int m_instanceCounter = 0;

        private static object m_Locker = new object(); 

        public WebEntityWrapper()
        {
            if (m_Locker == null)
            {
                m_Locker = new object();
            }
            try
            {
                lock (m_Locker)
                {
                    if (m_entityContext == null)
                    {
                        // Configuration is loaded first when no connection string is available
                        // yet.
                        if (ConfigurationManager.Instance.EntityConnectionString == "")
                        {
                            ConfigurationManager.Instance.LoadConfiguration();
                        }
                        m_entityContext = new WebEntities(ConfigurationManager.Instance.EntityConnectionString);
                        // A newly created context has no users yet, so counting restarts from
                        // zero.
                        m_instanceCounter = 0;
                    }
                    m_instanceCounter++;
                }
            }
            catch (Exception ex)
            {
                // A failure is logged and passed on, so no wrapper with a null Context is handed
                // out; the counter is left unchanged.
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                throw;
            }
        }

        public void Dispose()
        {
            lock (m_Locker)
            {
                // Each Dispose balances one constructor call, and the context is released only
                // when the last wrapper on the thread is disposed.
                m_instanceCounter--;
                if (m_instanceCounter == 0 && m_entityContext != null)
                {
                    m_entityContext.Dispose();
                    m_entityContext = null;
                }
            }
        }

        /// <summary>
        /// Returns the shared thread context. It is disposed through the counter, so callers should
        /// not dispose it themselves.
        /// </summary>
        public WebEntities Context
        {
            get { return m_entityContext; }
        }
    }
}
