namespace MELVANIA
{
    using System;

    /// <summary>
    /// Steady state: the airflow network, fans, temperatures and gases (phases 1A and 1B)
    /// </summary>
    public partial class MFireConfig
    {
        internal bool DoMFire1a()
        {
            throw new NotImplementedException();
        }

        internal void DoMFire1b(MFireEngine engine)
        {
            throw new NotImplementedException();
        }
    }
}
