/*
 * Types a non-number, an out-of-range 9 and then 5, and expects both error messages and exit code
 * 0.
 */
using Xunit;

namespace Playground.Tests
{
    public class MenuTests
    {
        [Fact]
        public void RejectsBadAndOutOfRangeInputAndExitsOnFive()
        {
            var (exitCode, output) = ProgramRun.Run("abc\n9\n5\n");

            Assert.Contains("Bad selection", output);
            Assert.Contains("The selection has to be between 1 and 5, please re-enter your selection", output);
            Assert.Equal(0, exitCode);
        }
    }
}
