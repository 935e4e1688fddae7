/*
 * Tests MacAddressChecker against a fresh temporary info folder for each test. log4net events are
 * captured in memory to check whether errors were logged.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Google.Protobuf;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using Xunit;
using YamlDotNet.Serialization;
using ZalmeNo;

namespace SolreTec.Common.Internal.Client.Tests
{
    public class MacAddressCheckerTests
    {
        private readonly MacAddressChecker _checker = new MacAddressChecker();
        private readonly MemoryAppender _log = new MemoryAppender();

        public MacAddressCheckerTests()
        {
            Cfg.PathInfoFolder = Directory.CreateTempSubdirectory().FullName;
            BasicConfigurator.Configure(_log);
        }

        [Fact]
        public void Init_NewFolder_SavesCurrentAdapters()
        {
            // With no saved file, Init writes the current adapters as a YAML list to
            // mac.device_id, and CheckAdapters then matches them.
            _checker.Init();

            using var reader = File.OpenText(Path.Combine(Cfg.PathInfoFolder, "mac.device_id"));
            var saved = new Deserializer().Deserialize<List<MacAddressChecker.NetworkAdapter>>(reader);
            Assert.True(_checker.CheckAdapters());
            Assert.Equal(saved.Select(a => ByteString.CopyFrom(a.MacBytes)), _checker.GetMacAddresses());
        }

        /// <summary>
        /// A valid file holding an adapter that is not on this machine fails the check without
        /// logging. Unparsable YAML also fails the check and logs an error.
        /// </summary>
        [Theory]
        [InlineData("- Mac: 0A0B0C0D0E0F\n", false)]
        [InlineData("- Mac: [0A0B\n", true)]
        public void Init_SavedFileOfAnotherDevice_CheckAdaptersIsFalse(string saved, bool logsError)
        {
            File.WriteAllText(Path.Combine(Cfg.PathInfoFolder, "mac.device_id"), saved);

            _checker.Init();

            Assert.False(_checker.CheckAdapters());
            Assert.Equal(logsError, _log.GetEvents().Any(e => e.Level == Level.Error));
        }
    }
}
