/*
 * Maps a player index to a colour from a fixed palette built from 24-bit hex values, falling back
 * to white past the palette's end.
 */
using UnityEngine;

public class PlayerColors : MonoBehaviour
{

    private static readonly Color[] colors = { FromHexa(0x44E86F), FromHexa(0xECC84E), FromHexa(0xC9A1CB), FromHexa(0xF59396), FromHexa(0x59EEF8), FromHexa(0xECF73D) };
    public static readonly string UpgradeColor = "#00ff00ff";

    public static Color GetColor(int playerIndex)
    {
        if (playerIndex < colors.Length)
            return colors[playerIndex];
        return Color.white;
    }

    public static Color FromHexa(uint h)
    {
        // Each byte becomes one channel in 0..1 with alpha 1: 0xFF8000 gives r 1, g 128/255 ≈
        // 0.502 and b 0.
        uint r = (h >> 16) & 0xFF;
        uint g = (h >> 8) & 0xFF;
        uint b = h & 0xFF;

        return new Color(r / 255f, g / 255f, b / 255f);
    }


}
