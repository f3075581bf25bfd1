/*
 * Exercises the process-wide SDK calls: version and build queries, errors raised as SdkException
 * and passed to the logging handler, memory tracking and its printed log, the processing memory
 * limit, and architecture selection. Facts that install a handler or change a global setting put
 * it back in a finally block, so a failing assertion does not leave that state behind for the
 * facts that follow. The assembly attribute below keeps facts from overlapping for the same
 * reason.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GARTARO.ImageSdk;
using Xunit;

// The logging handler is process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GARTARO.ImageSdk.Tests
{
    public class SdkTests
    {
        [Fact]
        public void VersionAndBuildInformationReadBack()
        {
            Assert.True(Sdk.GetVersion() >= new Version(1, 0, 0));
            Assert.InRange(Sdk.GetBuildDate(), new DateTime(2020, 1, 1), DateTime.Now.AddDays(1));
            Assert.StartsWith("g++", Sdk.GetBuildCompiler());
            Assert.NotEmpty(Sdk.GetBuildHash());
        }

        [Fact]
        public void FailingCallThrowsTheStandInsCodeAndMessageAndLogsIt()
        {
            var messages = new List<(Sdk.LogMessageLevel, string)>();
            // The handler records each level and message pair, so the error logged by the failing
            // call can be matched exactly against the exception text.
            Sdk.SetLoggingHandler((level, message) => messages.Add((level, message)));
            try
            {
                var ex = Assert.Throws<SdkException>(() => Sdk.SetSensorProfilesLocation("/no/such/folder"));
                Assert.Equal(4, ex.Code);
                Assert.Contains("/no/such/folder", ex.Message);
                Assert.Contains((Sdk.LogMessageLevel.ERROR, ex.Message), messages);
                // A folder that exists is set before the handler is removed, so facts that run
                // later see a valid location.
                Sdk.SetSensorProfilesLocation(Path.GetTempPath());
            }
            finally
            {
                Sdk.ClearLoggingHandler();
            }
            // Once the handler is cleared, the same failure still throws but adds nothing to the
            // list, which shows the cleared handler is no longer called.
            messages.Clear();
            Assert.Throws<SdkException>(() => Sdk.SetSensorProfilesLocation("/no/such/folder"));
            Assert.Empty(messages);
        }

        [Fact]
        public void MemoryLogReportsTheStandInsBuffersToThePrinterAndFile()
        {
            // Buffers that earlier tests left to finalizers are released first.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            var messages = new List<string>();
            var verbose = new List<string>();
            // figure(k) parses the k-th run of digits in the latest INFO message; the assertions
            // treat index 0 as allocations, 1 as releases and 2 as bytes in use, and require index
            // 3 never to be below index 2.
            Func<int, long> figure = k => long.Parse(System.Text.RegularExpressions.Regex.Matches(messages.Last(), @"\d+")[k].Value);
            Sdk.EnableMemoryTracking(true);
            // INFO messages, which carry the printed memory log, go to messages; every other level
            // goes to verbose, where the per-allocation notes land.
            Sdk.SetLoggingHandler((level, message) => (level == Sdk.LogMessageLevel.INFO ? messages : verbose).Add(message));
            try
            {
                using (var image = new RawImage(SampleRaw.Create()))
                {
                    Sdk.PrintMemoryLog();
                    // The baseline is taken after the raw image is open, so the differences below
                    // count only the conversion's own buffer.
                    long allocations = figure(0), releases = figure(1), inUse = figure(2);
                    using (var bitmap = image.Convert(new ConvertConfig(), useNativeMemory: true))
                    {
                        Sdk.PrintMemoryLog();
                        // 36 by 24 pixels at three bytes each is 2592 bytes, so exactly one
                        // allocation of that size is expected on top of the baseline.
                        Assert.Equal((allocations + 1, inUse + 36 * 24 * 3), (figure(0), figure(2)));
                        Assert.True(figure(3) >= figure(2));
                        Assert.Contains(verbose, m => m.Contains("allocated " + 36 * 24 * 3 + " bytes"));
                    }
                    Sdk.PrintMemoryLog();
                    // Disposing the bitmap adds one release and brings bytes in use back to the
                    // baseline.
                    Assert.Equal((releases + 1, inUse), (figure(1), figure(2)));
                    Assert.Equal("memory: released " + 36 * 24 * 3 + " bytes", verbose.Last());
                    Assert.Contains(verbose, m => m.Contains("new peak"));
                    // While tracking is off, nothing is counted or sent.
                    Sdk.EnableMemoryTracking(false);
                    verbose.Clear();
                    // The bitmap is disposed at once, so both its allocation and its release
                    // happen while tracking is off.
                    image.Convert(new ConvertConfig(), useNativeMemory: true).Dispose();
                    Assert.Empty(verbose);
                    Sdk.EnableMemoryTracking(true);
                    Sdk.PrintMemoryLog();
                    // The counts still equal the tracked pair, so the untracked conversion was not
                    // added afterwards.
                    Assert.Equal((allocations + 1, releases + 1), (figure(0), figure(1)));
                }
            }
            finally
            {
                Sdk.ClearLoggingHandler();
                // Tracking is switched off here so the file print below, and later facts, see it
                // disabled.
                Sdk.EnableMemoryTracking(false);
            }
            string file = Path.GetTempFileName();
            Sdk.PrintMemoryLogToFile(file);
            // The file written while tracking is off mentions that state.
            Assert.Contains("disabled", File.ReadAllText(file));
            File.Delete(file);
        }

        [Fact]
        public void MemoryLimitStopsAConversionThatWouldPassIt()
        {
            using (var image = new RawImage(SampleRaw.Create()))
            {
                // The limit of 1000 is low enough that the conversion below fails with a memory
                // limit message.
                Sdk.SetProcessingMemoryUsage(1000);
                try
                {
                    var ex = Assert.Throws<SdkException>(() => image.Convert(new ConvertConfig()));
                    Assert.Contains("memory limit", ex.Message);
                }
                finally
                {
                    // Zero is restored in finally; the full-width conversion after it shows that
                    // zero lifts the limit.
                    Sdk.SetProcessingMemoryUsage(0);
                }
                Assert.Equal(36, image.Convert(new ConvertConfig()).Width);
            }
        }

        [Fact]
        public void CudaIsReportedMissingAndCannotBeSelected()
        {
            // The fact expects a machine without CUDA: support is reported false with a reason and
            // no devices.
            Assert.False(Sdk.IsCudaSupported(out string reason));
            Assert.NotEmpty(reason);
            Assert.Equal(0, Sdk.GetNumberOfCudaDevice());
            // Selecting CUDA or a CUDA device then throws, while CPU can still be set and read
            // back.
            Assert.Throws<SdkException>(() => Sdk.SetArchitecture(Sdk.Architecture.Cuda));
            Assert.Throws<SdkException>(() => Sdk.SetCudaDevice(0));
            Sdk.SetArchitecture(Sdk.Architecture.Cpu);
            Assert.Equal(Sdk.Architecture.Cpu, Sdk.GetArchitecture());
        }
    }
}
