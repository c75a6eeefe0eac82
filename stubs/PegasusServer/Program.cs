// Stands in for the "Pegasus" tracking server: listens on 127.0.0.1, checks each Logon against a users file ("username password known" a line) and answers Heartbeats.
using System.Buffers.Binary;
using System.IO.Hashing;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;

const int c_nStartMarker = 0x71BDBC01;

string[][] aasUsers = File.ReadAllLines(args[0]).Select(s => s.Split(' ', StringSplitOptions.RemoveEmptyEntries)).Where(a => a.Length == 3).ToArray();
int nPort = args.Length > 1 ? int.Parse(args[1]) : 5014;
TcpListener tlListener = new(IPAddress.Loopback, nPort);
tlListener.Start();
Console.WriteLine($"listening on 127.0.0.1:{nPort}");
while (true)
{
    TcpClient tcClient = await tlListener.AcceptTcpClientAsync();
    _ = Task.Run(() => Serve(tcClient));
}

async Task Serve(TcpClient tcClient)
{
    string sPeer = tcClient.Client.RemoteEndPoint?.ToString() ?? "?";
    Console.WriteLine($"{sPeer} connected");
    try
    {
        using NetworkStream nsStream = tcClient.GetStream();
        List<byte> lbReceived = [];
        byte[] baChunk = new byte[8192];
        int nRead;
        while ((nRead = await nsStream.ReadAsync(baChunk)) > 0)
        {
            lbReceived.AddRange(baChunk[..nRead]);
            while (TakeFrame(lbReceived, out string? sXml))
            {
                string? sReply = sXml == null ? null : Answer(sPeer, sXml);
                if (sReply != null)
                    await nsStream.WriteAsync(Pack(sReply));
            }
        }
    }
    catch (Exception ex)
    {
        Console.WriteLine($"{sPeer} error: {ex.Message}");
    }
    Console.WriteLine($"{sPeer} disconnected");
    tcClient.Dispose();
}

// A client frame: start marker, length (payload + 12), payload, CRC-32 of all before it; all big-endian.
bool TakeFrame(List<byte> lbReceived, out string? sXml)
{
    sXml = null;
    while (lbReceived.Count >= 4 && BinaryPrimitives.ReadInt32BigEndian(lbReceived.ToArray()) != c_nStartMarker)
        lbReceived.RemoveAt(0);
    if (lbReceived.Count < 8)
        return false;
    byte[] baFrame = lbReceived.ToArray();
    int nLength = BinaryPrimitives.ReadInt32BigEndian(baFrame.AsSpan(4));
    if (nLength < 12)
    {
        lbReceived.RemoveAt(0);
        return true;
    }
    if (baFrame.Length < nLength)
        return false;
    lbReceived.RemoveRange(0, nLength);
    if (Crc32.HashToUInt32(baFrame.AsSpan(0, nLength - 4)) != BinaryPrimitives.ReadUInt32BigEndian(baFrame.AsSpan(nLength - 4)))
        Console.WriteLine("frame with a bad CRC dropped");
    else
        sXml = Encoding.UTF8.GetString(baFrame, 8, nLength - 12);
    return true;
}

// A server frame: start marker, length (payload bytes), payload, CRC-32 of all before it; as the client's Server.UnpackMessage reads it.
byte[] Pack(string sXml)
{
    byte[] baPayload = Encoding.UTF8.GetBytes(sXml);
    byte[] baFrame = new byte[baPayload.Length + 12];
    BinaryPrimitives.WriteInt32BigEndian(baFrame, c_nStartMarker);
    BinaryPrimitives.WriteInt32BigEndian(baFrame.AsSpan(4), baPayload.Length);
    baPayload.CopyTo(baFrame, 8);
    BinaryPrimitives.WriteUInt32BigEndian(baFrame.AsSpan(8 + baPayload.Length), Crc32.HashToUInt32(baFrame.AsSpan(0, 8 + baPayload.Length)));
    return baFrame;
}

string? Answer(string sPeer, string sXml)
{
    XElement xMessage = XElement.Parse(sXml);
    string sTime = $"<TransmissionTime>{DateTime.UtcNow:O}</TransmissionTime>";
    if (xMessage.Element("Logon") is XElement xLogon)
    {
        string[] asLogon = [(string?)xLogon.Element("UserName") ?? "", (string?)xLogon.Element("Password") ?? "", (string?)xLogon.Element("Known") ?? ""];
        int nResponseCode = aasUsers.Any(a => a.SequenceEqual(asLogon)) ? 0 : 10;
        Console.WriteLine($"{sPeer} Logon user={asLogon[0]} Test={(string?)xLogon.Element("Test")} -> ResponseCode {nResponseCode}");
        return $"<SPClient><Logon>{sTime}<ResponseCode>{nResponseCode}</ResponseCode></Logon></SPClient>";
    }
    if (xMessage.Element("Heartbeat") != null)
    {
        Console.WriteLine($"{sPeer} Heartbeat -> answered");
        return $"<SPClient><Heartbeat>{sTime}</Heartbeat></SPClient>";
    }
    Console.WriteLine($"{sPeer} unknown message {xMessage.Elements().FirstOrDefault()?.Name} -> not answered");
    return null;
}
