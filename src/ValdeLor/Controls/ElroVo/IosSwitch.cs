/*
 * A Switch subclass that adds nothing to Switch.
 */
namespace ValdeLor.Controls.ElroVo;

public class IosSwitch : Switch
{
}
