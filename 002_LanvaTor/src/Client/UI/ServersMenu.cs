/*
 * Builds the server browser in three steps. A GET to the configured source URL returns the address
 * of the server list, and a second GET fetches that list as JSON. A coroutine then pings each
 * server and adds its button once the ping answers or times out. The two in-flight requests and
 * the live pings are kept in fields so Cleanup can abort and destroy them on refresh or when the
 * object is destroyed. Selecting a server builds a one-off text panel describing its map, plugins
 * and asset bundles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Object = UnityEngine.Object;
using LanvaTor.Utility;
using LanvaTor.Utility.Networking;
using Proyecto26;
using RestClient = Proyecto26.RestClient;
using UnityEngine;

namespace LanvaTor.Client.UI
{
    public class ServersMenu : ListMenu
    {
        [SerializeField] private ServerInfoPanel serverInfoPanel;
        /// <summary>
        /// Holds the open details panel; while it exists, further calls to ServerInfoPanel do
        /// nothing.
        /// </summary>
        private ServerInfoPanel currentServerInfoPanel;
        [SerializeField] private DirectConnectMenu directConnectMenu;
        /// <summary>
        /// Pings still running; PingServerlist counts them to throttle, and Cleanup destroys any
        /// left over.
        /// </summary>
        private readonly List<Ping> serverPings = new List<Ping>();
        /// <summary>
        /// Non-null only while a request is pending, so Cleanup aborts just those.
        /// </summary>
        private RequestHelper sourceRequest;
        private RequestHelper serverlistRequest;

        /// <summary>
        /// The text lists name, short description, tags, map, plugins and asset bundles; the long
        /// description is passed to the panel as a separate argument.
        /// </summary>
        public void ServerInfoPanel(ServerButtonInfo serverButton)
        {
            if (!currentServerInfoPanel)
            {
                currentServerInfoPanel = Instantiate(serverInfoPanel, transform, false);
                var stringBuilder = new System.Text.StringBuilder();
                stringBuilder.AppendLine(serverButton.serverData.Name);
                stringBuilder.AppendLine(serverButton.serverData.ServerInfo.ShortDescription);
                stringBuilder.AppendLine("Tags:");
                stringBuilder.AppendLine(string.Join(", ", serverButton.serverData.Tags));
                stringBuilder.AppendLine();
                stringBuilder.Append("Map: ").AppendLine(serverButton.serverData.Map.Name);
                stringBuilder.Append("Size: ").Append(serverButton.serverData.Map.Filesize / 1024).AppendLine("KB");
                stringBuilder.Append("Hash: ").AppendLine(serverButton.serverData.Map.Hash);
                stringBuilder.AppendLine();
                stringBuilder.AppendLine("Plugins:");
                foreach (PluginDetails file in serverButton.serverData.ServerInfo.Plugins)
                {
                    stringBuilder.AppendLine(file.Name);
                    stringBuilder.AppendLine(file.Description);
                    stringBuilder.AppendLine();
                }
                stringBuilder.AppendLine("Assets:");
                foreach (FileDetails file in serverButton.serverData.ServerInfo.AssetBundles)
                {
                    stringBuilder.AppendLine(file.Name);
                    stringBuilder.Append("Filesize: ").Append(file.Filesize / 1024).AppendLine("KB");
                    stringBuilder.Append("Hash: ").AppendLine(file.Hash);
                    stringBuilder.AppendLine();
                }
                currentServerInfoPanel.Initialize(stringBuilder.ToString(), serverButton.serverData.ServerInfo.Description);
            }
        }

        /// <summary>
        /// First stage: the trimmed response body is used as the server-list URL. The field is
        /// cleared on success and on error, so Cleanup never aborts a finished request.
        /// </summary>
        public override void FillButtons(params object[] args)
        {
            sourceRequest = new RequestHelper
            {
                Uri = Util.RandomURL(manager.ServerlistSourceURL),
            };
            RestClient.Get(sourceRequest).Then(response =>
            {
                FetchServerlist(response.Text.Trim());
                sourceRequest = null;
            }).Catch(err =>
            {
                Debug.Log("[REST] Error Fetching serverlist: " + err);
                sourceRequest = null;
            });
        }

        /// <summary>
        /// Second stage: fetches the list and hands the raw JSON to the ping coroutine, which runs
        /// on this component so StopAllCoroutines in Cleanup can halt it.
        /// </summary>
        private void FetchServerlist(string serverlistURL)
        {
            serverlistRequest = new RequestHelper
            {
                Uri = Util.RandomURL(serverlistURL),
            };
            RestClient.Get(serverlistRequest).Then(response =>
            {
                StartCoroutine(PingServerlist(response.Text));
                serverlistRequest = null;
            }).Catch(err =>
            {
                Debug.Log("[REST] Error Fetching serverlist: " + err);
                serverlistRequest = null;
            });
        }

        /// <summary>
        /// Aborts pending requests, stops the list and ping coroutines, and destroys every ping
        /// still recorded; pings that already finished were removed and destroyed by PingServer
        /// itself.
        /// </summary>
        private void Cleanup()
        {
            sourceRequest?.Abort();
            serverlistRequest?.Abort();
            StopAllCoroutines();
            foreach (var p in serverPings)
            {
                p?.DestroyPing();
            }
            serverPings.Clear();
        }

        public void RefreshHosts()
        {
            // Stops requests and pings from the earlier fetch before Refill starts a new one.
            Cleanup();
            Refill();
        }

        public void DirectConnectMenu()
        {
            manager.clManager.ShowMenu(directConnectMenu);
        }

        /// <summary>
        /// Pings one server and adds its button whatever the outcome.
        /// </summary>
        private IEnumerator PingServer(ServerButtonInfo serverButton)
        {
            Ping serverPing = new Ping(serverButton.serverData.Ip);
            serverPings.Add(serverPing);
            // 3000 is both the value shown if no reply arrives and the wait limit in milliseconds.
            serverButton.ping = 3000;
            // 3000 * 0.001 gives a 3-second deadline in game time.
            float endTime = Time.time + (serverButton.ping * 0.001f);
            while (Time.time < endTime)
            {
                if (serverPing.isDone)
                {
                    // A negative time means the ping failed, so the button keeps 3000.
                    if (serverPing.time < 0) break;
                    serverButton.ping = serverPing.time;
                    break;
                }
                yield return null;
            }
            // The button is added only now, so servers appear roughly in the order their pings
            // finish rather than in list order; unreachable ones show up after about 3 seconds.
            CreateButton(serverButton);
            serverPings.Remove(serverPing);
            serverPing.DestroyPing();
        }

        protected void OnDestroy()
        {
            Cleanup();
        }

        /// <summary>
        /// A JSON null body yields a null list, and an empty list returns at once; both add no
        /// buttons.
        /// </summary>
        private IEnumerator PingServerlist(string jsonServers)
        {
            List<ServerData> servers = JsonConvert.DeserializeObject<List<ServerData>>(jsonServers);
            if (servers != null)
            {
                if (servers.Count == 0) yield break;

                // One WaitForSeconds instance is reused for every wait.
                var delay = new WaitForSeconds(0.3f);
                foreach (var server in servers)
                {
                    // The check runs once per server: with 4 pings live, the next server waits a
                    // single 0.3 s and then starts anyway, so this slows new pings rather than
                    // capping how many run.
                    if (serverPings.Count > 3)
                    {
                        yield return delay;
                    }
                    var serverButton = new ServerButtonInfo(manager, contentPanel, server);
                    StartCoroutine(PingServer(serverButton));
                }
            }
        }
    }
}
