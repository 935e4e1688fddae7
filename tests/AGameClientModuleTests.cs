/*
 * Tests AGameClientModule through a subclass that re-exposes UpdateInfo, UpdateJackpot and
 * UpdateFlags as public methods. Results are observed through the static Settings.Model, both as
 * stored values and as events recorded by name. Settings.Model and its EventManager are
 * process-wide, so values and subscriptions from one test remain for the next. Each test records
 * only into its own _events dictionary.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;
using ZalmeNo;
using ZalmeNo.Internal.Proto.QuadaNia;

namespace SolreTec.Common.Internal.Client.Tests
{
    public class AGameClientModuleTests
    {
        private readonly TestGameModule _module = new TestGameModule();
        private readonly Dictionary<string, object> _events = new Dictionary<string, object>();

        [Fact]
        public void OnResponseHandler_SetsBalancesAndLiftsNegativeOne()
        {
            // Place 2's balance of -30 is lifted: the module stores 30 as P2BalanceOffset,
            // publishes P2Balance as 0 and fires OnP2WinOffset with 30. Place 1's balance of 100
            // passes through unchanged.
            Record("P1Balance", "P2Balance", "OnP2WinOffset", "OnGameEvent");

            _module.OnResponseHandler(new PClientResponse
            {
                Balances = { Balance(1, 100), Balance(2, -30) },
                Event = new PGameEvent()
            });

            Assert.Equal("EUR", Settings.Model.GetString("P1Currency", null));
            Assert.Equal(100L, _events["P1Balance"]);
            Assert.Equal(30L, Settings.Model.GetLong("P2BalanceOffset", 0));
            Assert.Equal(0L, _events["P2Balance"]);
            Assert.Equal(30L, _events["OnP2WinOffset"]);
            Assert.IsType<PGameEvent>(_events["OnGameEvent"]);
        }

        [Fact]
        public void OnResponseHandler_WinOffsetBlocked_KeepsNegativeBalance()
        {
            Record("OnP3WinOffset");
            // The flag is set silently, so no handler runs. With this flag set, the -5 balance is
            // stored as it is and no offset event fires.
            Settings.Model.SilentSet("P3WinOffsetBlock", true);

            _module.OnResponseHandler(new PClientResponse { Balances = { Balance(3, -5) } });

            Assert.Equal(-5L, Settings.Model.GetLong("P3Balance", 0));
            Assert.False(_events.ContainsKey("OnP3WinOffset"));
        }

        [Fact]
        public void UpdateInfo_RestartsOnlyWhenRtpChanges()
        {
            Record("OnPilotEvent");

            // A first RTP of 95 fires no OnPilotEvent; changing it to 96 fires one that carries a
            // Restart.
            _module.UpdateInfo("95", "0.00", "en");
            Assert.False(_events.ContainsKey("OnPilotEvent"));
            Assert.Equal("0.00", Settings.Model.GetString("ValueFormat", null));
            Assert.Equal("en", Settings.Model.GetString("Lang", null));

            _module.UpdateInfo("96", "0.00", "en");
            Assert.NotNull(Assert.IsType<PPilotEvent>(_events["OnPilotEvent"]).Restart);
        }

        [Fact]
        public void UpdateJackpot_PublishesJackpots()
        {
            Record("Jackpots");
            var jackpots = new List<PEventJackpot> { new PEventJackpot { JackpotName = "Grand", Accumulate = 500 } };

            _module.UpdateJackpot(jackpots);

            Assert.Same(jackpots, _events["Jackpots"]);
        }

        [Fact]
        public void UpdateFlags_SavesChangedFlag()
        {
            // Uses a fresh, empty folder, so the one file present after the first call is the data
            // file that the second call must rewrite.
            Cfg.PathInfoFolder = Directory.CreateTempSubdirectory().FullName;

            _module.UpdateFlags(false);
            var dataFile = Assert.Single(Directory.GetFiles(Cfg.PathInfoFolder));
            _module.UpdateFlags(true);

            Assert.Contains("DisableLogoFlag: true", File.ReadAllText(dataFile));
        }

        private void Record(params string[] names)
        {
            foreach (var name in names)
                Settings.Model.EventManager.Subscribe(name, arg => _events[name] = arg);
        }

        private static PBalance Balance(int place, long value)
        {
            return new PBalance { Place = place, Currency = "EUR", Value = value };
        }

        private class TestGameModule : AGameClientModule
        {
            public new void UpdateInfo(string rtp, string valueFormat, string lang)
            {
                base.UpdateInfo(rtp, valueFormat, lang);
            }

            public new void UpdateJackpot(List<PEventJackpot> jps)
            {
                base.UpdateJackpot(jps);
            }

            public new void UpdateFlags(bool disableLogo)
            {
                base.UpdateFlags(disableLogo);
            }
        }
    }
}
