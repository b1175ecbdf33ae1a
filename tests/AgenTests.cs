/*
 * Drives agen through Program.Run with scripted command text, then checks agen's non-public fields
 * by reflection and the pixels its texture holds. Run captures what the loop prints, Get reads a
 * field by name, and Clicks builds click-and-frame pairs. The later tests call agen's public
 * filter, random-table and drawing methods directly, after an empty Run that has still called
 * Awake and Start.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// The jobs of shared/jobs.md through the start's own loop, then the rules they rest on. One class,
/// so the engine stand-in's static frame state is never shared by two tests at once.
/// </summary>
public class AgenTests
{
    /// <summary>
    /// Pixel count of the canvas, used to size the test planes and to index its border.
    /// </summary>
    static readonly int n = agen.m_w * agen.m_h;

    static agen Run(string commands, out string output)
    {
        StringWriter writer = new StringWriter();
        agen a = Program.Run(new StringReader(commands), writer);
        output = writer.ToString();
        return a;
    }

    static string Clicks(int count)
    {
        // Each click needs its own frame, because the loop clears a pending click after one frame;
        // Clicks(2) gives "click\nframes 1\nclick\nframes 1\n", whereas "click\nclick\nframes 1\n"
        // counts once.
        return string.Concat(Enumerable.Repeat("click\nframes 1\n", count));
    }

    static T Get<T>(agen a, string field)
    {
        // Finds only non-public instance fields, and T must be the field's exact type (int for an
        // int field), or the cast throws.
        return (T)typeof(agen).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(a);
    }

    static bool Grey(Color32 p)
    {
        // A frame in which every pixel passes this check counts as uncoloured in
        // Effects_FollowTheClicks.
        return p.r == p.g && p.g == p.b;
    }

    [Fact]
    public void Start_SeedsDotsAndTableThenTheFirstFrameLandsInTheTexture()
    {
        agen a = Run("frames 1\n", out _);
        Assert.Equal(900, Get<int[]>(a, "p_x").Length);
        byte[] table = Get<byte[]>(a, "m_rand");
        // The table holds no 255, and more than 200 distinct values show it is filled rather than
        // constant.
        Assert.True(table.Max() <= 254 && table.Distinct().Count() > 200);
        // More than n − 1800 entries equal to 180 means fewer than 1800 differ from it.
        Assert.True(Get<byte[]>(a, "pix_r").Count(v => v == 180) > n - 2 * 900);
        Assert.All(a.m_tex.GetPixels32(), p => Assert.Equal(1, p.a));
    }

    /// <summary>
    /// Effects 0 and 1 trail black until col_switch (80 to 149 frames), then draw the grey palette,
    /// whose middle level posterises to the dark red 64, 1, 1. Effects 2 to 4 have a black frame;
    /// 2 stays grey, 3 colours after col_switch, 4 from the first frame.
    /// </summary>
    [Theory]
    [InlineData(0, false, true, false)]
    [InlineData(1, false, true, false)]
    [InlineData(2, false, false, true)]
    [InlineData(3, false, true, true)]
    [InlineData(4, true, true, true)]
    public void Effects_FollowTheClicks(int effect, bool colourEarly, bool colourLate, bool blackFrame)
    {
        // 50 lies below and 150 above the whole col_switch range in the summary, so the two runs
        // fall on either side of it whatever value was drawn.
        foreach (int frames in new[] { 50, 150 })
        {
            agen a = Run(Clicks(effect) + "frames " + frames + "\n", out _);
            Assert.Equal(effect, Get<int>(a, "fx"));
            Color32[] frame = a.m_tex.GetPixels32();
            Assert.Equal(frames == 50 ? colourEarly : colourLate, !frame.All(Grey));
            // Column 0, the last column, the first row and the last row; the border counts as
            // black only if each of these pixels has r + g + b equal to 0.
            bool border = Enumerable.Range(0, n).Where(i => i % agen.m_w == 0 || i % agen.m_w == agen.m_w - 1
                || i < agen.m_w || i >= n - agen.m_w).All(i => frame[i].r + frame[i].g + frame[i].b == 0);
            Assert.Equal(blackFrame, border);
            if (effect < 2)
            {
                // Each red value is 255 or lies on a 20-step ladder from 0, 64 or 225: 245 = 225 +
                // 20 and 84 = 64 + 20 pass, as does 100 = 0 + 5 × 20, while 30 fails.
                Assert.All(frame, p => Assert.True(p.r == 255 || new[] { 0, 64, 225 }.Any(l => p.r >= l && (p.r - l) % 20 == 0)));
                Assert.Contains(frame, p => p.r == 245);
            }
        }
    }

    [Fact]
    public void Click_PastEffect4_WrapsTo0AndReseedsInThatFrame()
    {
        // Five click frames step past effect 4, and the fifth frame both wraps and reseeds.
        agen a = Run(Clicks(5), out _);
        Assert.Equal(0, Get<int>(a, "fx"));
        Assert.Equal(0, Get<int>(a, "p_loop"));
        Assert.All(Get<byte[]>(a, "pix_r"), v => Assert.True(v == 180 || v == 0));
        Assert.Contains(a.m_tex.GetPixels32(), p => p.r == 245);
    }

    [Fact]
    public void Reseed_After900Frames()
    {
        // One frame more than 900 puts the run past the reseed.
        agen a = Run("frames 901\n", out _);
        Assert.Equal(0, Get<int>(a, "p_loop"));
        Assert.True(Get<byte[]>(a, "pix_r").Count(v => v != 180) <= 900);
    }

    [Fact]
    public void Escape_QuitsAndTheStartStops()
    {
        // The key is pending, bogus is reported, and the first of the three frames quits, so
        // p_loop is 1 and the save command is never read.
        agen a = Run("key escape\nbogus\nframes 3\nsave never.ppm\n", out string output);
        // WriteLine ends lines with the platform newline, which is normalised here before
        // comparing.
        Assert.Equal("not a command: bogus\nquit\n", output.Replace("\r\n", "\n"));
        Assert.Equal(1, Get<int>(a, "p_loop"));
    }

    [Fact]
    public void OnGUI_LabelsTheSmoothedMsAndFps()
    {
        string file = Path.Combine(Path.GetTempPath(), "agen-label.ppm");
        Run("frames 40\nsave " + file + "\n", out string output);
        // Save echoes the last label drawn, so the two numbers are read from the text OnGUI
        // showed.
        Match m = Regex.Match(output, @"^saved .*: (\S+) ms \((\S+) fps\)");
        Assert.True(m.Success, output);
        double ms = double.Parse(m.Groups[1].Value);
        double fps = double.Parse(m.Groups[2].Value);
        Assert.True(ms > 0);
        // A product near 1000 means ms and fps describe the same frame time, for example 16.7 ms ×
        // 60 fps ≈ 1002.
        Assert.InRange(ms * fps, 900, 1100);
    }

    [Theory]
    [InlineData(960, 180, 480, 269)]
    [InlineData(2000, -50, 639, 359)]
    [InlineData(-10, 800, 0, 0)]
    public void OnGUI_FollowsTheMouseIntoCanvasRowsFromTheTop(int x, int y, int canvasX, int canvasY)
    {
        agen a = Run("mouse " + x + " " + y + "\nframes 1\n", out _);
        Assert.Equal(canvasX, Get<int>(a, "m_x"));
        Assert.Equal(canvasY, Get<int>(a, "m_y"));
    }

    [Fact]
    public void Filters_ConvolveAllButTheFrameAndFilterImClamps()
    {
        agen a = Run("", out _);
        byte[] flat = Enumerable.Repeat((byte)180, n).ToArray();
        byte[] dot = new byte[n];
        dot[10 * agen.m_w + 10] = 200;
        byte[] r = new byte[n], g = new byte[n], b = new byte[n], one = new byte[n];
        a.filter_im(0, agen.m_w, agen.m_h, flat, flat, flat, r, g, b);
        a.filter_im1(0, agen.m_w, agen.m_h, flat, one);
        // A flat 180 input comes back 0 at the outer corners and 180 one pixel inside them, for
        // the three-plane and one-plane filters alike.
        foreach (byte[] plane in new[] { r, g, b, one })
        {
            Assert.Equal(0, plane[0]);
            Assert.Equal(0, plane[n - 1]);
            Assert.Equal(180, plane[agen.m_w + 1]);
            Assert.Equal(180, plane[n - agen.m_w - 2]);
        }
        // A lone 200 under case 3 is asserted to clamp to 255 at its own pixel and to 0 at its
        // right-hand neighbour.
        a.filter_im(3, agen.m_w, agen.m_h, dot, dot, dot, r, g, b);
        Assert.Equal(255, r[10 * agen.m_w + 10]);
        Assert.Equal(0, r[10 * agen.m_w + 11]);
    }

    [Fact]
    public void Filters_OutsideTheirCases_DivideByZero()
    {
        agen a = Run("", out _);
        byte[] p = new byte[n];
        // Case 13 runs for filter_im but is out of range for filter_im1; outside its cases a
        // filter divides an integer by zero.
        a.filter_im(13, agen.m_w, agen.m_h, p, p, p, p, p, p);
        Assert.Throws<DivideByZeroException>(() => a.filter_im(14, agen.m_w, agen.m_h, p, p, p, p, p, p));
        Assert.Throws<DivideByZeroException>(() => a.filter_im1(13, agen.m_w, agen.m_h, p, p));
    }

    [Fact]
    public void GetRnd_WalksTheTableThenRerollsPastTheEnd()
    {
        agen a = Run("", out _);
        byte[] table = Get<byte[]>(a, "m_rand");
        // Reads 1 to 9999 match the table in order, so each call steps one place on from where
        // Start left off; the next read goes past the end.
        for (int i = 1; i < 10000; i++)
        {
            Assert.Equal(table[i], a.m_get_rnd());
        }
        byte next = a.m_get_rnd();
        int pos = Get<int>(a, "m_rpos");
        int step = Get<int>(a, "m_rstep");
        Assert.InRange(pos, 0, 24);
        Assert.InRange(step, 1, 25);
        Assert.Equal(table[pos], next);
        // After the reroll a read returns table[pos], and each later read moves step places
        // further on.
        Assert.Equal(table[pos + step], a.m_get_rnd());
    }

    [Fact]
    public void BlockDrawing_SetsBlocksSquaresAndTheBorder()
    {
        agen a = Run("frames 5\n", out _);
        byte[] r = new byte[n], g = new byte[n], b = new byte[n], d = new byte[n];
        // With row-major index y × m_w + x, a call at (5, 7) fills columns 5 to 6 of rows 7 and 8.
        a.graphs_setpix4(5, 7, r, g, b, 1, 2, 3);
        int[] block = { 7 * agen.m_w + 5, 7 * agen.m_w + 6, 8 * agen.m_w + 5, 8 * agen.m_w + 6 };
        Assert.Equal(block, Enumerable.Range(0, n).Where(i => r[i] == 1 && g[i] == 2 && b[i] == 3));
        // Size 4 at (2, 4) covers columns 2 to 5 of rows 4 to 7, so 16 entries hold 4, including
        // column 5 of row 7; setdep0 then clears them.
        a.graphs_setdep(2, 4, 4, d);
        Assert.Equal(16, d.Count(v => v == 4));
        Assert.Equal(4, d[7 * agen.m_w + 5]);
        a.graphs_setdep0(2, 4, 4, d);
        Assert.All(d, v => Assert.Equal(0, v));

        a.init_zcheck();
        byte[] z = Get<byte[]>(a, "pix_z");
        // Only the outer ring is marked: a 4 by 3 canvas would give 8 + 6 − 4 = 10 entries.
        Assert.Equal(2 * agen.m_w + 2 * agen.m_h - 4, z.Count(v => v == 1));
        Assert.Equal(1, z[n - 1]);
        Assert.Equal(1, z[agen.m_w * 5]);
    }

    /// <summary>
    /// A square merges only when its four quarters hold the pass's size and share one level.
    /// </summary>
    [Fact]
    public void CheckDep_MergesOnlyFourEqualQuarters()
    {
        agen a = Run("", out _);
        byte[] r = new byte[n], d = Enumerable.Repeat((byte)1, n).ToArray();
        // One red 64 at column 3 of row 1 breaks the square at columns 2 to 3 of size 1, so d[2]
        // keeps 1.
        r[agen.m_w + 3] = 64;
        a.graphs_checkdep(r, r, r, d, 0, 64, 225, 1);
        Assert.Equal(2, d[0]);
        Assert.Equal(1, d[2]);
        // At size 2, the square at d[0] cannot merge, since one quarter never merged, while
        // columns 4 to 7 of rows 0 to 3 hold only zeros and become 4.
        a.graphs_checkdep(r, r, r, d, 0, 64, 225, 2);
        Assert.Equal(2, d[0]);
        Assert.Equal(4, d[4]);
        // Sizes 4, 8, 16, 32 and 64 run, and 64 × 2 = 128 still fits in a byte and ends the loop;
        // the square at column 128 then reaches 128.
        for (byte size = 4; size <= 64; size *= 2)
        {
            a.graphs_checkdep(r, r, r, d, 0, 64, 225, size);
        }
        Assert.Equal(128, d[128]);
    }
}
