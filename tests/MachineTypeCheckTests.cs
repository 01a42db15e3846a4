using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Lorvevo.Free.Tests
{
    public class MachineTypeCheckTests
    {
        // Starts the built program as its users do and returns its exit code and output.
        private static (int Code, string Output) Run(params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "MachineTypeCheck.dll"));
            foreach (string arg in args)
                start.ArgumentList.Add(arg);
            using Process process = Process.Start(start);
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output.Replace("\r\n", "\n"));
        }

        [Theory]
        [InlineData("630327708")]
        [InlineData("630327711")]
        public void HelpSwitchPrintsHelpAndExitsZero(string helpSwitch)
        {
            var (code, output) = Run(helpSwitch);
            Assert.Equal(0, code);
            Assert.Equal("630327709\n\n630327710\n630327705\n630327704\n630327707\n630327706\n630327701\n", output);
        }
    }
}
