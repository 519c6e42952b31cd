namespace MELVANIA
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Module-level functions the calculations and the database wrapper call
    /// </summary>
    internal static unsafe class Module1
    {
        public static double abs(double x)
        {
            return Math.Abs(x);
        }

        /// <summary>
        /// x to the power n
        /// </summary>
        public static double pow(double x, int n)
        {
            return Math.Pow(x, n);
        }

        /// <summary>
        /// Zeroed native block of the given size
        /// </summary>
        public static void* @new(uint size)
        {
            void* block = (void*) Marshal.AllocHGlobal((int) size);
            new Span<byte>(block, (int) size).Clear();
            return block;
        }

        public static void delete(void* block)
        {
            Marshal.FreeHGlobal((IntPtr) block);
        }

        /// <summary>
        /// Sets up the database object in the block: a zeroed block is a closed database
        /// </summary>
        public static CppSQLite3DB* construct(CppSQLite3DB* db)
        {
            *db = new CppSQLite3DB();
            return db;
        }

        /// <summary>
        /// Closes the database object
        /// </summary>
        public static void close(CppSQLite3DB* db)
        {
            CppSQL.Disconnect();
        }
    }
}
