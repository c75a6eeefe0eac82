/*
 * Exercises the Pegasus client Server in two ways: against a separate tracking-server process, and
 * against loopback listeners that reply with hand-built frames. The Login helper opens a fresh
 * Server and runs Start, Connect and Login in order, then returns whether logon succeeded together
 * with ConnectError. Frame builds the wire layout, and LoginAgainst sends those bytes after
 * pauses, so tests can check split frames, joined frames and bad-CRC frames. The remaining tests
 * pin down the heartbeat build and parse, Crc32 and the Utils conversions at their edges.
 */
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using ValdeLor.Pegasus;
using Xunit;

namespace ValdeLor.Tests;

public class PegasusTests
{
    /// <summary>
    /// A response code of 0 is the reply the tests expect to log on; the code 10 below is expected
    /// to fail with "Incorrect login information".
    /// </summary>
    private const string c_sLogonOK = "<SPClient><Logon><TransmissionTime>2026-01-01T00:00:00Z</TransmissionTime><ResponseCode>0</ResponseCode></Logon></SPClient>";
    private const string c_sLogonRefused = "<SPClient><Logon><TransmissionTime>2026-01-01T00:00:00Z</TransmissionTime><ResponseCode>10</ResponseCode></Logon></SPClient>";
    private const string c_sHeartbeat = "<SPClient><Heartbeat><TransmissionTime>2026-01-01T00:00:00Z</TransmissionTime></Heartbeat></SPClient>";

    /// <summary>
    /// Start and Connect must both succeed before Login runs. ConnectError is read after Stop and
    /// is an empty string when logon succeeds.
    /// </summary>
    private static async Task<(bool, string?)> Login(int nPort, string sPassword)
    {
        using Server s = new("127.0.0.1", nPort);
        Assert.True(s.Start(0));
        Assert.True(await s.Connect());
        bool bLoggedOn = await s.Login("alice", sPassword, "77", true);
        s.Stop();
        return (bLoggedOn, s.ConnectError);
    }

    // A server frame as Server.UnpackMessage reads it: marker, payload length, payload, CRC-32 of all before; big-endian.
    private static byte[] Frame(string sXml, bool bBadCrc = false)
    {
        byte[] baPayload = Encoding.UTF8.GetBytes(sXml);
        // The extra 12 bytes are the 4-byte marker, the 4-byte length and the 4-byte CRC. For
        // example, a 10-byte payload gives a 22-byte frame, with the payload at bytes 8–17 and the
        // CRC at bytes 18–21.
        byte[] baFrame = new byte[baPayload.Length + 12];
        BinaryPrimitives.WriteInt32BigEndian(baFrame, Data.XmlStartMarker);
        BinaryPrimitives.WriteInt32BigEndian(baFrame.AsSpan(4), baPayload.Length);
        baPayload.CopyTo(baFrame, 8);
        // The CRC covers every byte except the last four. XORing it with 1 flips its lowest bit,
        // which gives a wrong checksum while keeping the frame length unchanged.
        BinaryPrimitives.WriteUInt32BigEndian(baFrame.AsSpan(baFrame.Length - 4), new Crc32().Get(baFrame[..^4]) ^ (bBadCrc ? 1u : 0u));
        return baFrame;
    }

    // Logs on to a scripted server that answers the Logon with the given writes, a short pause before each.
    private static async Task<(bool, string?)> LoginAgainst(params byte[][] aaWrites)
    {
        using TcpListener tl = new(IPAddress.Loopback, 0);
        // Port 0 lets the system pick a free port, which is read back from LocalEndpoint below.
        tl.Start();
        _ = Task.Run(async () =>
        {
            using TcpClient tc = await tl.AcceptTcpClientAsync();
            NetworkStream ns = tc.GetStream();
            // A single read takes in the client's Logon request before any reply is sent; its
            // content is ignored.
            await ns.ReadAsync(new byte[8192]);
            foreach (byte[] baWrite in aaWrites)
            {
                await Task.Delay(100);
                await ns.WriteAsync(baWrite);
            }
            // The socket stays open after the last write, so the client decides the logon from the
            // frames it receives or from its own wait, rather than from the connection closing.
            await Task.Delay(5000);
        });
        return await Login(((IPEndPoint)tl.LocalEndpoint).Port, "secret");
    }

    [Fact]
    public async Task LoginIsAnsweredByTheTrackingServer()
    {
        using TrackingServer ts = new(5114);
        Assert.Equal((true, string.Empty), await Login(5114, "secret"));
        Assert.Equal((false, "Incorrect login information"), await Login(5114, "wrong"));
    }

    [Fact]
    public async Task LoginWithNoAnswerTimesOut()
    {
        // With no writes at all, the client gives up and reports "No response from server".
        Assert.Equal((false, "No response from server"), await LoginAgainst());
    }

    [Fact]
    public async Task FramesSplitOrJoinedUnpackAndABadCrcIsDropped()
    {
        byte[] baLogon = Frame(c_sLogonOK);
        // The split at byte 10 falls just past the 8-byte header, so the client has to buffer a
        // partial frame before it can unpack it.
        Assert.Equal((true, string.Empty), await LoginAgainst(baLogon[..10], baLogon[10..]));
        // A heartbeat and the logon reply arrive in one write, and the client must unpack both to
        // reach the logon.
        Assert.Equal((true, string.Empty), await LoginAgainst([.. Frame(c_sHeartbeat), .. baLogon]));
        // Ending up refused proves the corrupted acceptance was dropped, and that the valid frame
        // after it decided the outcome.
        Assert.Equal((false, "Incorrect login information"), await LoginAgainst(Frame(c_sLogonOK, bBadCrc: true), Frame(c_sLogonRefused)));
    }

