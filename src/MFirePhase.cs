/*
 * Lists the MFire phases, with MFireIdle as the zero default.
 */
namespace MELVANIA
{
    public enum MFirePhase
    {
        MFireIdle = 0,
        MFire1A = 1,
        MFire2 = 2,
        /// <summary>
        /// MFire1B takes value 3, after MFire2, despite its name.
        /// </summary>
        MFire1B = 3
    }
}
