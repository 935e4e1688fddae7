/*
 * Unity component that, when PingStart is called, runs a ServerPinger for the inspector-selected
 * URL type and logs the chosen server address, which is null when no server answered.
 */
using ZalmeNo;
using ZalmeNo.Base;
using ZalmeNo.Internal;
using ZalmeNo.Utils;
using UnityEngine;

namespace SolreTec.Common.Internal.Client
{
    public class ServerPingTest : MonoBehaviourLight
    {
        [SerializeField] private UrlType _urlType;
        
        public void PingStart()
        {
            ServerPinger serverPinger = new ServerPinger();
            serverPinger.Start(_urlType, GetBestAddressCallback);
        }

        private void GetBestAddressCallback(string address)
        {
            Debug.Log($"Best game server: {address}");
        }
    }
}
