/*
 * Runs a generative pixel animation on a 640 by 360 software canvas and copies it into a texture
 * every frame. Each Update runs one of five effects, and a mouse click moves to the next one. In
 * every effect, 900 particles walk across the canvas and leave trails in the colour arrays and in
 * an occupancy mask. When a particle reaches a marked cell it bounces or turns. The snake01
 * effects then reduce the canvas to three levels, merge uniform aligned squares into blocks and
 * outline them, while the xsnake01 effects pass it through 3x3 convolution kernels. p_loop counts
 * frames, and once it passes p_maxloop the active effect's init method repaints the canvas and
 * respawns the particles.
 */
using UnityEngine;
public class agen : MonoBehaviour
{
    /// <summary>
    /// Not assigned in this class, so it must be set from outside before Start. update_screen needs
    /// it to hold exactly m_w * m_h pixels.
    /// </summary>
    public Texture2D m_tex;
    /// <summary>
    /// Smoothed frame time in seconds, kept as a running average by Update and shown by OnGUI.
    /// </summary>
    float deltaTime = 0.0f;
    /// <summary>
    /// Index of the active effect, 0 to maxfx. Update advances it on each left click.
    /// </summary>
    int fx = 0;
    int maxfx = 4;
    /// <summary>
    /// Start at 11 but OnGUI overwrites both with the screen size on every call, so they only mean
    /// something after the first OnGUI.
    /// </summary>
    static public int w = 11;
    static public int h = 11;
    /// <summary>
    /// Canvas size. Every per-pixel array below has 230400 = 640 * 360 entries, so changing these
    /// means resizing those arrays too.
    /// </summary>
    static public int m_w = 640;
    static public int m_h = 360;
    /// <summary>
    /// Counts OnGUI calls, not frames, since the last mouse movement. Unity can call OnGUI several
    /// times per frame.
    /// </summary>
    int mouse_notmoved = 0;
    int m_x = 0;
    int m_y = 0;
    int om_x = 0;
    int om_y = 0;
    int pixels_moved = 0;
    /// <summary>
    /// Working canvas, one byte per channel, row-major with index y * m_w + x.
    /// </summary>
    byte[] pix_r= new byte[230400];
    byte[] pix_g= new byte[230400];
    byte[] pix_b= new byte[230400];
    /// <summary>
    /// Occupancy mask: 1 for the border frame and for every cell a particle has left; 0 elsewhere.
    /// </summary>
    byte[] pix_z= new byte[230400];
    int m_rpos = 0;
    int m_rando = 10000;
    int m_rstep = 1;
    /// <summary>
    /// Pool of random bytes filled by init_rnd and read by m_get_rnd.
    /// </summary>
    byte[] m_rand = new byte[10000];
    /// <summary>
    /// Frames since the last reset. Reaching p_maxloop + 1 triggers the active init method.
    /// </summary>
    int p_loop = 0;
    int p_max = 900;
    int p_maxloop = 900;
    /// <summary>
    /// Per-particle state arrays of length 1, replaced in Awake by arrays of length p_max.
    /// </summary>
    int[] p_x = new int[1];
    int[] p_y = new int[1];
    int[] p_xs = new int[1];
    int[] p_ys = new int[1];
    /// <summary>
    /// Movement mode. snake01 uses 0 (vertical) or 1 (horizontal); xsnake01 uses 0 to 7 for the
    /// eight directions.
    /// </summary>
    int[] p_m = new int[1];
    int[] p_l = new int[1];
    /// <summary>
    /// Palette index 0 to 2, picking the (r1,g1,b1), (r2,g2,b2) or (r3,g3,b3) trail colour.
    /// </summary>
    int[] p_col = new int[1];
    int filt_a = 0;
    int filt_b = 0;
    int filt_c = 0;
    /// <summary>
    /// Three trail colours, overwritten by each init method.
    /// </summary>
    int r1 = 255;
    int g1 = 255;
    int b1 = 0;
    int b2 = 220;
    int r2 = 0;
    int g2 = 0;
    int r3 = 220;
    int g3 = 0;
    int b3 = 0;
    /// <summary>
    /// Output of go_cubes01: the canvas reduced to three levels, plus block outlines.
    /// </summary>
    byte[] px_r= new byte[230400];
    byte[] px_g= new byte[230400];
    byte[] px_b= new byte[230400];
    /// <summary>
    /// Side length of the aligned square block each pixel belongs to, built up by graphs_checkdep.
    /// </summary>
    byte[] px_d= new byte[230400];
    /// <summary>
    /// Top-left corner and side length of each block found by go_cubes01, filled up to its local
    /// count cc.
    /// </summary>
    int[] box_x= new int[230400];
    int[] box_y= new int[230400];
    int[] box_w= new int[230400];
    /// <summary>
    /// Frame count after which particles draw palette colours instead of black.
    /// </summary>
    int col_switch = 50;

