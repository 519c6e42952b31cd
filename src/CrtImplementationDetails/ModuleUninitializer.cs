using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Threading;

/// <summary>
/// This stack is meant to take advantage of the double listeners for domain unload events,
/// and the ability of the CLR to share a domain neutral assembly amongst application domains
/// </summary>
namespace CrtImplementationDetails
{
    /// <summary>
    /// Handlers are kept in push order, and enumerating the stack yields the most recently added
    /// handler first, so cleanup runs in reverse registration order.
    /// </summary>
    internal class ModuleUninitializer : Stack
    {
        #region fields
        /// <summary>
        /// object used for locking the class: whole method locking is not considered to be okay
        /// </summary>
        private static object @lock;

        /// <summary>
        /// Singleton instance of this class
        /// </summary>
        internal static ModuleUninitializer _ModuleUninitializer;
        #endregion

        [SecuritySafeCritical()]
        internal void AddHandler(EventHandler handler)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                // Taking the lock inside the try with lockTaken ensures the finally releases it
                // only if it was actually acquired, even if an asynchronous exception interrupts
                // entry.
                Monitor.Enter(@lock, ref lockTaken);
                // Preparing the delegate at registration lets it run during unload without needing
                // compilation at that point.
                RuntimeHelpers.PrepareDelegate(handler);
                Push(handler);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }

        #region constructors
        /// <summary>
        /// Class constructor, becomes the static constructor
        /// </summary>
        [SecurityCritical()]
        static ModuleUninitializer()
        {
            // The lock must exist before the instance is created, since the instance can receive
            // unload callbacks that take this lock.
            @lock = new object();
            _ModuleUninitializer = new ModuleUninitializer();
        }

        /// <summary>
        /// Singleton class constructor. This class is
        /// constructed once (the singleton pattern) and
        /// runs the registered handlers when the appdomain
        /// is unloaded or the process exits.
        /// </summary>
        [SecuritySafeCritical()]
        private ModuleUninitializer()
        {
            //set up the event handlers
            EventHandler handler = new EventHandler(this.SingletonDomainUnload);

            AppDomain.CurrentDomain.DomainUnload += handler;
            // The same handler is attached to both events, so every registered handler can run
            // once for each event that fires.
            AppDomain.CurrentDomain.ProcessExit += handler;
        }
        #endregion

        #region methods
        /// <summary>
        /// Invokes all registered handlers
        /// when the domain unloads
        /// </summary>
        [PrePrepareMethod()]
        [SecurityCritical()]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockTaken);
                // Holding the lock while iterating blocks AddHandler from modifying the stack
                // mid-enumeration.
                foreach (EventHandler handler in this)
                {
                    handler(source, arguments);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }
        #endregion
    }
}
