namespace MELVANIA
{
    using System;

    /// <summary>
    /// Phase 2: time steps after the events
    /// </summary>
    public partial class MFireConfig
    {
        internal bool DoMFire2(int start_time)
        {
            throw new NotImplementedException();
        }
    }
}
