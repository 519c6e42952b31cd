/*
 * Base type for the airway and setting events, holding an event type code, a periodic flag, a
 * recurring interval and TS. The constructor starts each event as non-periodic. Dispose runs an
 * empty managed-resource hook and suppresses finalization.
 */
using System;

namespace MELVANIA.Events
{    
    public class SimulationEvent : IDisposable
    {
        public SimulationEvent()
        {
            Periodic = false;
        }

        public int EventType;
        public bool Periodic;
        public double RecurringInterval;
        public double TS;

        #region Dispose pattern

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeManagedResources();
            }
        }

        private void DisposeManagedResources()
        {
           
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);

        }

        #endregion
    }
}
