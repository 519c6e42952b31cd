namespace MELVANIA
{
    class Program
    {
        /// <summary>
        /// Entry point does no work; the process exits as soon as it starts.
        /// </summary>
        static void Main(string[] args)
        {
        }
    }
}
