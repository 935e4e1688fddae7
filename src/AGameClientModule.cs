/*
 * Base for game client modules that copy server response data into the shared Settings.Model store
 * and raise events from it. OnResponseHandler, which subclasses may override, applies per-place
 * balances first and then forwards the game event. Subclasses call the protected helpers for RTP
 * and language info, jackpots and the logo flag. Balance state for each place lives in keys built
 * from the place number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Protobuf.Collections;
using log4net;
using SolreTec.Common.SystemSrc;
using ZalmeNo;
using ZalmeNo.Internal;
using ZalmeNo.Internal.Proto.QuadaNia;

namespace SolreTec.Common.Internal.Client
{
    public abstract class AGameClientModule
    {
        protected ILog Log = LogManager.GetLogger("GAME");
        
        public virtual void OnResponseHandler(PClientResponse res)
        {
            UpdateBalance(res.Balances);
            UpdateEvents(res.Event);
        }

        /// <summary>
        /// Fires a restart pilot event only when a stored RTP exists, the new one is non-empty and
        /// the two differ, so a first-time or empty value never triggers a restart.
        /// </summary>
        protected virtual void UpdateInfo(string rtp, string valueFormat, string lang)
        {
            GameUtils.UpdateDeviceInfo(rtp);
            var currentRtp = Settings.Model.GetString("RTP", null);
            if (!string.IsNullOrEmpty(currentRtp) && !string.IsNullOrEmpty(rtp) && currentRtp != rtp)
            {
                Settings.Invoke("OnPilotEvent", new PPilotEvent()
                {
                    Restart = new PPilotEventRestart()
                });
            }
            Settings.Model.Set("ValueFormat", valueFormat);
            GameUtils.UpdateLang(lang);
        }

        protected void UpdateJackpot(List<PEventJackpot> jps)
        {
            // Aggregate without a seed throws on an empty sequence, so the summary is built only
            // for at least one jackpot; entries A:10 and B:20 log as OnJackpot:(2)A:10, B:20.
            if (jps.Count > 0)
            {
                Log.Debug($"<color=green>OnJackpot:({jps.Count})</color>" + jps.Select(item => $"{item.JackpotName}:{item.Accumulate}").Aggregate((a, b) => a + ", " + b));
            }
            else
            {
                Log.Debug($"<color=green>OnJackpot EMPTY</color>");
            }
            Settings.Model?.Set("Jackpots", jps);
        }
        /// <summary>
        /// Creates the data with the flag on first use and returns; afterwards it writes and saves
        /// only when the flag changes, so repeating the same value never saves.
        /// </summary>
        protected void UpdateFlags(bool disableLogo)
        {
            if (CalreNex.Instance.CalreNexData == null)
            {
                CalreNex.Instance.CreateData(new CalreNexData(){DisableLogoFlag = disableLogo});
                return;
            }
            if (CalreNex.Instance.CalreNexData.DisableLogoFlag != disableLogo)
            {
                CalreNex.Instance.CalreNexData.DisableLogoFlag = disableLogo;
                CalreNex.Instance.Save();
            }
        }
        protected void UpdateBalance(RepeatedField<PBalance> balances)
        {
            foreach (var balance in balances)
            {
                // Each place has its own try block, so one failing entry is logged and the rest
                // still update.
                try
                {
                    Settings.Model.Set(string.Format("P{0}Currency", balance.Place), balance.Currency);
                    Settings.Model.SilentSet(string.Format("P{0}BalanceReal", balance.Place), balance.Value);
                    var offset = Settings.Model.GetLong(string.Format("P{0}BalanceOffset", balance.Place), 0);
                    var realBalance = balance.Value + offset;
                    // A negative balance plus offset is lifted to zero by growing the offset
                    // unless the place's WinOffsetBlock is set: value 50 with offset -80 gives
                    // -30, the offset becomes -50, OnP{n}WinOffset receives 30 and the shown
                    // balance is 0.
                    if (realBalance < 0 && !Settings.Model.GetBool(string.Format("P{0}WinOffsetBlock", balance.Place), false))
                    {
                        Settings.Model.Set(string.Format("P{0}BalanceOffset", balance.Place), offset - realBalance);
                        Settings.Model.EventManager.Invoke(string.Format("OnP{0}WinOffset", balance.Place), Math.Abs(realBalance));
                    }
                    // The offset is read back because the branch above may have just changed it.
                    Settings.Model.Set(string.Format("P{0}Balance", balance.Place), balance.Value + Settings.Model.GetLong(string.Format("P{0}BalanceOffset", balance.Place), 0));
                }
                catch (Exception e)
                {
                    Log.Error($"Balance Update Error [{e}, {e.StackTrace}] for {balance.ToString()}");
                }
            }
        }

        protected void UpdateEvents(PGameEvent gameEvent)
        {
            if (gameEvent == null)
                return;
            Settings.Invoke("OnGameEvent", gameEvent);
        }
    }
}
