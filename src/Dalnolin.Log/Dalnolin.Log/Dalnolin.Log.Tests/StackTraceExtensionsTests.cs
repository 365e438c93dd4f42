/*
 * Checks BriefStack on a stack captured inside a thread-pool task, whose lower frames are task and
 * thread-pool plumbing.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Xunit;

namespace Dalnolin.Log.Tests
{
    public class StackTraceExtensionsTests
    {
        private static StackTrace Capture()
        {
            return new StackTrace();
        }

        [Fact]
        public async Task BriefStackListsFramesWithoutFilteredOnes()
        {
            // Task.Run puts task and thread-pool frames under Capture for BriefStack to filter
            // out.
            var stack = await Task.Run(new Func<StackTrace>(Capture));

            var brief = stack.BriefStack();

            Assert.StartsWith("StackTraceExtensionsTests.Capture\r\n", brief);
            Assert.DoesNotContain("ExecutionContext", brief);
            Assert.DoesNotContain("Task.", brief);
            Assert.DoesNotContain("ThreadPool", brief);
            // The argument 1 keeps only the top frame.
            Assert.Equal("StackTraceExtensionsTests.Capture\r\n", stack.BriefStack(1));
        }
    }
}
