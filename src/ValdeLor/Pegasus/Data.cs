/*
 * Base type for the messages exchanged with the server. It records where a received message came
 * from, picks the concrete message type from a parsed SPClient element, and frames outgoing XML as
 * marker, size, payload and CRC-32, with every integer in network byte order. Derived classes fill
 * their own fields and set DataGood.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;

namespace ValdeLor.Pegasus;

public class Data
{
    public const Int32 XmlStartMarker = 0x71BDBC01;
    /// <summary>
    /// The same marker value in network byte order, as it appears at the front of every frame.
    /// </summary>
    public static readonly byte[] XmlStartMarkerBA = { 0x71, 0xBD, 0xBC, 0x01 };

    public Data() => ClearData();

    internal bool DataGood
    { get; set; }

    internal TcpClient? TcpSource
    { get; set; }

    internal IPEndPoint? EndPoint
    { get; set; }

    /// <summary>
    /// Virtual and called from the constructor, so a derived override runs before the derived
    /// constructor's own body.
    /// </summary>
    public virtual void ClearData()
    {
        try
        {
            DataGood = false;
            TcpSource = null;
            EndPoint = null;
        }
        catch (Exception exception)
        {
        }
    }

    public static Data? LoadData(XmlNode? xnSPClient, TcpClient tcpSource, IPEndPoint ipepSource)
    {
        Data? dRes = null;

        try
        {
            // Every child named Heartbeat or Logon is loaded, and a later child that loads
            // successfully replaces an earlier one. The last good one is returned, and null if
            // none loads or the node is not a non-empty SPClient element.
            if ((xnSPClient != null) && (xnSPClient.Name == "SPClient") && (xnSPClient.HasChildNodes))
            {
                // Check nodes
                foreach (XmlNode xnNode in xnSPClient.ChildNodes)
                {
                    if (xnNode.Name == "Heartbeat")
                    {
                        DataHeartbeat ddMessage = new();
                        if (ddMessage.LoadData(xnNode, tcpSource, ipepSource))
                        {
                            dRes = ddMessage;
                        }
                    }
                    else if (xnNode.Name == "Logon")
                    {
                        DataLogon ddMessage = new();
                        if (ddMessage.LoadData(xnNode, tcpSource, ipepSource))
                        {
                            dRes = ddMessage;
                        }
                    }
                }//foreach
            }
        }
        catch (Exception exception)
        {
            dRes = null;
        }

        return dRes;
    }

    protected static byte[]? PackMessage(string sMessage)
    {
        byte[]? baRes = null;

        try
        {
            // An empty or whitespace message yields null rather than a frame.
            if (!string.IsNullOrWhiteSpace(sMessage))
            {
                // Marker, size and CRC are each converted to big-endian before GetBytes, so the
                // frame bytes are the same on any host byte order.
                byte[] markerBA = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(XmlStartMarker));
                byte[] sizeBA = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(sMessage.Length + 12));
                byte[] sMessageBA = Utils.ToByteArray(sMessage);

                List<byte> lbMessage = new(markerBA);
                lbMessage.AddRange(sizeBA);
                lbMessage.AddRange(sMessageBA);

                // The CRC covers marker, size and payload, and is appended last as four bytes.
                uint crc = s_crc32.Get(lbMessage);
                byte[] crcBA = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)crc));
                lbMessage.AddRange(crcBA);

                baRes = lbMessage.ToArray();
            }
        }
        catch (Exception)
        {
            baRes = null;
        }

        return baRes;
    }

    readonly static Crc32 s_crc32 = new();

}
