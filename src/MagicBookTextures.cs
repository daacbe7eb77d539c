/*
 * Builds and caches the textures that skin a spell book window, plus a 64×64 painted book icon.
 * Each public property returns its static field, building the texture on the first read and
 * storing it so later reads reuse the same object. Most textures come from MakeVerticalGradient
 * with their own size, top and bottom colours and grain flag. Two are flat colours from RimWorld's
 * SolidColorMaterials, and PanelTex and BookIcon go through builders that also set the texture's
 * name. MakeBookIcon paints layers back to front with FillRect, DrawLine and SetPixelSafe,
 * blending translucent layers with BlendOver, so each later layer overwrites or tints earlier
 * ones; it calls Apply once at the end.
 */
using System;
using UnityEngine;
using Verse;

namespace ALRIVIK.Spellbook
{
    public static class MagicBookTextures
    {
        /// <summary>
        /// Cache slots, null until the matching property is first read; nothing in this class
        /// clears them, so each keeps the first texture built.
        /// </summary>
        private static Texture2D bookIcon;
        private static Texture2D panelTex;
        private static Texture2D headerTex;
        private static Texture2D bodyTex;
        private static Texture2D rowTex;
        private static Texture2D rowHoverTex;
        private static Texture2D groupHeaderTex;
        private static Texture2D tabActiveTex;
        private static Texture2D tabInactiveTex;
        private static Texture2D toggleOnTex;
        private static Texture2D toggleOffTex;
        private static Texture2D searchFrameTex;
        private static Texture2D searchInsetTex;
        private static Texture2D chipTex;
        private static Texture2D countPipTex;
        private static Texture2D iconFrameTex;
        private static Texture2D disabledTex;

        public static Texture2D BookIcon
        {
            get
            {
                // The ?? assignment builds the icon on the first read only; later reads return the
                // stored texture.
                return bookIcon ?? (bookIcon = MakeBookIcon());
            }
        }

        public static Texture2D PanelTex
        {
            get
            {
                return panelTex ?? (panelTex = MakePanelTexture());
            }
        }

        public static Texture2D HeaderTex
        {
            get
            {
                // Arguments are width, height, top colour, bottom colour and grain; same 16×64
                // size as BodyTex, but a more opaque and warmer ramp.
                return headerTex ?? (headerTex = MakeVerticalGradient(16, 64, new Color(0.145f, 0.139f, 0.126f, 0.99f), new Color(0.075f, 0.079f, 0.083f, 0.99f), true));
            }
        }

        public static Texture2D BodyTex
        {
            get
            {
                return bodyTex ?? (bodyTex = MakeVerticalGradient(16, 64, new Color(0.105f, 0.108f, 0.108f, 0.96f), new Color(0.070f, 0.073f, 0.076f, 0.96f), true));
            }
        }

        public static Texture2D RowTex
        {
            get
            {
                return rowTex ?? (rowTex = MakeVerticalGradient(8, 32, new Color(0.150f, 0.153f, 0.152f, 0.92f), new Color(0.092f, 0.096f, 0.099f, 0.94f), true));
            }
        }

        public static Texture2D RowHoverTex
        {
            get
            {
                return rowHoverTex ?? (rowHoverTex = MakeVerticalGradient(8, 32, new Color(0.220f, 0.214f, 0.190f, 0.96f), new Color(0.122f, 0.124f, 0.120f, 0.97f), true));
            }
        }

        public static Texture2D GroupHeaderTex
        {
            get
            {
                return groupHeaderTex ?? (groupHeaderTex = MakeVerticalGradient(8, 28, new Color(0.188f, 0.184f, 0.168f, 0.98f), new Color(0.112f, 0.116f, 0.116f, 0.98f), true));
            }
        }

        public static Texture2D TabActiveTex
        {
            get
            {
                return tabActiveTex ?? (tabActiveTex = MakeVerticalGradient(8, 36, new Color(0.205f, 0.194f, 0.160f, 0.98f), new Color(0.112f, 0.116f, 0.112f, 0.98f), true));
            }
        }

        public static Texture2D TabInactiveTex
        {
            get
            {
                return tabInactiveTex ?? (tabInactiveTex = MakeVerticalGradient(8, 36, new Color(0.125f, 0.128f, 0.128f, 0.94f), new Color(0.075f, 0.078f, 0.080f, 0.94f), true));
            }
        }

        public static Texture2D ToggleOnTex
        {
            get
            {
                return toggleOnTex ?? (toggleOnTex = MakeVerticalGradient(8, 28, new Color(0.200f, 0.190f, 0.150f, 0.98f), new Color(0.104f, 0.108f, 0.105f, 0.98f), true));
            }
        }

