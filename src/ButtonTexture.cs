/// <summary>
/// Enumerates nine button texture variants in green, blue, orange and pink widths.
/// </summary>
public enum ButtonTexture
{
    Green,
    GreenWide,
    GreenExtraWide,
    GreenExtraSuperWide,
    Blue,
    BlueExtraWide,
    OrangeWide,
    OrangeSuperWide,
    Pink
}