    [Fact]
    public void HeartbeatIsReadBackWithItsTime()
    {
        byte[] baFrame = DataHeartbeat.BuildMessage()!;
        XmlDocument xd = new();
        // Skipping the 8 header bytes and the 4 trailing CRC bytes leaves only the XML payload.
        xd.LoadXml(Encoding.UTF8.GetString(baFrame, 8, baFrame.Length - 12));
        DataHeartbeat? dh = Data.LoadData(xd.SelectSingleNode("SPClient"), null!, null!) as DataHeartbeat;
        Assert.True(DateTime.Now - dh?.TransmissionTime < TimeSpan.FromMinutes(1));
        xd.LoadXml("<SPClient><Heartbeat /></SPClient>");
        // A Heartbeat element with no TransmissionTime yields null instead of an object.
        Assert.Null(Data.LoadData(xd.SelectSingleNode("SPClient"), null!, null!));
    }

    [Fact]
    public void Crc32GivesTheCheckValue()
    {
        // 0xCBF43926 is the well-known CRC-32 check value for the ASCII string "123456789".
        Assert.Equal(0xCBF43926u, new Crc32().Get(Encoding.ASCII.GetBytes("123456789")));
    }

    [Fact]
    public void XmlIsWrittenWithoutDeclarationAndIndented()
    {
        XmlDocument xd = new();
        xd.LoadXml("<?xml version=\"1.0\"?><a><b>1</b></a>");
        Assert.Equal("<a><b>1</b></a>", Utils.ToString(xd));
        // The exact string pins down two-space indenting, "\n" between elements and a trailing
        // "\r\n".
        Assert.Equal("<a>\n  <b>1</b>\n</a>\r\n", Utils.PrintXml(xd));
    }

    [Fact]
    public void NmeaAndDecimalDegreesConvert()
    {
        // The digits before the last two of the integer part are degrees, and the rest is minutes:
        // "3330.0000" is 33° 30′, or 33.5. The sign carries through, so "-15115.00" becomes
        // -151.25.
        Assert.True(Utils.NMEAToDecimalDegrees("3330.0000", out double dLatitude));
        Assert.Equal(33.5, dLatitude, 9);
        Assert.True(Utils.NMEAToDecimalDegrees("-15115.00", out double dLongitude));
        Assert.Equal(-151.25, dLongitude, 9);
        Assert.False(Utils.NMEAToDecimalDegrees("north", out double dNone));
        // A failed parse leaves the output at 0.
        Assert.Equal(0, dNone);
        // The output is a sign, degrees padded to 2 digits for latitude (true) or 3 for longitude,
        // then minutes to five decimals. For example, 7.25 becomes "+" + "007" + "15.00000".
        Assert.Equal("-3330.00000", Utils.DecimalDegreesToNMEA(-33.5, true));
        Assert.Equal("+00715.00000", Utils.DecimalDegreesToNMEA(7.25, false));
    }

    [Fact]
    public void LuhnCheckDigits()
    {
        Assert.Equal(3, Utils.GetLUHN("7992739871"));
        Assert.True(Utils.CheckLUHN("79927398713"));
        Assert.False(Utils.CheckLUHN("79927398710"));
        // A lone digit fails the check, and any non-digit character throws ArgumentException.
        Assert.False(Utils.CheckLUHN("7"));
        Assert.Throws<ArgumentException>(() => Utils.GetLUHN("79a"));
        Assert.Throws<ArgumentException>(() => Utils.CheckLUHN("7a3"));
    }

    [Fact]
    public void SubArrayCopiesARange()
    {
        // The arguments are a start index and a length; a range running past the end throws.
        Assert.Equal([2, 3], new[] { 1, 2, 3, 4 }.SubArray(1, 2));
        Assert.Throws<ArgumentException>(() => new[] { 1, 2 }.SubArray(1, 2));
    }

    [Fact]
    public void MessageMinutesAtTheirRangeEdges()
    {
        // Each pair marks where the step size changes. Codes 0–15 map one minute per code, 16–24
        // step by 5 (24 gives 20+8×5=60), 25–30 step by 10, 31–46 step by 15, and 47–66 step by 30
        // (66 gives 750+7×30=960).
        int[] anMM = [0, 15, 16, 24, 25, 30, 31, 46, 47, 58, 59, 66];
        int[] anMinutes = [0, 15, 20, 60, 70, 120, 135, 360, 390, 720, 750, 960];
        Assert.Equal(anMinutes, anMM.Select(Utils.MMToMinutes));
        Assert.Equal(anMM, anMinutes.Select(Utils.MMFromMinutes));
        // Codes outside 0–66, and negative minute counts, all give 0.
        Assert.Equal(0, Utils.MMToMinutes(67));
        Assert.Equal(0, Utils.MMToMinutes(-1));
        Assert.Equal(0, Utils.MMFromMinutes(-5));
    }
}