        public static Texture2D ToggleOffTex
        {
            get
            {
                return toggleOffTex ?? (toggleOffTex = MakeVerticalGradient(8, 28, new Color(0.122f, 0.125f, 0.125f, 0.95f), new Color(0.070f, 0.073f, 0.075f, 0.95f), true));
            }
        }

        public static Texture2D SearchFrameTex
        {
            get
            {
                // Grain is off here and for ChipTex and CountPipTex, so these three fade smoothly
                // with no per-pixel noise.
                return searchFrameTex ?? (searchFrameTex = MakeVerticalGradient(8, 28, new Color(0.135f, 0.138f, 0.138f, 0.98f), new Color(0.056f, 0.058f, 0.060f, 0.98f), false));
            }
        }

        public static Texture2D SearchInsetTex
        {
            get
            {
                // A flat colour with no gradient, edge shading or grain.
                return searchInsetTex ?? (searchInsetTex = SolidColorMaterials.NewSolidColorTexture(new Color(0.045f, 0.047f, 0.049f, 0.98f)));
            }
        }

        public static Texture2D ChipTex
        {
            get
            {
                return chipTex ?? (chipTex = MakeVerticalGradient(8, 22, new Color(0.126f, 0.126f, 0.118f, 0.96f), new Color(0.062f, 0.064f, 0.066f, 0.96f), false));
            }
        }

        public static Texture2D CountPipTex
        {
            get
            {
                return countPipTex ?? (countPipTex = MakeVerticalGradient(8, 20, new Color(0.085f, 0.086f, 0.082f, 0.98f), new Color(0.042f, 0.044f, 0.046f, 0.98f), false));
            }
        }

        public static Texture2D IconFrameTex
        {
            get
            {
                return iconFrameTex ?? (iconFrameTex = MakeVerticalGradient(8, 52, new Color(0.205f, 0.190f, 0.145f, 0.98f), new Color(0.070f, 0.074f, 0.078f, 0.98f), true));
            }
        }

        public static Texture2D DisabledTex
        {
            get
            {
                // Black at 28% alpha, a translucent tint that darkens whatever is drawn beneath it
                // rather than an opaque fill.
                return disabledTex ?? (disabledTex = SolidColorMaterials.NewSolidColorTexture(new Color(0f, 0f, 0f, 0.28f)));
            }
        }

        private static Texture2D MakePanelTexture()
        {
            // The largest gradient here, 24×96 with grain; the name only labels the texture, and
            // no code in this class reads it.
            Texture2D panel = MakeVerticalGradient(24, 96, new Color(0.118f, 0.116f, 0.108f, 0.98f), new Color(0.055f, 0.058f, 0.061f, 0.98f), true);
            panel.name = "ALRIVIK_SpellBookPanel";
            return panel;
        }

        /// <summary>
        /// Fills a width×height texture row by row: each row's colour is lerped from bottom to top,
        /// then darkened near every border and optionally given a fixed noise pattern.
        /// </summary>
        private static Texture2D MakeVerticalGradient(int width, int height, Color top, Color bottom, bool grain)
        {
            Texture2D tex = new Texture2D(width, height, TextureFormat.RGBA32, false);
            // Clamp keeps bilinear sampling at the edges from blending in the opposite border's
            // darker pixels when the texture is stretched.
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;

            for (int y = 0; y < height; y++)
            {
                // Texture rows start at the bottom, so y=0 gets the bottom colour and y=height-1
                // the top; the height<=1 guard avoids dividing by zero for a single-row texture.
                float t = height <= 1 ? 0f : (float)y / (height - 1);
                Color baseColor = Color.Lerp(bottom, top, t);

                for (int x = 0; x < width; x++)
                {
                    // Distance in pixels to the nearest border: 0 on the outer ring, growing
                    // inward.
                    float distanceFromEdge = Mathf.Min(Mathf.Min(x, width - 1 - x), Mathf.Min(y, height - 1 - y));
                    float shade = Mathf.Clamp01(distanceFromEdge / 5f);
                    // Border pixels take 78% of the row colour and ramp to full brightness five
                    // pixels in; e.g. x=2 in an 8-wide texture, far from top and bottom, gives
                    // shade 0.4 and 0.78+0.22×0.4 ≈ 0.87 of the colour.
                    Color c = Color.Lerp(baseColor * 0.78f, baseColor, shade);
                    if (grain)
                    {
                        // Deterministic noise from the coordinates: the modulo gives 0..6, so the
                        // offset spans -0.012..+0.012; e.g. x=1,y=1 gives 48%7=6, so +0.012, while
                        // x=1,y=0 gives 17%7=3, so zero.
                        float noise = (((x * 17) + (y * 31)) % 7 - 3) * 0.004f;
                        c.r = Mathf.Clamp01(c.r + noise);
                        c.g = Mathf.Clamp01(c.g + noise);
                        c.b = Mathf.Clamp01(c.b + noise);
                    }
                    // Multiplying the colour by 0.78 also scaled alpha at the borders, so alpha is
                    // reset to the row's lerped value to keep every pixel in a row equally opaque.
                    c.a = baseColor.a;
                    tex.SetPixel(x, y, c);
                }
            }

            // Apply uploads the SetPixel changes; without it the texture would not show them.
            tex.Apply();
            return tex;
        }

