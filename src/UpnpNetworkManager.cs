/*
 * A networking manager that asks the router, through UPnP, to forward port 7777 for TCP and UDP to
 * this machine's IPv4 address once its server starts. It then logs every mapping the router
 * reports. RemoveUpnp deletes both mappings, and the menu's Disconnect calls it.
 */
using MLAPI;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using UnityEngine;
using NATUPNPLib;
using MLAPI.Transports;
using MLAPI.Logging;

[AddComponentMenu("")]
public class UpnpNetworkManager : NetworkingManager
{
    void Awake()
    {
        OnServerStarted += OnServerInitialized;
    }

    void OnServerInitialized()
    {
        EstablishUpnp();
    }

    public static void EstablishUpnp()
    {
        var upnpnat = new NATUPNPLib.UPnPNATClass();
        // A null collection means no mapping list was obtained, so nothing is mapped.
        if (upnpnat.StaticPortMappingCollection != null)
        {
            upnpnat.StaticPortMappingCollection.Add(7777, "TCP", 7777, GetLocalIPAddress(), true, "Host Social Platform TCP");
            upnpnat.StaticPortMappingCollection.Add(7777, "UDP", 7777, GetLocalIPAddress(), true, "Host Social Platform UDP");
            print("Found upnp mapping");

            foreach (IStaticPortMapping mapping in upnpnat.StaticPortMappingCollection)
            {
                print(string.Format("{0} || {1} || {2} || {3} ||{4}", mapping.ExternalPort, mapping.InternalPort, mapping.ExternalIPAddress, mapping.Protocol, mapping.Description));
            }
        }
    }

    public static void RemoveUpnp()
    {
        var upnpnat = new NATUPNPLib.UPnPNATClass();
        if (upnpnat.StaticPortMappingCollection != null)
        {
            upnpnat.StaticPortMappingCollection.Remove(7777, "TCP");
            upnpnat.StaticPortMappingCollection.Remove(7777, "UDP");
            print("Closed upnp mapping");
        }
    }

    public static string GetLocalIPAddress()
    {
        var host = Dns.GetHostEntry(Dns.GetHostName());
        // Takes the first IPv4 entry in the host's address list; First throws if there is none.
        return host.AddressList.First(f => f.AddressFamily == AddressFamily.InterNetwork).ToString();
    }
}
