// Stand-in of the UPnP router (NATUPNPLib): a device, so its port mappings are one table kept in this program.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace NATUPNPLib
{
    public class IStaticPortMapping
    {
        public int ExternalPort, InternalPort;
        public string ExternalIPAddress = "", Protocol, Description;
    }

    public class StaticPortMappingCollection : IEnumerable
    {
        List<IStaticPortMapping> mappings = new List<IStaticPortMapping>();

        /// <summary>
        /// internalClient and enabled are dropped; the real collection keeps them with each
        /// mapping.
        /// </summary>
        public void Add(int externalPort, string protocol, int internalPort, string internalClient, bool enabled, string description)
        {
            Remove(externalPort, protocol);
            mappings.Add(new IStaticPortMapping { ExternalPort = externalPort, Protocol = protocol, InternalPort = internalPort, Description = description });
        }

        public void Remove(int externalPort, string protocol) => mappings.RemoveAll(m => m.ExternalPort == externalPort && m.Protocol == protocol);
        public IEnumerator GetEnumerator() => mappings.ToList().GetEnumerator();
    }

    public class UPnPNATClass
    {
        /// <summary>
        /// One table per process, not one on a router.
        /// </summary>
        static StaticPortMappingCollection router = new StaticPortMappingCollection();
        public StaticPortMappingCollection StaticPortMappingCollection => router;
    }
}
