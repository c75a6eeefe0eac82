/*
 * Logon message used in both directions. BuildMessage frames a request carrying user name,
 * password, Known and Test under a Logon element with Version="1". LoadData reads the reply fields
 * TransmissionTime, ResponseCode and the optional Message. The reply properties have protected
 * setters, so outside callers cannot set them and in the code here only LoadData fills them.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Xml;

namespace ValdeLor.Pegasus;

internal class DataLogon : Data
{
    public DataLogon() => ClearData();

    public string? UserName
    {
        get => m_sUserName;
        set => m_sUserName = value;
    }

    public string? Password
    {
        get => m_sPassword;
        set => m_sPassword = value;
    }

    public string? Known
    {
        get => m_sKnown;
        set => m_sKnown = value;
    }

    public bool Test
    {
        get => m_bTest;
        set => m_bTest = value;
    }

    public DateTime TransmissionTime
    {
        get => m_dtTransmissionTime;
        protected set => m_dtTransmissionTime = value;
    }

    public int ResponseCode
    {
        get => m_nResponseCode;
        protected set => m_nResponseCode = value;
    }

    public string? Message
    {
        get => m_sMessage;
        protected set => m_sMessage = value;
    }

    /// <summary>
    /// Resets every field except m_bTest, which keeps its previous value.
    /// </summary>
    public override void ClearData()
    {
        try
        {
            base.ClearData();

            m_sUserName = null;
            m_sPassword = null;
            m_sKnown = null;
            m_dtTransmissionTime = DateTime.MinValue;
            m_nResponseCode = 0;
            m_sMessage = null;
        }
        catch (Exception)
        {
        }
    }

    public byte[]? BuildMessage()
    {
        byte[]? baRes = null;

        try
        {
            XmlDocument xdMessage = new();

            XmlNode xnSPClient = xdMessage.CreateNode(XmlNodeType.Element, "SPClient", string.Empty);
            xdMessage.AppendChild(xnSPClient);

            XmlNode xnLogon = xdMessage.CreateNode(XmlNodeType.Element, "Logon", string.Empty);

            XmlAttribute xnVersion = xdMessage.CreateAttribute("Version");
            xnVersion.Value = "1";
            xnLogon.Attributes?.Append(xnVersion);

            xnSPClient.AppendChild(xnLogon);

            XmlNode xnData = xdMessage.CreateNode(XmlNodeType.Element, "UserName", string.Empty);
            // Null values become empty elements rather than being omitted, so the request always
            // has all four children.
            xnData.InnerText = UserName ?? string.Empty;
            xnLogon.AppendChild(xnData);

            xnData = xdMessage.CreateNode(XmlNodeType.Element, "Password", string.Empty);
            xnData.InnerText = Password ?? string.Empty;
            xnLogon.AppendChild(xnData);

            xnData = xdMessage.CreateNode(XmlNodeType.Element, "Known", string.Empty);
            xnData.InnerText = Known ?? string.Empty;
            xnLogon.AppendChild(xnData);

            xnData = xdMessage.CreateNode(XmlNodeType.Element, "Test", string.Empty);
            // bool.ToString writes "True" or "False".
            xnData.InnerText = Test.ToString();
            xnLogon.AppendChild(xnData);

            baRes = PackMessage(xdMessage.OuterXml);
        }
        catch (Exception)
        {
        }

        return baRes;
    }

    public bool LoadData(XmlNode? xnLogon, TcpClient tcpSource, IPEndPoint ipepSource)
    {
        bool bRes = true;

        try
        {
            // Clearing first means a reused object carries no reply values from an earlier load.
            ClearData();
            TcpSource = tcpSource;
            EndPoint = ipepSource;

            if ((xnLogon != null) && (xnLogon.Name == "Logon"))
            {
                // Both TransmissionTime and ResponseCode are required. If either is missing or
                // unparsable, the result is false.
                XmlNode? xnData = xnLogon["TransmissionTime"];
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
                xnData = xnLogon["ResponseCode"];
                if (xnData == null)
                {
                    bRes = false;
                }
                else
                {
                    // The "&& bRes" keeps an earlier TransmissionTime failure. With
                    // TransmissionTime "abc" and ResponseCode "0", the result is false, and
                    // ResponseCode is not assigned, so it stays 0.
                    bRes = int.TryParse(xnData.InnerText, out int nRes) && bRes;
                    if (bRes)
                    {
                        ResponseCode = nRes;
                    }
                }
                // Message is optional and never changes the result.
                xnData = xnLogon["Message"];
                if (xnData != null)
                {
                    Message = xnData.InnerText;
                }
            }
        }
        catch (Exception)
        {
            bRes = false;
        }

        DataGood = bRes;

        return bRes;
    }

    /// <summary>
    /// The backing-field initializers match the values ClearData sets, so a new object and a
    /// cleared one start alike.
    /// </summary>
    string? m_sUserName;

    string? m_sPassword;

    string? m_sKnown;

    bool m_bTest;

    DateTime m_dtTransmissionTime = DateTime.MinValue;

    int m_nResponseCode = 0;

    string? m_sMessage;

}
