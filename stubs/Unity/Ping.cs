// Stands in for Unity: UnityEngine.Ping, an ICMP echo sent through System.Net.NetworkInformation.Ping.
// time is the round trip in milliseconds once isDone, or -1 when the ping failed.
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// The address may be a host name here, which gets resolved, while Unity's Ping takes only an
    /// IP address in dot notation.
    /// </summary>
    public sealed class Ping
    {
        System.Net.NetworkInformation.Ping m_Ping = new System.Net.NetworkInformation.Ping();
        volatile bool m_Done;
        volatile int m_Time = -1;

        public Ping(string address)
        {
            ip = address;
            System.Net.NetworkInformation.Ping p = m_Ping;
            Task.Run(async () =>
            {
                try
                {
                    System.Net.NetworkInformation.PingReply reply = await p.SendPingAsync(address, 3000);
                    if (reply.Status == System.Net.NetworkInformation.IPStatus.Success) m_Time = (int)reply.RoundtripTime;
                }
                catch (System.Exception)
                {
                    m_Time = -1;
                }
                m_Done = true;
            });
        }

        public string ip { get; }
        public bool isDone { get { return m_Done; } }
        public int time { get { return m_Done ? m_Time : -1; } }

        public void DestroyPing()
        {
            System.Net.NetworkInformation.Ping p = m_Ping;
            m_Ping = null;
            if (p == null) return;
            try { p.SendAsyncCancel(); } catch (System.InvalidOperationException) { }
            p.Dispose();
        }
    }
}