        /// <summary>
        /// Coordinates are Unity texture pixels, with x going right and y going up from the
        /// bottom-left, so coverTopY sits near the top of the image.
        /// </summary>
        private static Texture2D MakeBookIcon()
        {
            Texture2D tex = new Texture2D(64, 64, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;

            Color outline = new Color(0.020f, 0.020f, 0.040f, 1f);
            Color coverDark = new Color(0.240f, 0.180f, 0.400f, 1f);
            Color coverMid = new Color(0.160f, 0.120f, 0.300f, 1f);
            Color coverDeep = new Color(0.080f, 0.060f, 0.180f, 1f);
            Color coverShadow = new Color(0.020f, 0.016f, 0.060f, 0.16f);
            Color pageLight = new Color(0.860f, 0.800f, 0.640f, 1f);
            Color pageShadow = new Color(0.560f, 0.500f, 0.360f, 1f);
            Color goldLight = new Color(0.960f, 0.870f, 0.420f, 1f);
            Color gold = new Color(0.820f, 0.680f, 0.240f, 1f);
            Color goldDark = new Color(0.480f, 0.360f, 0.100f, 1f);
            Color ribbonLight = new Color(0.850f, 0.220f, 0.240f, 1f);
            Color ribbon = new Color(0.720f, 0.140f, 0.160f, 1f);
            Color ribbonDark = new Color(0.440f, 0.060f, 0.090f, 1f);
            Color starWhite = new Color(1.000f, 0.940f, 0.600f, 1f);
            Color starGold = new Color(0.950f, 0.840f, 0.350f, 1f);
            Color gemGlow = new Color(1.000f, 0.880f, 0.400f, 0.28f);
            // Front cover spans x 11..51 and y 8..52 inclusive, so coverWidth is 41 and
            // coverHeight 45.
            int coverLeft = 11;
            int coverRight = 51;
            int coverBottom = 8;
            int coverTopY = 52;
            int coverWidth = coverRight - coverLeft + 1;
            int coverHeight = coverTopY - coverBottom + 1;
            // The back cover is the front one shifted 6 right and 4 up, to x 17..57 and y 12..56,
            // so it shows past the front on the right and top.
            int backOffsetX = 6;
            int backOffsetY = 4;
            int backLeft = coverLeft + backOffsetX;
            int backRight = coverRight + backOffsetX;
            // Fills a rectangle anchored at corner (x,y) that grows right or up when sx or sy is
            // positive and left or down otherwise; e.g. x=52, sx=-1, width 8 covers x 45..52. One
            // shape can thus be mirrored into any corner.
            Action<int, int, int, int, int, int, Color> orientedRect = delegate(int x, int y, int sx, int sy, int width, int height, Color color)
            {
                int left = sx > 0 ? x : x - width + 1;
                int bottom = sy > 0 ? y : y - height + 1;
                FillRect(tex, left, bottom, width, height, color);
            };
            // L-shaped corner bracket: outline arms 8×4 and 4×8, gold arms inset one pixel
            // diagonally, a light gold line inside those, and one dark gold pixel four steps
            // diagonally inward, just past the bend of the L.
            Action<int, int, int, int> cornerGuard = delegate(int x, int y, int sx, int sy)
            {
                orientedRect(x, y, sx, sy, 8, 4, outline);
                orientedRect(x, y, sx, sy, 4, 8, outline);
                orientedRect(x + sx, y + sy, sx, sy, 6, 2, gold);
                orientedRect(x + sx, y + sy, sx, sy, 2, 6, gold);
                orientedRect(x + sx, y + sy, sx, sy, 5, 1, goldLight);
                orientedRect(x + sx, y + sy, sx, sy, 1, 5, goldLight);
                SetPixelSafe(tex, x + (sx * 4), y + (sy * 4), goldDark);
            };
            // Unlike cornerGuard, only the vertical arm is drawn, from (10,53) down to y 46, so
            // nothing is painted along the top edge right of x 13.
            Action topLeftCornerGuard = delegate()
            {
                int guardX = coverLeft - 1;
                int guardY = coverTopY + 1;
                orientedRect(guardX, guardY, 1, -1, 4, 8, outline);
                orientedRect(guardX + 1, guardY - 1, 1, -1, 2, 6, gold);
                orientedRect(guardX + 1, guardY - 1, 1, -1, 1, 5, goldLight);
                SetPixelSafe(tex, guardX + 2, guardY - 4, goldDark);
            };
            // Stepped outline and gold trim from the front cover's top-left corner (10,53) up to
            // row 56, joining the front cover to the back one at the spine.
            Action drawSpineCapBehindCover = delegate()
            {
                int spineX = coverLeft - 1;
                int spineY = coverTopY + 1;
                SetPixelSafe(tex, spineX, spineY, outline);
                SetPixelSafe(tex, spineX, spineY + 1, outline);
                SetPixelSafe(tex, spineX + 1, spineY + 2, outline);
                SetPixelSafe(tex, spineX + 2, spineY + 2, outline);
                DrawLine(tex, spineX + 2, spineY + 3, coverLeft + backOffsetX + 1, spineY + 3, outline);
                SetPixelSafe(tex, spineX + 1, spineY, goldDark);
                SetPixelSafe(tex, spineX + 1, spineY + 1, gold);
                SetPixelSafe(tex, spineX + 2, spineY + 1, goldLight);
                DrawLine(tex, spineX + 3, spineY + 2, coverLeft + backOffsetX, spineY + 2, gold);
            };
            // Three stepped page rows just above the front cover, y 53..55, from about x 14 to
            // bookmarkLeft-2; Mathf.Max keeps each row at least one pixel wide even if
            // bookmarkLeft sits too far left.
            Action<int> drawLeftTopPageEdge = delegate(int bookmarkLeft)
            {
                int edgeStart = coverLeft + 3;
                int edgeEnd = bookmarkLeft - 2;
                FillRect(tex, edgeStart + 2, coverTopY + 3, Mathf.Max(1, edgeEnd - edgeStart - 1), 1, pageShadow);
                FillRect(tex, edgeStart, coverTopY + 2, Mathf.Max(1, edgeEnd - edgeStart + 1), 1, pageLight);
                FillRect(tex, edgeStart + 1, coverTopY + 1, Mathf.Max(1, edgeEnd - edgeStart), 1, pageShadow);
            };
            Action drawTopPageEdges = delegate()
            {
                // bookmarkLeft is 29 and bookmarkRight 38, so the left rows end at x 27 and the
                // right ones start at 38. That leaves the gap where the ribbon's outline (x
                // 29..36) hangs, and the last few fills round the rows off toward x 57.
                int bookmarkLeft = ((coverLeft + coverRight) / 2) - 2;
                int bookmarkRight = bookmarkLeft + 8 + 1;
                int rightEdgeStart = backRight - 3;
                drawLeftTopPageEdge(bookmarkLeft);
                FillRect(tex, bookmarkRight + 1, coverTopY + 3, Mathf.Max(1, rightEdgeStart - bookmarkRight - 2), 1, pageLight);
                FillRect(tex, bookmarkRight, coverTopY + 2, Mathf.Max(1, rightEdgeStart - bookmarkRight + 1), 1, pageLight);
                FillRect(tex, bookmarkRight, coverTopY + 1, Mathf.Max(1, rightEdgeStart - bookmarkRight + 1), 1, pageShadow);
                FillRect(tex, backRight - 4, coverTopY + 3, 4, 1, pageLight);
                DrawLine(tex, rightEdgeStart - 3, coverTopY + 2, backRight - 2, coverTopY + 1, pageLight);
                FillRect(tex, backRight - 3, coverTopY + 2, 3, 1, pageLight);
                FillRect(tex, backRight - 2, coverTopY + 1, 2, 1, pageShadow);
            };

            // Starts fully transparent, so every pixel the book does not paint stays see-through.
            Fill(tex, Color.clear);

            // Outline one pixel larger than the back cover on every side: x 16..58, y 11..57.
            FillRect(tex, backLeft - 1, coverBottom + backOffsetY - 1, coverWidth + 2, coverHeight + 2, outline);
            for (int y = coverBottom + backOffsetY; y <= coverTopY + backOffsetY; y++)
            {
                // t runs 0..1 over the 44 steps from y 12 to 56, and the Blend3 result is pulled
                // 32% toward coverDeep. The back cover thus stays darker than the front, which
                // uses the same ramp without that pull.
                float t = (float)(y - (coverBottom + backOffsetY)) / ((coverTopY + backOffsetY) - (coverBottom + backOffsetY));
                Color c = Color.Lerp(Blend3(coverDeep, coverMid, coverDark, t), coverDeep, 0.32f);
                for (int x = backLeft; x <= backRight; x++)
                {
                    tex.SetPixel(x, y, c);
                }
            }

            // Dark gold trim just inside the back cover's top edge (y 55) and right edge (x 56).
            DrawLine(tex, backLeft + 1, coverTopY + backOffsetY - 1, backRight - 1, coverTopY + backOffsetY - 1, goldDark);
            DrawLine(tex, backRight - 1, coverBottom + backOffsetY + 1, backRight - 1, coverTopY + backOffsetY - 1, goldDark);
            // Drawn before the front cover, so the front's outline later covers the shared pixel
            // at (10,53).
            drawSpineCapBehindCover();

            // Page block between the covers on the right: edgeWidth 4 gives columns x 53..56
            // reaching up to y 54.
            int edgeTopY = coverTopY + 2;
            int edgeBottomY = coverBottom + 2;
            int edgeWidth = Mathf.Max(0, backOffsetX - 2);
            int edgeDrop = backOffsetY;
            int edgeCornerY = edgeBottomY + edgeDrop;
            for (int x = 0; x < edgeWidth; x++)
            {
                // Columns shade from pageLight to pageShadow, left to right (0, 1/3, 2/3, 1). topY
                // holds each column's lowest row, 10, 10, 11 and 12, which slants the block's
                // bottom.
                float shade = (float)x / Mathf.Max(1, edgeWidth - 1);
                Color color = Color.Lerp(pageLight, pageShadow, shade);
                int topY = edgeBottomY + Mathf.Max(0, x - 1);
                if (topY <= edgeTopY)
                {
                    FillRect(tex, coverRight + 2 + x, topY, 1, edgeTopY - topY + 1, color);
                }
            }
            // Page-line marks at y 18, 23, 28 … 48, each a two-pixel diagonal from x 54 to 55.
            for (int y = edgeCornerY + 4; y <= edgeTopY - 2; y += 5)
            {
                DrawLine(tex, coverRight + 3, y, backRight - 2, y + 1, pageShadow);
            }
            // Staircase outline along the page block's bottom from (52,10) to (56,13), with
            // pageShadow pixels inside the steps.
            DrawLine(tex, coverRight + 1, edgeBottomY, coverRight + 3, edgeBottomY, outline);
            DrawLine(tex, coverRight + 3, edgeBottomY, coverRight + 3, edgeBottomY + 1, outline);
            DrawLine(tex, coverRight + 3, edgeBottomY + 1, coverRight + 4, edgeBottomY + 1, outline);
            DrawLine(tex, coverRight + 4, edgeBottomY + 1, coverRight + 4, edgeBottomY + 2, outline);
            DrawLine(tex, coverRight + 4, edgeBottomY + 2, coverRight + 5, edgeBottomY + 2, outline);
            DrawLine(tex, coverRight + 5, edgeBottomY + 2, coverRight + 5, edgeBottomY + 3, outline);
            DrawLine(tex, coverRight + 2, edgeBottomY + 1, coverRight + 3, edgeBottomY + 1, pageShadow);
            SetPixelSafe(tex, coverRight + 4, edgeBottomY + 2, pageShadow);
            SetPixelSafe(tex, coverRight + 5, edgeBottomY + 3, pageShadow);
            // Outline down the back cover's right column at x 57 and a shadow line beside it,
            // framing the page block's outer side.
            DrawLine(tex, backRight, edgeBottomY + 3, backRight, edgeTopY - 1, outline);
            DrawLine(tex, backRight - 1, edgeBottomY + 4, backRight - 1, edgeTopY - 2, pageShadow);

            // Front cover outline x 10..52, y 7..53, painted over the back cover and page block
            // wherever they overlap.
            FillRect(tex, coverLeft - 1, coverBottom - 1, coverWidth + 2, coverHeight + 2, outline);

            for (int y = coverBottom; y <= coverTopY; y++)
            {
                // Same 44-step ramp: coverDeep at the bottom, exactly coverMid at y 30 (t=0.5),
                // coverDark at the top.
                float t = (float)(y - coverBottom) / (coverTopY - coverBottom);
                Color c = Blend3(coverDeep, coverMid, coverDark, t);

                for (int x = coverLeft; x <= coverRight; x++)
                {
                    tex.SetPixel(x, y, c);
                }
            }

            for (int y = coverTopY - 3; y <= coverTopY; y++)
            {
                // Brightens rows 49..52 across x 13..48: glow is 0.08, 0.16, 0.24 and 0.32 going
                // up, so the top row gains about 0.10 red, 0.08 green and 0.11 blue, capped at 1.
                float glow = (y - (coverTopY - 4)) / 4f * 0.32f;
                for (int x = coverLeft + 2; x <= coverRight - 3; x++)
                {
                    Color c = tex.GetPixel(x, y);
                    tex.SetPixel(x, y, new Color(Mathf.Min(1f, c.r + (glow * 0.32f)), Mathf.Min(1f, c.g + (glow * 0.24f)), Mathf.Min(1f, c.b + (glow * 0.34f)), c.a));
                }
            }

            // Page rows come after the front cover so that, along y 53, they replace the cover
            // outline's top row on x 15..27 and 38..52.
            drawTopPageEdges();

            for (int y = coverBottom; y <= coverTopY; y++)
            {
                for (int x = coverLeft; x <= coverLeft + 5; x++)
                {
                    // Left-side shadow over columns x 11..16: alpha 0.16 at x 11, falling by a
                    // sixth per column to about 0.027 at x 16, blended over the cover.
                    float shade = 1f - ((x - coverLeft) / 6f);
                    Color shadowColor = new Color(coverShadow.r, coverShadow.g, coverShadow.b, coverShadow.a * shade);
                    tex.SetPixel(x, y, BlendOver(tex.GetPixel(x, y), shadowColor));
                }
            }

            for (int i = 0; i < 3; i++)
            {
                // Three dashes at y 17, 29 and 41 that straddle the left outline at x 10.
                int dashY = coverBottom + 9 + (i * 12);
                FillRect(tex, coverLeft - 1, dashY, 5, 2, goldDark);
                FillRect(tex, coverLeft, dashY + 1, 4, 1, gold);
                SetPixelSafe(tex, coverLeft + 1, dashY, goldLight);
            }

            // Gold frame one pixel inside the cover (x 12..50, y 9..51), then a dark gold line
            // inside its bottom and left sides.
            DrawLine(tex, coverLeft + 1, coverBottom + 1, coverRight - 1, coverBottom + 1, gold);
            DrawLine(tex, coverLeft + 1, coverTopY - 1, coverRight - 1, coverTopY - 1, gold);
            DrawLine(tex, coverLeft + 1, coverBottom + 1, coverLeft + 1, coverTopY - 1, gold);
            DrawLine(tex, coverRight - 1, coverBottom + 1, coverRight - 1, coverTopY - 1, gold);
            DrawLine(tex, coverLeft + 2, coverBottom + 2, coverRight - 2, coverBottom + 2, goldDark);
            DrawLine(tex, coverLeft + 2, coverBottom + 2, coverLeft + 2, coverTopY - 2, goldDark);
            // Guards come after the frame so they cover its corners; sx and sy mirror the same
            // bracket into bottom-left, bottom-right and top-right.
            cornerGuard(coverLeft - 1, coverBottom - 1, 1, 1);
            cornerGuard(coverRight + 1, coverBottom - 1, -1, 1);
            topLeftCornerGuard();
            // (11+51)/2-2 is 29, the bookmarkLeft that drawTopPageEdges uses, so the left page
            // rows are painted again on the same pixels after the guards.
            drawLeftTopPageEdge(((coverLeft + coverRight) / 2) - 2);
            cornerGuard(coverRight + 1, coverTopY + 1, -1, -1);

            // ribbonX is 30, so the outline spans x 29..36 and rises from y 52 toward the top of
            // the texture; SetPixelSafe drops anything past row 63.
            int ribbonX = ((coverLeft + coverRight) / 2) - 1;
            int ribbonWidth = 6;
            int ribbonHeight = 12;
            FillRect(tex, ribbonX - 1, coverTopY, ribbonWidth + 2, ribbonHeight + 1, outline);
            // Dark, mid and light fills nest inside each other to form a ribbon with a bright
            // centre stripe at x 32..33.
            FillRect(tex, ribbonX, coverTopY, ribbonWidth, ribbonHeight, ribbonDark);
            FillRect(tex, ribbonX + 1, coverTopY + 1, ribbonWidth - 2, ribbonHeight - 1, ribbon);
            FillRect(tex, ribbonX + 2, coverTopY + 1, ribbonWidth - 4, ribbonHeight - 1, ribbonLight);
            SetPixelSafe(tex, ribbonX, coverTopY + 11, ribbonDark);
            SetPixelSafe(tex, ribbonX + 5, coverTopY + 11, ribbonDark);
            SetPixelSafe(tex, ribbonX + 2, coverTopY + 12, ribbon);
            SetPixelSafe(tex, ribbonX + 3, coverTopY + 12, ribbon);
            // Gold band over y 52..53 across the ribbon's width, with a light row at y 53 where
            // the ribbon meets the cover top.
            FillRect(tex, ribbonX - 1, coverTopY, ribbonWidth + 2, 2, gold);
            FillRect(tex, ribbonX - 1, coverTopY + 1, ribbonWidth + 2, 1, goldLight);

            // Gem centre is (31,30); g=6 is the star diamond's radius measured as |dx|+|dy|.
            int cx = (coverLeft + coverRight) / 2;
            int cy = (coverBottom + coverTopY + 1) / 2;
            int g = 6;
            // Glow ring between Euclidean distance 6 (exclusive) and 14: strength is (dist-6)/8
            // and alpha is (1-strength)² × 0.28 × 0.8; e.g. dist 10 gives 0.25 × 0.224 = 0.056,
            // fading to 0 at 14.
            for (int dy = -(g + 8); dy <= (g + 8); dy++)
            {
                for (int dx = -(g + 8); dx <= (g + 8); dx++)
                {
                    float dist = Mathf.Sqrt((dx * dx) + (dy * dy));
                    if (dist <= g || dist > (g + 8))
                    {
                        continue;
                    }

                    int x = cx + dx;
                    int y = cy + dy;
                    // Keeps the gem layers inside x 18..47, y 13..46; with these numbers it only
                    // trims the glow's column at x 17, because the star and its outline (x 24..38,
                    // y 23..37) lie wholly inside.
                    if (x < coverLeft + 7 || x > coverRight - 4 || y < coverBottom + 5 || y > coverTopY - 6)
                    {
                        continue;
                    }

                    float strength = (dist - g) / ((g + 8) - g);
                    float alpha = (1f - strength) * (1f - strength) * gemGlow.a * 0.8f;
                    Color c = new Color(gemGlow.r, gemGlow.g, gemGlow.b, alpha);
                    tex.SetPixel(x, y, BlendOver(tex.GetPixel(x, y), c));
                }
            }

            for (int dy = -(g + 1); dy <= (g + 1); dy++)
            {
                for (int dx = -(g + 1); dx <= (g + 1); dx++)
                {
                    // Outline diamond one step outside the star (|dx|+|dy| = 7); its alpha of 1
                    // makes BlendOver replace the pixel, and the star fill stops at 6, so this
                    // ring survives.
                    if (Mathf.Abs(dx) + Mathf.Abs(dy) != g + 1)
                    {
                        continue;
                    }
                    int x = cx + dx;
                    int y = cy + dy;
                    if (x >= coverLeft + 7 && x <= coverRight - 4 && y >= coverBottom + 5 && y <= coverTopY - 6)
                    {
                        tex.SetPixel(x, y, BlendOver(tex.GetPixel(x, y), outline));
                    }
                }
            }

            for (int dy = -g; dy <= g; dy++)
            {
                for (int dx = -g; dx <= g; dx++)
                {
                    int md = Mathf.Abs(dx) + Mathf.Abs(dy);
                    if (md > g)
                    {
                        continue;
                    }

                    int x = cx + dx;
                    int y = cy + dy;
                    if (x < coverLeft + 7 || x > coverRight - 4 || y < coverBottom + 5 || y > coverTopY - 6)
                    {
                        continue;
                    }
                    // t is squared, so the fill stays near starWhite toward the centre; md 3 goes
                    // only 0.25 of the way to starGold.
                    float t = md / (float)g;
                    Color c = Color.Lerp(starWhite, starGold, t * t);
                    tex.SetPixel(x, y, BlendOver(tex.GetPixel(x, y), c));
                }
            }

            // innerG is 3: a smaller diamond lerping from starWhite at the centre to a paler
            // yellow at md 3, overwriting the middle of the star fill.
            int innerG = g / 2;
            for (int dy = -innerG; dy <= innerG; dy++)
            {
                for (int dx = -innerG; dx <= innerG; dx++)
                {
                    int md = Mathf.Abs(dx) + Mathf.Abs(dy);
                    if (md > innerG)
                    {
                        continue;
                    }

                    int x = cx + dx;
                    int y = cy + dy;
                    if (x < coverLeft + 7 || x > coverRight - 4 || y < coverBottom + 5 || y > coverTopY - 6)
                    {
                        continue;
                    }
                    float t = md / (float)innerG;
                    Color c = Color.Lerp(starWhite, new Color(1.000f, 0.960f, 0.720f, 1f), t);
                    tex.SetPixel(x, y, BlendOver(tex.GetPixel(x, y), c));
                }
            }

            for (int dy = -g; dy <= g; dy++)
            {
                for (int dx = -g; dx <= g; dx++)
                {
                    // Dark gold rim on the star's own outer ring (md 6), drawn after the fill so
                    // it replaces the fill's edge.
                    if (Mathf.Abs(dx) + Mathf.Abs(dy) != g)
                    {
                        continue;
                    }
                    int x = cx + dx;
                    int y = cy + dy;
                    if (x >= coverLeft + 7 && x <= coverRight - 4 && y >= coverBottom + 5 && y <= coverTopY - 6)
                    {
                        tex.SetPixel(x, y, BlendOver(tex.GetPixel(x, y), goldDark));
                    }
                }
            }

            // Light gold pixel on the star's top tip at (31,36).
            SetPixelSafe(tex, cx, cy + g, goldLight);

            tex.Apply();
            tex.name = "ALRIVIK_SpellBookIcon";
            return tex;
        }

        /// <summary>
        /// Three-stop gradient: t 0..0.5 goes from a to b and 0.5..1 from b to c, each half
        /// rescaled to 0..1; e.g. t=0.75 lands halfway between b and c.
        /// </summary>
        private static Color Blend3(Color a, Color b, Color c, float t)
        {
            if (t < 0.5f)
            {
                return Color.Lerp(a, b, t * 2f);
            }
            return Color.Lerp(b, c, (t - 0.5f) * 2f);
        }

        /// <summary>
        /// Porter-Duff "over" on straight, non-premultiplied colours: alpha is fg.a + bg.a(1-fg.a),
        /// and the colour is the alpha-weighted sum divided back by it. E.g. fg alpha 0.16 over an
        /// opaque bg gives alpha 1 and 0.16·fg + 0.84·bg.
        /// </summary>
        private static Color BlendOver(Color bg, Color fg)
        {
            float outA = fg.a + (bg.a * (1f - fg.a));
            // Both layers are nearly transparent, so it returns clear instead of dividing by a
            // value near zero.
            if (outA < 0.001f)
            {
                return Color.clear;
            }
            float r = ((fg.r * fg.a) + (bg.r * bg.a * (1f - fg.a))) / outA;
            float g = ((fg.g * fg.a) + (bg.g * bg.a * (1f - fg.a))) / outA;
            float b = ((fg.b * fg.a) + (bg.b * bg.a * (1f - fg.a))) / outA;
            return new Color(r, g, b, outA);
        }

        /// <summary>
        /// Sets every pixel directly; the loops stay within the texture, so no bounds check is
        /// needed.
        /// </summary>
        private static void Fill(Texture2D tex, Color color)
        {
            for (int y = 0; y < tex.height; y++)
            {
                for (int x = 0; x < tex.width; x++)
                {
                    tex.SetPixel(x, y, color);
                }
            }
        }

        /// <summary>
        /// Clipped fill: SetPixelSafe skips pixels outside the texture, and a width or height of
        /// zero or less draws nothing.
        /// </summary>
        private static void FillRect(Texture2D tex, int x, int y, int width, int height, Color color)
        {
            for (int py = y; py < y + height; py++)
            {
                for (int px = x; px < x + width; px++)
                {
                    SetPixelSafe(tex, px, py, color);
                }
            }
        }

        /// <summary>
        /// Four one-pixel lines around a box from (x,y) to (x+width-1, y+height-1); the corner
        /// pixels are set twice.
        /// </summary>
        private static void DrawRect(Texture2D tex, int x, int y, int width, int height, Color color)
        {
            DrawLine(tex, x, y, x + width - 1, y, color);
            DrawLine(tex, x, y + height - 1, x + width - 1, y + height - 1, color);
            DrawLine(tex, x, y, x, y + height - 1, color);
            DrawLine(tex, x + width - 1, y, x + width - 1, y + height - 1, color);
        }

        /// <summary>
        /// Bresenham line that includes both endpoints and works in any direction: err tracks dx
        /// plus the negated dy, and each step moves in x, y or both. E.g. (51,54) to (55,53) sets
        /// (51,54), (52,54), (53,53), (54,53) and (55,53).
        /// </summary>
        private static void DrawLine(Texture2D tex, int x0, int y0, int x1, int y1, Color color)
        {
            int dx = Mathf.Abs(x1 - x0);
            int sx = x0 < x1 ? 1 : -1;
            int dy = -Mathf.Abs(y1 - y0);
            int sy = y0 < y1 ? 1 : -1;
            int err = dx + dy;

            while (true)
            {
                SetPixelSafe(tex, x0, y0, color);
                if (x0 == x1 && y0 == y1)
                {
                    break;
                }

                int e2 = 2 * err;
                if (e2 >= dy)
                {
                    err += dy;
                    x0 += sx;
                }
                if (e2 <= dx)
                {
                    err += dx;
                    y0 += sy;
                }
            }
        }

        /// <summary>
        /// Drops out-of-range coordinates, so shapes that run past the texture's edge are cut off
        /// instead of reaching SetPixel.
        /// </summary>
        private static void SetPixelSafe(Texture2D tex, int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= tex.width || y >= tex.height)
            {
                return;
            }
            tex.SetPixel(x, y, color);
        }
    }
}
