/*
 * Heartbeat message. BuildMessage produces a framed SPClient/Heartbeat element carrying the
 * current local time, and LoadData reads a received heartbeat's TransmissionTime and records its
 * source connection.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Xml;

namespace ValdeLor.Pegasus;

public class DataHeartbeat : Data
{
    /// <summary>
    /// Data's constructor already reaches this override through the virtual call, so this reset
    /// runs a second time.
    /// </summary>
    public DataHeartbeat() => ClearData();

    public DateTime TransmissionTime
    { get; set; } = DateTime.MinValue;

    public override void ClearData()
    {
        try
        {
            base.ClearData();

            TransmissionTime = DateTime.MinValue;
        }
        catch (Exception)
        {
        }
    }

    public static byte[]? BuildMessage()
    {
        byte[]? baRes = null;

        try
        {
            XmlDocument xdMessage = new();

            XmlNode xnSPClient = xdMessage.CreateNode(XmlNodeType.Element, "SPClient", string.Empty);
            xdMessage.AppendChild(xnSPClient);

            XmlNode xnHeartbeat = xdMessage.CreateNode(XmlNodeType.Element, "Heartbeat", string.Empty);
            xnSPClient.AppendChild(xnHeartbeat);

            XmlNode xnData = xdMessage.CreateNode(XmlNodeType.Element, "TransmissionTime", string.Empty);
            // The "O" round-trip format keeps the offset and fractional seconds, so
            // DateTime.TryParse can read the value back.
            xnData.InnerText = DateTime.Now.ToString("O");
            xnHeartbeat.AppendChild(xnData);

            baRes = PackMessage(xdMessage.OuterXml);
        }
        catch (Exception)
        {
        }

        return baRes;
    }

    public bool LoadData(XmlNode? xnHeartbeat, TcpClient tcpSource, IPEndPoint ipepSource)
    {
        bool bRes = true;

        try
        {
            ClearData();
            TcpSource = tcpSource;
            EndPoint = ipepSource;

            if ((xnHeartbeat != null) && (xnHeartbeat.Name == "Heartbeat"))
            {
                XmlNode? xnData = xnHeartbeat["TransmissionTime"];
                // A missing or unparsable TransmissionTime makes the result false and leaves
                // TransmissionTime at MinValue.
                if (xnData == null)
                {
                    bRes = false;
                }
                else
                {
                    bRes = DateTime.TryParse(xnData.InnerText, out DateTime dtRes);
                    if (bRes)
                    {
                        TransmissionTime = dtRes;
                    }
                }
            }
        }
        catch (Exception)
        {
            bRes = false;
        }

        // DataGood mirrors the return value, including false after an exception, so
        // Data.LoadData's caller can filter on it.
        DataGood = bRes;

        return bRes;
    }

}
