namespace MELVANIA.Tests
{
    using System.IO;
    using Xunit;

    public class ProgramTests
    {
        private static int Run(params string[] args)
        {
            return (int) typeof(MFireEngine).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }

        [Fact]
        public void MissingConfigurationEndsWithNonZeroExit()
        {
            Assert.NotEqual(0, Run(Path.Combine(Path.GetTempPath(), "no-such-mine.txt")));
        }
    }
}