    #region main loop
    /// <summary>
    /// Resizes the particle arrays to p_max before Start initialises them.
    /// </summary>
    void Awake()
    {
      p_x = new int[p_max];
      p_y = new int[p_max];
      p_xs = new int[p_max];
      p_ys = new int[p_max];
      p_m = new int[p_max];
      p_l = new int[p_max];
      p_col = new int[p_max];
    }
    void Start()
    {
        // Fills the random pool and sets up snake01, which matches fx starting at 0.
        init_rnd(m_rando, m_rand);
        init_snake01();
    }
    void Update()
    {
      // Moves the average 10% toward the latest frame time. Example: at 0.016 s, a 0.026 s frame
      // gives 0.016 + 0.001 = 0.017.
      deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
      if (Input.GetMouseButtonDown(0))
      {
        fx++;
        if (fx > maxfx)
        {
          fx = 0;
        }
        // Forcing p_loop to p_maxloop means the next do_ call raises it to 901, exceeds the limit
        // and runs that effect's init. A newly chosen effect therefore always starts on a fresh
        // canvas.
        p_loop = p_maxloop;
      }
      // fx 0 and 1 run snake01 with grey or full-colour trails; fx 2 to 4 run xsnake01 with states
      // 0 to 2.
      switch (fx)
      {
        case 0:
          do_snake01(0);
          break;
        case 1:
          do_snake01(1);
          break;
        case 2:
          do_xsnake01(0);
          break;
        case 3:
          do_xsnake01(1);
          break;
        case 4:
          do_xsnake01(2);
          break;
      }
      if (Input.GetKey("escape"))
      {
          Application.Quit();
      }
    }
    void OnGUI()
    {
      w = Screen.width;
      h = Screen.height;
      GUIStyle style = new GUIStyle();
      // Label strip 2% of the screen tall, with the font size scaled to the screen height.
      Rect rect = new Rect(0, 0, w, h * 2 / 100);
      style.alignment = TextAnchor.UpperLeft;
      style.fontSize = h / 60;
      style.normal.textColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
      float msec = deltaTime * 1000.0f;
      float fps = 1.0f / deltaTime;
      GUI.Label(rect, string.Format("{0:0.0} ms ({1:0} fps)", msec, fps), style);
      // Scales screen pixels to canvas pixels. Example: on a 1920-wide screen, a mouse x of 960
      // gives 640 / 1920 * 960 = 320.
      m_x = (int) ((float) m_w / w * Input.mousePosition.x);
      m_y = (int) ((float) m_h / h * Input.mousePosition.y);
      if(om_x !=  m_x || om_y != m_y)
      {
          // Absolute deltas feed a Euclidean distance that is truncated to int. A one-pixel
          // diagonal move gives sqrt(2) = 1.41 and adds 1.
          int d_x,d_y;
          if (om_x >= m_x)
          {
              d_x = om_x - m_x;
          }
          else
          {
              d_x = m_x - om_x;
          }
          if (om_y >= m_y)
          {
              d_y = om_y - m_y;
          }
          else
          {
              d_y = m_y - om_y;
          }
          int dis = (int)Mathf.Sqrt(d_x * d_x + d_y * d_y);
          pixels_moved += dis;
          om_x = m_x;
          om_y = m_y;
          mouse_notmoved = 0;
      }
      else
      {
          mouse_notmoved++;
      }
      // Clamping happens after the movement check, so pixels_moved uses unclamped positions. The
      // last line flips m_y because Input.mousePosition counts y from the bottom of the screen.
      if (m_x >= m_w) m_x = m_w-1;
      if (m_x < 0) m_x = 0;
      if (m_y >= m_h) m_y = m_h-1;
      if (m_y < 0) m_y = 0;
      m_y = m_h - 1 - m_y;

    }
    #endregion main loop
    #region snake01
    /// <summary>
    /// Resets the mask, paints the canvas grey 180, respawns every particle with random position,
    /// direction, axis and colour index, and sets a grey palette.
    /// </summary>
    public void init_snake01()
    {
      init_zcheck();
      // A grey of 180 sums to 540, above the 480 threshold in go_cubes01, so the untouched
      // background shows as the top level.
      for (int c = 0; c < m_w*m_h; c++)
      {
          pix_r[c] = 180;
      }
      System.Array.Copy(pix_r,pix_g, m_w * m_h);
      System.Array.Copy(pix_r,pix_b, m_w * m_h);

      for (int d= 0; d < p_max; d++)
      {
        // The integer Random.Range excludes its maximum, so x is 1 to 638 and y is 1 to 358:
        // always inside the marked border.
        p_x[d] = Random.Range(1, m_w - 1);
        p_y[d] = Random.Range(1, m_h - 1);
        if (Random.Range(0, 2) == 0)
        {
          p_xs[d] = 1;
        }
        else
        {
          p_xs[d] = -1;
        }
        if (Random.Range(0, 2) == 0)
        {
          p_ys[d] = 1;
        }
        else
        {
          p_ys[d] = -1;
        }
        // 0 means the particle starts moving vertically, 1 horizontally.
        p_m[d] = Random.Range(0, 2);
        p_l[d] = 0;
        p_col[d] = Random.Range(0, 3);
      }
      filt_a = Random.Range(0, 13);
      filt_b = Random.Range(0, 13);
      filt_c = Random.Range(0, 13);
      // Greys 0, 100 and 120. In go_cubes01 black falls into the lowest level, and 100 and 120
      // (sums 300 and 360) into the middle level.
      r1 = 0;
      g1 = 0;
      b1 = 0;
      r2 = 100;
      g2 = 100;
      b2 = 100;
      r3 = 120;
      g3 = 120;
      b3 = 120;

      // Trails stay black for the first 80 to 149 frames.
      col_switch = Random.Range(80, 150);
    }
    /// <summary>
    /// Advances every particle one cell on its current axis, paints it, marks its previous cell in
    /// the mask, then renders the canvas through go_cubes01. state 0 uses each palette colour's red
    /// value as a grey, and state 1 uses the full colour.
    /// </summary>
    public void do_snake01(int state)
    {
      p_loop++;
      if (p_loop > p_maxloop)
      {
        p_loop = 0;
        init_snake01();
      }

      int col_r = 0;
      int col_g = 0;
      int col_b = 0;
      for (int i = 0; i < p_max; i++)
      {
        // pos is the cell before the move. Marking it only after drawing keeps the particle's
        // current cell out of the mask until it leaves.
        int pos = p_y[i] * m_w + p_x[i];
        p_l[i]++;
        if (p_m[i] == 1)
        {
          p_x[i] += p_xs[i];
          // Only one side is range-checked per axis; the marked border row or column stops the
          // other side.
          if (p_x[i] >= m_w)
          {
            p_x[i] -= p_xs[i];
          }
          if (p_x[i] <= 0)
          {
            p_x[i] -= p_xs[i];
          }
          // On hitting a marked cell the particle steps back, reverses its x direction and
          // switches to vertical movement. Example: moving right from x = 5 into a marked x = 6
          // returns it to 5 with p_xs = -1 and p_m = 0.
          if (pix_z[p_y[i] * m_w + p_x[i]] == 1)
          {
            p_x[i] -= p_xs[i];
            p_xs[i] = -p_xs[i];
            p_m[i] = 0;

          }
        }
        else
        {
          p_y[i] += p_ys[i];
          if (p_y[i] >= m_h)
          {
            p_y[i] -= p_ys[i];
          }
          if (p_y[i] <= 0)
          {
            p_y[i] -= p_ys[i];
          }
          if (pix_z[p_y[i] * m_w + p_x[i]] == 1)
          {
            p_y[i] -= p_ys[i];
            p_ys[i] = -p_ys[i];
            p_m[i] = 1;
          }
        }
        // col_r, col_g and col_b start at 0 and only change after col_switch frames, so earlier
        // trails are drawn black.
        if (p_loop > col_switch && state == 0)
        {
          if (p_col[i] == 0)
          {
            col_r = r1;
            col_g = r1;
            col_b = r1;
          }
          else if (p_col[i] == 1)
          {
            col_r = r2;
            col_g = r2;
            col_b = r2;
          }
          else if (p_col[i] == 2)
          {
            col_r = r3;
            col_g = r3;
            col_b = r3;
          }
        }
        if (p_loop > col_switch && state == 1)
        {
          if (p_col[i] == 0)
          {
            col_r = r1;
            col_g = g1;
            col_b = b1;
          }
          else if (p_col[i] == 1)
          {
            col_r = r2;
            col_g = g2;
            col_b = b2;
          }
          else if (p_col[i] == 2)
          {
            col_r = r3;
            col_g = g3;
            col_b = b3;
          }
        }
        draw_point(p_x[i], p_y[i], (byte)col_r, (byte)col_g, (byte)col_b);
        pix_z[pos] = 1;
      }
      // Thresholds 50 and 160 per channel give sum cut-offs of 150 and 480.
      go_cubes01(50, 160);
    }
    /// <summary>
    /// Reduces the canvas to three levels by channel sum, finds uniform aligned squares of size 1
    /// to 128, and adds a brightened outline around every block of side 2 or more. The result goes
    /// to the texture; pix_* are left unchanged.
    /// </summary>
    public void go_cubes01(int tresh1, int tresh2)
    {
        // Comparing the sum of three channels against three times each threshold applies the
        // thresholds to the channel mean. Sums up to 150 give the low level, up to 480 the middle
        // level, and above that the high level.
        int temp1 = tresh1*3;
        int temp2 = tresh2*3;

        byte minr = 0;
        byte ming = 0;
        byte minb = 0;

        // The three levels differ in red (0, 64, 225), which lets graphs_checkdep compare levels
        // by the red channel alone.
        byte midr = 64;
        byte midg = 1;
        byte midb = 1;

        byte maxr = 225;
        byte maxg = 225;
        byte maxb = 225;


        for (int i = 0; i < m_h*m_w; i++)
        {
            int temp = pix_r[i] + pix_g[i] + pix_b[i];
            if (temp <= temp1)
            {
                px_r[i] = minr;
                px_g[i] = ming;
                px_b[i] = minb;
            }
            else if (temp > temp1 && temp <= temp2)
            {
                px_r[i] = midr;
                px_g[i] = midg;
                px_b[i] = midb;
            }
            else
            {
                px_r[i] = maxr;
                px_g[i] = maxg;
                px_b[i] = maxb;
            }
        }
        // Every pixel starts as its own 1x1 block.
        for (int i = 0; i < m_w * m_h; i++)
        {
            px_d[i] = 1;
        }
        // The passes must run in increasing order. Each pass merges only four equal blocks
        // produced by the previous one, so blocks grow 2, 4, … up to 128.
        graphs_checkdep(px_r,px_g,px_b,px_d,minr,midr,maxr,1);
        graphs_checkdep(px_r,px_g,px_b,px_d,minr,midr,maxr,2);
        graphs_checkdep(px_r,px_g,px_b,px_d,minr,midr,maxr,4);
        graphs_checkdep(px_r,px_g,px_b,px_d,minr,midr,maxr,8);
        graphs_checkdep(px_r,px_g,px_b,px_d,minr,midr,maxr,16);
        graphs_checkdep(px_r,px_g,px_b,px_d,minr,midr,maxr,32);
        graphs_checkdep(px_r,px_g,px_b,px_d,minr,midr,maxr,64);
        // Blocks are aligned, so in a raster scan the first non-zero cell met is the top-left
        // corner of its block. Clearing the block afterwards makes the scan skip the rest of its
        // cells.
        int cc = 0;
        for (int yy = 0; yy < m_h; yy++)
        {
            for (int xx = 0; xx < m_w; xx++)
            {
                int xy = yy * m_w + xx;
                byte dep = px_d[xy];
                if (dep > 0)
                {
                    box_x[cc] = xx;
                    box_y[cc] = yy;
                    box_w[cc] = dep;
                    cc++;
                    graphs_setdep0(xx, yy, dep,px_d);
                }
            }
        }

        // Adds 20 to each channel along the outline, saturating at 255. The bottom and right lines
        // lie at y + w and x + w, one cell past the block. add_point drops any part that falls
        // outside the canvas.
        for (int q = 0; q < cc; q++)
        {
            if (box_w[q] > 1)
            {
                for (int t = box_x[q]; t < box_x[q] + box_w[q]; t++)
                {
                    add_point(t, box_y[q], 20, 20, 20,px_r,px_g,px_b);
                    add_point(t, box_y[q] + box_w[q], 20, 20, 20,px_r,px_g,px_b);
                }
                for (int t = box_y[q]; t < box_y[q] + box_w[q]; t++)
                {
                    add_point(box_x[q], t, 20, 20, 20,px_r,px_g,px_b);
                    add_point(box_x[q] + box_w[q], t, 20, 20, 20,px_r,px_g,px_b);
                }
            }
        }
      update_screen(px_r, px_g, px_b);
    }
    /// <summary>
    /// Merges four neighbouring num1-sized squares into one num2 = 2 * num1 square when all four
    /// have already reached size num1 and hold the same level. num1 must be at most 64 so that num2
    /// still fits in a byte.
    /// </summary>
    public void graphs_checkdep(byte[] px_r,byte[] px_g,byte[] px_b,byte[] px_d, byte minr, byte midr, byte maxr,byte num1)
    {
        byte num2 = (byte)(num1 * 2);
        // The bound excludes the last full square on each axis. For num2 = 2, xx stops at 636, so
        // columns 638 and 639 never merge; rows 358 and 359 likewise.
        for (int yy = 0; yy < m_h - num2; yy += num2)
        {
            for (int xx = 0; xx < m_w - num2; xx += num2)
            {
                int xy1 = yy * m_w + xx;
                int xy2 = (yy + num1) * m_w + xx;
                // Checking only each quadrant's top-left depth is enough because graphs_setdep
                // writes the depth into every cell of a merged block.
                if (px_d[xy1] == num1 &&
                    px_d[xy1 + num1] == num1 &&
                    px_d[xy2] == num1 &&
                    px_d[xy2 + num1] == num1)
                {
                    // Quadrants that reached size num1 are uniform, so one red value each stands
                    // for the whole quadrant.
                    byte val1 = px_r[xy1];
                    byte val2 = px_r[xy1 + num1];
                    byte val3 = px_r[xy2];
                    byte val4 = px_r[xy2 + num1];
                    int a = 0;
                    int b = 0;
                    int c = 0;
                    if (val1 == minr)
                    {
                        a++;
                    }
                    if (val2 == minr)
                    {
                        a++;
                    }
                    if (val3 == minr)
                    {
                        a++;
                    }
                    if (val4 == minr)
                    {
                        a++;
                    }
                    if (val1 == midr)
                    {
                        b++;
                    }
                    if (val2 == midr)
                    {
                        b++;
                    }
                    if (val3 == midr)
                    {
                        b++;
                    }
                    if (val4 == midr)
                    {
                        b++;
                    }
                    if (val1 == maxr)
                    {
                        c++;
                    }
                    if (val2 == maxr)
                    {
                        c++;
                    }
                    if (val3 == maxr)
                    {
                        c++;
                    }
                    if (val4 == maxr)
                    {
                        c++;
                    }
                    // At most one of a, b and c can reach 4, so a square is set at most once.
                    if (a == 4)
                    {
                        graphs_setdep(xx, yy, num2,px_d);
                    }
                    if (b == 4)
                    {
                        graphs_setdep(xx, yy, num2,px_d);
                    }
                    if (c == 4)
                    {
                        graphs_setdep(xx, yy, num2,px_d);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Writes num into every cell of the num by num square at (x, y). There is no bounds check, so
    /// callers keep the square inside the canvas.
    /// </summary>
    public void graphs_setdep(int x, int y, byte num, byte[] dp)
    {
        for (int yy = y; yy < y + num; yy++)
        {
            int xy = (yy * m_w);
            for (int xx = x; xx < x + num; xx++)
            {
                dp[xy + xx] = num;
            }
        }
    }
    /// <summary>
    /// Clears a block's depth cells so the raster scan in go_cubes01 does not report the block
    /// again.
    /// </summary>
    public void graphs_setdep0(int x, int y, byte num, byte[] dp)
    {
        for (int yy = y; yy < y + num; yy++)
        {
            int xy = (yy * m_w);
            for (int xx = x; xx < x + num; xx++)
            {
                dp[xy + xx] = 0;
            }
        }
    }
    /// <summary>
    /// Writes one colour into the 2x2 square at (x, y) to (x + 1, y + 1) without bounds checks, so
    /// x must be below m_w - 1 and y below m_h - 1.
    /// </summary>
    public void graphs_setpix4(int x, int y, byte[] pr , byte[] pg, byte[] pb, byte r, byte g, byte b)
    {
        int xy = (y * m_w) + x;
        pr[xy] = r;
        pg[xy] = g;
        pb[xy] = b;
        pr[xy + 1] = r;
        pg[xy + 1] = g;
        pb[xy + 1] = b;
        xy = (y+1) * m_w +x;
        pr[xy] = r;
        pg[xy] = g;
        pb[xy] = b;
        pr[xy + 1] = r;
        pg[xy + 1] = g;
        pb[xy + 1] = b;
    }
    #endregion snake01
    #region xsnake01
    /// <summary>
    /// Same reset as init_snake01, but with a random grey background, eight movement modes and a
    /// random palette whose third colour is grey.
    /// </summary>
    public void init_xsnake01()
    {
      init_zcheck();
      // Values 50 to 254, written equally to all three channels.
      byte temp = (byte)(Random.Range(50, 255));
      for (int c = 0; c < m_w * m_h; c++)
      {
          pix_r[c] = temp;
      }
      System.Array.Copy(pix_r,pix_g, m_w * m_h);
      System.Array.Copy(pix_r,pix_b, m_w * m_h);

      for (int d = 0; d < p_max; d ++)
      {
        p_x[d] = Random.Range(1, m_w - 1);
        p_y[d] = Random.Range(1, m_h - 1);
        if (Random.Range(0, 2) == 0)
        {
          p_xs[d] = 1;
        }
        else
        {
          p_xs[d] = -1;
        }
        if (Random.Range(0, 2) == 0)
        {
          p_ys[d] = 1;
        }
        else
        {
          p_ys[d] = -1;
        }
        // Modes 0 to 7, one per direction in the table in do_xsnake01.
        p_m[d] = Random.Range(0, 8);
        p_l[d] = 0;
        p_col[d] = Random.Range(0, 3);
      }
      filt_a = Random.Range(0, 13);
      filt_b = Random.Range(0, 13);
      filt_c = Random.Range(0, 13);
      // Channel values 0 to 254.
      r1 = Random.Range(0, 255);
      g1 = Random.Range(0, 255);
      b1 = Random.Range(0, 255);
      r2 = Random.Range(0, 255);
      g2 = Random.Range(0, 255);
      b2 = Random.Range(0, 255);
      r3 = Random.Range(0, 255);
      g3 = r3;
      b3 = r3;

      col_switch = Random.Range(80, 150);
    }
    /// <summary>
    /// Moves every particle one cell in one of eight directions, paints and marks trails like
    /// do_snake01, then shows a convolved copy of the canvas. state 0 and 1 pick grey or
    /// full-colour trails after col_switch frames, and state 2 uses full colour from the first
    /// frame and applies two kernels.
    /// </summary>
    public void do_xsnake01(int state)
    {
      // Fresh zeroed buffers on every call. filter_im writes only interior pixels, so the
      // one-pixel frame of the displayed image stays black.
      byte[] buf_r1 = new byte[m_w * m_h];
      byte[] buf_g1 = new byte[m_w * m_h];
      byte[] buf_b1 = new byte[m_w * m_h];

      byte[] buf_r2 = new byte[m_w * m_h];
      byte[] buf_g2 = new byte[m_w * m_h];
      byte[] buf_b2 = new byte[m_w * m_h];
      p_loop++;
      if (p_loop > p_maxloop)
      {
        p_loop = 0;
        init_xsnake01();
      }
      int col_r = 0;
      int col_g = 0;
      int col_b = 0;
      for (int i = 0; i < p_max; i++)
      {
        int pos = p_y[i] * m_w + p_x[i];
        p_l[i]++;
        // Relative to the particle's signed steps, modes are: 0 +x, 1 −x, 2 +y, 3 −y, 4 +x+y, 5
        // −x+y, 6 +x−y, 7 −x−y. Covering both signs means p_xs and p_ys never need to flip here.
        if (p_m[i] == 0)
        {
          p_x[i] += p_xs[i];
          if (p_x[i] >= m_w)
          {
            p_x[i] -= p_xs[i];
          }
          // On a marked cell the move is undone and a new random mode is drawn. The same mode can
          // come up again and retry next frame.
          if (pix_z[p_y[i] * m_w + p_x[i]] == 1)
          {
            p_x[i] -= p_xs[i];
            p_m[i] = Random.Range(0, 8);
          }
        }
        else if (p_m[i] == 1)
        {
          p_x[i] -= p_xs[i];
          if (p_x[i] <= 0)
          {
            p_x[i] += p_xs[i];
          }
          if (pix_z[p_y[i] * m_w + p_x[i]] == 1)
          {
            p_x[i] += p_xs[i];
            p_m[i] = Random.Range(0, 8);
          }
        }
        else if (p_m[i] == 2)
        {
          p_y[i] += p_ys[i];
          if (p_y[i] >= m_h)
          {
            p_y[i] -= p_ys[i];
          }
          if (pix_z[p_y[i] * m_w + p_x[i]] == 1)
          {
            p_y[i] -= p_ys[i];
            p_m[i] = Random.Range(0, 8);
          }
        }
        else if (p_m[i] == 3)
        {
          p_y[i] -= p_ys[i];
          if (p_y[i] <= 0)
          {
            p_y[i] += p_ys[i];
          }
          if (pix_z[p_y[i] * m_w + p_x[i]] == 1)
          {
            p_y[i] += p_ys[i];
            p_m[i] = Random.Range(0, 8);
          }
        }
        else if (p_m[i] == 4)
        {
          p_x[i] += p_xs[i];
          p_y[i] += p_ys[i];
          if (p_x[i] >= m_w)
          {
            p_x[i] -= p_xs[i];
          }
          if (p_y[i] >= m_h)
          {
            p_y[i] -= p_ys[i];
          }
          if (pix_z[p_y[i] * m_w + p_x[i]] == 1)
          {
            p_x[i] -= p_xs[i];
            p_y[i] -= p_ys[i];
            p_m[i] = Random.Range(0, 8);
          }
        }
        else if (p_m[i] == 5)
        {
          p_x[i] -= p_xs[i];
          p_y[i] += p_ys[i];
          if (p_x[i] <= 0)
          {
            p_x[i] += p_xs[i];
          }
          if (p_y[i] >= m_h)
          {
            p_y[i] -= p_ys[i];
          }
          if (pix_z[p_y[i] * m_w + p_x[i]] == 1)
          {
            p_x[i] += p_xs[i];
            p_y[i] -= p_ys[i];
            p_m[i] = Random.Range(0, 8);
          }
        }
        else if (p_m[i] == 6)
        {
          p_x[i] += p_xs[i];
          p_y[i] -= p_ys[i];
          if (p_x[i] >= m_w)
          {
            p_x[i] -= p_xs[i];
          }
          if (p_y[i] <= 0)
          {
            p_y[i] += p_ys[i];
          }
          if (pix_z[p_y[i] * m_w + p_x[i]] == 1)
          {
            p_x[i] -= p_xs[i];
            p_y[i] += p_ys[i];
            p_m[i] = Random.Range(0, 8);
          }
        }
        else if (p_m[i] == 7)
        {
          p_x[i] -= p_xs[i];
          p_y[i] -= p_ys[i];
          if (p_x[i] <= 0)
          {
            p_x[i] += p_xs[i];
          }
          if (p_y[i] <= 0)
          {
            p_y[i] += p_ys[i];
          }
          if (pix_z[p_y[i] * m_w + p_x[i]] == 1)
          {
            p_x[i] += p_xs[i];
            p_y[i] += p_ys[i];
            p_m[i] = Random.Range(0, 8);
          }
        }
        if (p_loop > col_switch && state == 0)
        {
          if (p_col[i] == 0)
          {
            col_r = r1;
            col_g = r1;
            col_b = r1;
          }
          else if (p_col[i] == 1)
          {
            col_r = r2;
            col_g = r2;
            col_b = r2;
          }
          else if (p_col[i] == 2)
          {
            col_r = r3;
            col_g = r3;
            col_b = r3;
          }
        }
        if ((p_loop > col_switch && state == 1) || state == 2)
        {
          if (p_col[i] == 0)
          {
            col_r = r1;
            col_g = g1;
            col_b = b1;
          }
          else if (p_col[i] == 1)
          {
            col_r = r2;
            col_g = g2;
            col_b = b2;
          }
          else if (p_col[i] == 2)
          {
            col_r = r3;
            col_g = g3;
            col_b = b3;
          }
        }

        draw_point(p_x[i], p_y[i], (byte)col_r, (byte)col_g, (byte)col_b);
        pix_z[pos] = 1;
      }
      // Filtering reads pix_* and writes the buffers, so the raw trails keep building up
      // unfiltered.
      if (state == 0 || state == 1)
      {
        filter_im(1, m_w, m_h, pix_r, pix_g, pix_b, buf_r1, buf_g1, buf_b1);
        update_screen(buf_r1, buf_g1, buf_b1);
      }
      else if (state == 2)
      {
        // Applies filter_gridd first, then filter_shoufsharp to its result.
        filter_im(8, m_w, m_h, pix_r, pix_g, pix_b, buf_r1, buf_g1, buf_b1);
        filter_im(1, m_w, m_h, buf_r1, buf_g1, buf_b1, buf_r2, buf_g2, buf_b2);
        update_screen(buf_r2, buf_g2, buf_b2);
      }
    }
    #endregion xsnake01
    #region general


    /// <summary>
    /// Fills size bytes with values 0 to 254. size must not exceed the buffer length.
    /// </summary>
    void init_rnd(int size, byte[] buffer)
    {
        for (int i = 0; i < size; i++)
        {
            buffer[i] = (byte)Random.Range(0, 255);
        }
    }
    /// <summary>
    /// Walks the pool in steps of m_rstep. On passing the end, it picks a new step of 1 to 25 and a
    /// start of 0 to 24. Example: at 9998 with step 3, the position becomes 10001, so it resets
    /// before reading.
    /// </summary>
    public byte m_get_rnd()
    {
        m_rpos += m_rstep;
        if (m_rpos >= m_rando)
        {
            m_rstep = Random.Range(0, 25) + 1;
            m_rpos = Random.Range(0, 25);
        }
        return m_rand[m_rpos];
    }

    /// <summary>
    /// Packs the three channel arrays into Color32 pixels in the same row-major order and uploads
    /// them to m_tex.
    /// </summary>
    void update_screen(byte[] p_r ,byte[] p_g, byte[] p_b)
    {
       Color32[] data = new Color32[m_w * m_h];
       // Alpha is 1 out of 255 for every pixel.
       Color32 col = new Color32(0, 0, 0, 1);

       for (int i = 0; i < m_w * m_h; i++)
       {
           col.r = p_r[i];
           col.g = p_g[i];
           col.b = p_b[i];
           data[i] = col;
       }
       // SetPixels32 needs an array of exactly the texture's pixel count. Apply sends the change
       // to the GPU.
       m_tex.SetPixels32(data);
       m_tex.Apply();

    }
    /// <summary>
    /// Overwrites one canvas pixel and ignores coordinates outside the canvas.
    /// </summary>
    void draw_point(int x, int y, byte r, byte g, byte b)
    {
      if (x > -1 && y > -1 && x < m_w && y < m_h)
      {
        int pos = y * m_w + x;
        pix_r[pos] = r;
        pix_g[pos] = g;
        pix_b[pos] = b;
      }
    }
      /// <summary>
      /// Adds a colour to one pixel of the given arrays, capping each channel at 255. Out-of-canvas
      /// coordinates are ignored.
      /// </summary>
      void add_point(int x, int y, byte r, byte g, byte b,byte[] pr, byte[] pg, byte[] pb)
      {
      if (x > -1 && y > -1 && x < m_w && y < m_h)
      {
        int pos = y * m_w + x;
        int col_r = pr[pos] + r;
        int col_g = pg[pos] + g;
        int col_b = pb[pos] + b;
            if (col_r > 255)
          {
              pr[pos] = 255;
          }
          else
          {
            pr[pos] = (byte)col_r;
          }
            if (col_g > 255)
        {
                pg[pos] = 255;
            }
            else
            {
                pg[pos] = (byte)col_g;
            }
            if (col_b > 255)
            {
                pb[pos] = 255;
            }
            else
            {
                pb[pos] = (byte)col_b;
            }
        }
    }
    #endregion general

    /// <summary>
    /// Loads the 3x3 kernel for filt (weights in m[0..8], divisor in m[9]) and convolves every
    /// interior pixel from p_* into b_*. filt must be 0 to 13; any other value leaves the divisor
    /// at 0. Rows are indexed with m_w, so w and h should equal the canvas size.
    /// </summary>
    public void filter_im(int filt, int w, int h, byte[] p_r, byte[] p_g, byte[] p_b, byte[] b_r,byte[] b_g, byte[] b_b)
    {
        int[] m = new int[10];
        switch(filt)
        {
            case 0:
                filter_gauss01(m);
                break;
            case 1:
                filter_shoufsharp(m);
                break;
            case 2:
                filter_shifter(m);
                break;
            case 3:
                filter_laplace(m);
                break;
            case 4:
                filter_horshift(m);
                break;
            case 5:
                filter_hofflight(m);
                break;
            case 6:
                filter_xhoff(m);
                break;
            case 7:
                filter_laplace2(m);
                break;
            case 8:
                filter_gridd(m);
                break;
            case 9:
                filter_gridh(m);
                break;
            case 10:
                filter_xgrad(m);
                break;
            case 11:
                filter_huhx(m);
                break;
            case 12:
                filter_moo(m);
                break;
            case 13:
                filter_hofflight2(m);
                break;
        }
        // Skipping the outer one-pixel frame keeps every neighbour index inside the arrays; those
        // target pixels keep their previous values.
        for (int y = 1; y < h-1; y++)
        {
            for (int x = 1; x < w-1; x++)
            {
                filter_buf(x, y , m_w, m, p_r, p_g, p_b, b_r, b_g, b_b);
            }
        }
    }
    /// <summary>
    /// Weights the 3x3 neighbourhood centred on (x, y) and stores the result in tr, tg and tb.
    /// </summary>
    public void filter_buf(int x, int y,int w, int[] matrix, byte[] r ,byte[] g , byte[] b, byte[] tr, byte[] tg, byte[] tb)
    {
        int cur_r = 0;
        int cur_g = 0;
        int cur_b = 0;
        for (int yy = 0; yy < 3; yy++)
        {
            for (int xx = 0; xx < 3; xx++)
            {
                int pos = (y + yy - 1) * w + (x + xx - 1);
                int val = matrix[yy * 3 + xx];
                cur_r += (val * r[pos]);
                cur_g += (val * g[pos]);
                cur_b += (val * b[pos]);
            }
        }
        int xy = y * w + x;
        // Integer division truncates toward zero before clamping. Example with filter_gridh on
        // flat 180: 180 * 4 / 6 = 120.
        cur_r = cur_r / matrix[9];
        cur_g = cur_g / matrix[9];
        cur_b = cur_b / matrix[9];
        if (cur_r > 255)
        {
            cur_r = 255;
        }
        if (cur_g > 255)
        {
            cur_g = 255;
        }
        if (cur_b > 255)
        {
            cur_b = 255;
        }
        if (cur_r < 0)
        {
            cur_r = 0;
        }
        if (cur_g < 0)
        {
            cur_g = 0;
        }
        if (cur_b < 0)
        {
            cur_b = 0;
        }
        tr[xy] = (byte)cur_r;
        tg[xy] = (byte)cur_g;
        tb[xy] = (byte)cur_b;
    }

    /// <summary>
    /// Single-channel version of filter_im, accepting filt 0 to 12 only, with filter_buf1 doing the
    /// per-pixel work.
    /// </summary>
    public void filter_im1(int filt, int w, int h, byte[] p_g, byte[] b_g)
    {
        int[] m = new int[10];
        switch (filt)
        {
            case 0:
                filter_gauss01(m);
                break;
            case 1:
                filter_shoufsharp(m);
                break;
            case 2:
                filter_shifter(m);
                break;
            case 3:
                filter_laplace(m);
                break;
            case 4:
                filter_horshift(m);
                break;
            case 5:
                filter_hofflight(m);
                break;
                case 6:
                filter_xhoff(m);
                break;
            case 7:
                filter_laplace2(m);
                break;
            case 8:
                filter_gridd(m);
                break;
            case 9:
                filter_gridh(m);
                break;
            case 10:
                filter_xgrad(m);
                break;
            case 11:
                filter_huhx(m);
                break;
            case 12:
                filter_moo(m);
                break;
        }
        for (int y = 1; y < h - 1; y++)
        {
            for (int x = 1; x < w - 1; x++)
            {
                filter_buf1(x, y, m_w, m, p_g, b_g);
            }
        }
    }
    public void filter_buf1(int x, int y, int w, int[] matrix, byte[] g, byte[] tg)
    {
        int cur_g = 0;

        for (int yy = 0; yy < 3; yy++)
        {
            for (int xx = 0; xx < 3; xx++)
            {
                int pos = (y + yy - 1) * w + (x + xx - 1);
                int val = matrix[yy * 3 + xx];
                cur_g += (val * g[pos]);
            }
        }
        // No clamping here. In C#'s default unchecked context, the byte cast keeps only the low
        // eight bits of values outside 0 to 255.
        tg[y * w + x] = (byte)(cur_g / matrix[9]);
    }
    /// <summary>
    /// Weights sum to 16 with divisor 16, so flat areas keep their value and the centre weighs
    /// most.
    /// </summary>
    public void filter_gauss01(int[] m)
    {
        m[0] = 1;
        m[1] = 2;
        m[2] = 1;
        m[3] = 2;
        m[4] = 4;
        m[5] = 2;
        m[6] = 1;
        m[7] = 2;
        m[8] = 1;
        m[9] = 16;
    }
    /// <summary>
    /// Weights sum to 12 with divisor 12, so flat areas are unchanged. Weights are positive toward
    /// the top-left and negative toward the bottom-right.
    /// </summary>
    public void filter_shifter(int[] m)
    {
        m[0] = 8;
        m[1] = 4;
        m[2] = 1;
        m[3] = 4;
        m[4] = 2;
        m[5] = -2;
        m[6] = 1;
        m[7] = -2;
        m[8] = -4;
        m[9] = 12;
    }
    /// <summary>
    /// Weights sum to 0, so flat areas become 0 and only differences from the neighbours remain.
    /// </summary>
    public void filter_laplace(int[] m)
    {
        m[0] = -1;
        m[1] = -1;
        m[2] = -1;
        m[3] = -1;
        m[4] = 8;
        m[5] = -1;
        m[6] = -1;
        m[7] = -1;
        m[8] = -1;
        m[9] = 1;
    }
    /// <summary>
    /// Weights sum to 3 with divisor 3, so flat areas are unchanged.
    /// </summary>
    public void filter_shoufsharp(int[] m)
    {
        m[0] = -1;
        m[1] = 1;
        m[2] = -1;
        m[3] = 1;
        m[4] = 3;
        m[5] = 1;
        m[6] = -1;
        m[7] = 1;
        m[8] = -1;
        m[9] = 3;
    }
    /// <summary>
    /// Weights sum to 6 with divisor 6. The top row weighs 2, the middle row 1 and the bottom row
    /// −1.
    /// </summary>
    public void filter_horshift(int[] m)
    {
        m[0] = 2;
        m[1] = 2;
        m[2] = 2;
        m[3] = 1;
        m[4] = 1;
        m[5] = 1;
        m[6] = -1;
        m[7] = -1;
        m[8] = -1;
        m[9] = 6;
    }
    /// <summary>
    /// Weights sum to 8 but the divisor is 7, so flat areas brighten. Example: 180 * 8 / 7 = 205.
    /// </summary>
    public void filter_hofflight(int[] m)
    {
        m[0] = 0;
        m[1] = 1;
        m[2] = 0;
        m[3] = 1;
        m[4] = 4;
        m[5] = 1;
        m[6] = 0;
        m[7] = 1;
        m[8] = 0;
        m[9] = 7;
    }
    /// <summary>
    /// Same sums as filter_hofflight, using the diagonals instead of the edges.
    /// </summary>
    public void filter_xhoff(int[] m)
    {
        m[0] = 1;
        m[1] = 0;
        m[2] = 1;
        m[3] = 0;
        m[4] = 4;
        m[5] = 0;
        m[6] = 1;
        m[7] = 0;
        m[8] = 1;
        m[9] = 7;
    }
    /// <summary>
    /// Weights sum to 4 with divisor 4, so flat areas are unchanged.
    /// </summary>
    public void filter_laplace2(int[] m)
    {
        m[0] = 0;
        m[1] = -1;
        m[2] = 0;
        m[3] = -1;
        m[4] = 8;
        m[5] = -1;
        m[6] = 0;
        m[7] = -1;
        m[8] = 0;
        m[9] = 4;
    }
    /// <summary>
    /// Weights sum to 4 with divisor 4, so flat areas are unchanged.
    /// </summary>
    public void filter_gridd(int[] m)
    {
        m[0] = -1;
        m[1] = 1;
        m[2] = -1;
        m[3] = 1;
        m[4] = 4;
        m[5] = 1;
        m[6] = -1;
        m[7] = 1;
        m[8] = -1;
        m[9] = 4;
    }
    /// <summary>
    /// Same weights as filter_gridd but divisor 6, so flat areas darken to two thirds.
    /// </summary>
    public void filter_gridh(int[] m)
    {
        m[0] = -1;
        m[1] = 1;
        m[2] = -1;
        m[3] = 1;
        m[4] = 4;
        m[5] = 1;
        m[6] = -1;
        m[7] = 1;
        m[8] = -1;
        m[9] = 6;
    }
    /// <summary>
    /// Weights sum to 0: the result is the top-left neighbours minus the bottom-right ones, and
    /// flat areas become 0.
    /// </summary>
    public void filter_xgrad(int[] m)
    {
        m[0] = 1;
        m[1] = 1;
        m[2] = 1;
        m[3] = 1;
        m[4] = 0;
        m[5] = -1;
        m[6] = -1;
        m[7] = -1;
        m[8] = -1;
        m[9] = 1;
    }
    /// <summary>
    /// Weights sum to 4 with divisor 4, so flat areas are unchanged.
    /// </summary>
    public void filter_huhx(int[] m)
    {
        m[0] = -1;
        m[1] = 0;
        m[2] = 1;
        m[3] = 0;
        m[4] = 4;
        m[5] = 0;
        m[6] = 1;
        m[7] = 0;
        m[8] = -1;
        m[9] = 4;
    }
    /// <summary>
    /// Weights sum to 4 with divisor 4, so flat areas are unchanged.
    /// </summary>
    public void filter_moo(int[] m)
    {
        m[0] = -2;
        m[1] = 2;
        m[2] = -2;
        m[3] = 2;
        m[4] = 4;
        m[5] = 2;
        m[6] = -2;
        m[7] = 2;
        m[8] = -2;
        m[9] = 4;
    }
    /// <summary>
    /// Weights sum to 4 with divisor 3, so flat areas brighten. Example: 180 * 4 / 3 = 240.
    /// </summary>
    public void filter_hofflight2(int[] m)
    {
        m[0] = -1;
        m[1] = 1;
        m[2] = -1;
        m[3] = 1;
        m[4] = 4;
        m[5] = 1;
        m[6] = -1;
        m[7] = 1;
        m[8] = -1;
        m[9] = 3;
    }
    /// <summary>
    /// Clears the mask, then marks the top and bottom rows and the left and right columns. This
    /// border is what keeps particles, which move one cell per step, from leaving the canvas.
    /// </summary>
    public void init_zcheck()
    {
        for (int c = 0; c < m_w * m_h; c++)
        {
            pix_z[c] = 0;
        }
        for (int c = 0; c < m_w; c++)
        {
            pix_z[c] = 1;
            pix_z[(m_h - 1) * m_w + c] = 1;
        }
        for (int c = 0; c < m_h; c++)
        {
            pix_z[c * m_w] = 1;
            pix_z[c * m_w + m_w - 1] = 1;
        }
    }
}
