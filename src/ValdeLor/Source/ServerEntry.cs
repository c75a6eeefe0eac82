/*
 * Holds one saved server's settings: display name, position, address, login credentials and a
 * starting map region. ID and Position default to -1.
 */
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Maps;

namespace ValdeLor.Source;

public class ServerEntry
{
	/// <summary>
	/// Shows the name and position, for example "Main - P2".
	/// </summary>
	public override string ToString() => $"{ServerName} - P{Position}";

	public int ID
	{ get; set; } = -1;

	public string ServerName
	{ get; set; } = string.Empty;

	public int Position
	{ get; set; } = -1;
	public string Address
	{ get; set; } = "X.tracking-server.example";

	public string UserName
	{ get; set; } = string.Empty;

	public string Password
	{ get; set; } = string.Empty;

	public string Known
	{ get; set; } = string.Empty;

	public MapSpan Home
	{ get; set; } = MapSpan.FromCenterAndRadius(new Location(-25.2744, 133.7751), Distance.FromKilometers(2100.0));
}
