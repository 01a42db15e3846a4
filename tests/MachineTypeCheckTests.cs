/*
 * Runs the built MachineTypeCheck program as a child dotnet process, with WMI rows written to a
 * temporary file and a product type passed through environment settings, then checks its exit code
 * and standard output. The exit code, from 0 to 4, also indexes ResultLines, which gives the last
 * line the program must print. The theories cover the help switches, pairings of BIOS rows with
 * product types, matching of BIOS property values, and the order of setting rows.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Lorvevo.Free.Tests
{
    public class MachineTypeCheckTests
    {
        /// <summary>
        /// The trailing '|' lets callers append properties as the third field onward; with nothing
        /// appended, the empty third field has no '=' and is skipped, so the BIOS instance has no
        /// properties.
        /// </summary>
        private const string Bios = @"root\cimv2|SELECT Vendor, Version FROM Win32_BIOS|";
        /// <summary>
        /// The value after the last '=' is left open so that callers append it, for example "2",
        /// giving the field "630327682=2".
        /// </summary>
        private const string Setting = "630327681|630327680|630327682=";
        private const string VirtualBios = Bios + "Vendor=630327687";
        private static readonly string[] ResultLines = { "630327699", "630327697", "630327696", "630327702", "630327703" };

        // Starts the built program as its users do, with the stand-ins' settings pointing at the given
        // WMI rows and product type, and returns its exit code and output.
        private static (int Code, string Output) Run(string rows, string productType, params string[] args)
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, rows);
                var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
                start.Environment["STUB_WMI_FILE"] = file;
                start.Environment["STUB_PRODUCT_TYPE"] = productType;
                start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "MachineTypeCheck.dll"));
                foreach (string arg in args)
                    start.ArgumentList.Add(arg);
                using Process process = Process.Start(start);
                // Reading all output before WaitForExit keeps the child from blocking on a full
                // output pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Line endings are normalised so that the expected strings, written with "\n",
                // match on every platform.
                return (process.ExitCode, output.Replace("\r\n", "\n"));
            }
            finally
            {
                File.Delete(file);
            }
        }

        private static void AssertMachineType(int expected, string rows, string productType = "1")
        {
            var (code, output) = Run(rows, productType);
            Assert.Equal(expected, code);
            // For example, expected 4 requires the third line to be "630327703".
            Assert.Equal("630327709\n630327700\n" + ResultLines[expected] + "\n", output);
        }

        [Theory]
        [InlineData("630327708")]
        [InlineData("630327711")]
        public void HelpSwitchPrintsHelpAndExitsZero(string helpSwitch)
        {
            // The WMI rows and product type here yield 4 in ExitCodeTellsTheMachineType, yet the
            // run must still exit 0 and print only the help text.
            var (code, output) = Run(VirtualBios + "\n" + Setting + "2", "3", helpSwitch);
            Assert.Equal(0, code);
            Assert.Equal("630327709\n\n630327710\n630327705\n630327704\n630327707\n630327706\n630327701\n", output);
        }

        [Theory]
        [InlineData(0, "", "1")]
        [InlineData(1, VirtualBios, "1")]
        [InlineData(2, "", "3")]
        [InlineData(3, VirtualBios, "3")]
        [InlineData(4, VirtualBios + "\n" + Setting + "2", "3")]
        public void ExitCodeTellsTheMachineType(int expected, string rows, string productType)
        {
            // Product type "1" gives 0 without BIOS tags and 1 with them, while "3" gives 2 and 3;
            // adding the setting row with value 2 to the tagged BIOS row under "3" gives 4.
            AssertMachineType(expected, rows, productType);
        }

        [Theory]
        [InlineData(1, "Vendor=630327689|Version=630327688")]
        [InlineData(1, "Vendor=630327691|Version=630327690")]
        [InlineData(1, "Vendor=a630327685b|Version=c630327684d")]
        [InlineData(1, "Vendor=a630327687b")]
        [InlineData(1, "Vendor=a630327686b")]
        [InlineData(0, "Vendor=630327689|Version=630327690")]
        [InlineData(0, "Vendor=|Version=")]
        public void BiosTagsTellAVirtualMachine(int expected, string properties)
        {
            // Each case runs with the default product type "1"; tag values still count when
            // surrounded by other text, as in "a630327687b", while empty values give 0.
            AssertMachineType(expected, Bios + properties);
        }

        [Theory]
        [InlineData(4, Setting + "1\n" + Setting + "2")]
        [InlineData(0, Setting + "1\n" + Setting + "0")]
        public void FirstWmiSettingRowAtTheThresholdWins(int expected, string rows)
        {
            // With the values 1 then 2 the result is 4, but with 1 then 0 it is 0, so the row with
            // value 1 does not by itself fix the result.
            AssertMachineType(expected, rows);
        }
    }
}
