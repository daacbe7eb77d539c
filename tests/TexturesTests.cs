/*
 * Checks the generated textures: the book icon's size, transparency, number of colors and caching,
 * plus the sizes and edge shading of the skin textures.
 */
using UnityEngine;
using Xunit;

namespace ALRIVIK.Spellbook.Tests;

public class TexturesTests
{
    [Fact]
    public void BookIconIsPaintedOnceAndReused()
    {
        Texture2D icon = MagicBookTextures.BookIcon;

        Assert.Equal(64, icon.width);
        Assert.Equal(64, icon.height);
        // The corner pixel is fully transparent.
        Assert.Equal(0f, icon.GetPixel(0, 0).a);
        int opaque = 0;
        var colors = new HashSet<(float, float, float)>();
        for (int y = 0; y < 64; y++)
        {
            for (int x = 0; x < 64; x++)
            {
                Color c = icon.GetPixel(x, y);
                opaque += c.a > 0.99f ? 1 : 0;
                colors.Add((c.r, c.g, c.b));
            }
        }

        // More than a quarter of the 4096 pixels, that is over 1024, must be opaque.
        Assert.True(opaque > 64 * 64 / 4, $"only {opaque} opaque pixels");
        Assert.True(colors.Count > 10);
        // A second read returns the same cached texture instead of painting a new one.
        Assert.Same(icon, MagicBookTextures.BookIcon);
    }

    [Fact]
    public void SkinTexturesHaveTheirSizeAndDarkerBorders()
    {
        foreach ((Texture2D tex, int width, int height) in new[] { (MagicBookTextures.PanelTex, 24, 96), (MagicBookTextures.BodyTex, 16, 64), (MagicBookTextures.ChipTex, 8, 22) })
        {
            Assert.Equal((width, height), (tex.width, tex.height));
            // For each skin texture, the left-edge pixel at mid-height is darker than the centre
            // pixel and has the same alpha.
            Color border = tex.GetPixel(0, height / 2);
            Color middle = tex.GetPixel(width / 2, height / 2);
            Assert.True(border.r + border.g + border.b < middle.r + middle.g + middle.b);
            Assert.Equal(middle.a, border.a);
        }

        // The header's red rises from row 3 to row 60.
        Assert.True(MagicBookTextures.HeaderTex.GetPixel(8, 60).r > MagicBookTextures.HeaderTex.GetPixel(8, 3).r);
        Color disabled = MagicBookTextures.DisabledTex.GetPixel(0, 0);
        // The disabled overlay's pixel is black with an alpha of 0.28.
        Assert.Equal(new Color(0f, 0f, 0f, 0.28f), disabled);
    }
}
