/*
 * Shows per-channel histograms of camera frames in a fixed-size dialog. UpdateData is called with
 * each frame away from the UI thread. It counts red, green and blue values through the native
 * GetHistogram, and luma as well in grayscale mode. It can turn the counts into base-1.1 logs,
 * swaps the new arrays into the fields and posts an Invalidate. OnPaint then draws the filled
 * histogram, optional yellow bands for empty bins, labelled axes, and an optional moving-average
 * curve with yellow dots at the spots LocMin finds. The option controls only set volatile flags,
 * which the next UpdateData or paint reads; the combo box also resizes the dialog for one or three
 * graphs.
 */
using System;
using Util;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace HistogramPlugin
{
    public class HistogramDlg : Form
    {
        /// <summary>
        /// Bin counts for values 0 to 255, one array per channel. UpdateData replaces each array as
        /// a whole rather than writing into it, and OnPaint reads whatever array the field holds at
        /// that moment.
        /// </summary>
        int[] _histogramR = new int[256];
        int[] _histogramG = new int[256];
        int[] _histogramB = new int[256];
        int[] _histogramGray = new int[256];

        /// <summary>
        /// Plot area in pixels. comboBox1_SelectedIndexChanged sets GraphHeight to 90 for the three
        /// stacked RGB graphs and 220 for a single graph; nothing in this class changes GraphWidth.
        /// </summary>
        volatile int GraphHeight = 220;
        volatile int GraphWidth = 270;

        /// <summary>
        /// Largest raw count of the last frame, taken before log scaling; DrawGraph prints it as
        /// the top label. OnPaint declares a local of the same name that scales the bars.
        /// </summary>
        volatile int viewMax = 0;

        /// <summary>
        /// Flags shared between the UI handlers and the frame thread that runs UpdateData.
        /// _selectedIndex follows comboBox1: 0 RGB, 1 red, 2 green, 3 blue, 4 grayscale.
        /// </summary>
        volatile bool useLog = false;
        volatile int _selectedIndex = 0;
        volatile bool drawZeros = false;
        volatile bool drawSmooth = false;
        /// <summary>
        /// False while UpdateData runs; HistogramPlugin drops incoming frames until it is true
        /// again.
        /// </summary>
        volatile bool _isReady = true;

        /// <summary>
        /// UpdateData passes the locked pixel data with its width, height and stride plus three new
        /// 256-entry arrays, and afterwards treats those arrays as red, green and blue counts.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("AutoWB.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static unsafe extern void GetHistogram(byte* src,
            int width, int height, int stride,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)]int[] r,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)]int[] g,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)]int[] b);

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.button1 = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.radioButton2 = new System.Windows.Forms.RadioButton();
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.chkSmooth = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // comboBox1
            // 
            this.comboBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Items.AddRange(new object[] {
            "RGB",
            "Red",
            "Green",
            "Blue",
            "Grayscale"});
            this.comboBox1.Location = new System.Drawing.Point(350, 8);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(156, 21);
            this.comboBox1.TabIndex = 1;
            this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
            // 
            // checkBox1
            // 
            this.checkBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(344, 35);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(97, 17);
            this.checkBox1.TabIndex = 2;
            this.checkBox1.Text = "Visualize Zeros";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.Location = new System.Drawing.Point(431, 206);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 4;
            this.button1.Text = "Close";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.radioButton2);
            this.groupBox1.Controls.Add(this.radioButton1);
            this.groupBox1.Location = new System.Drawing.Point(350, 85);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(156, 74);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Scale";
            // 
            // radioButton2
            // 
            this.radioButton2.AutoSize = true;
            this.radioButton2.Location = new System.Drawing.Point(6, 42);
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.Size = new System.Drawing.Size(79, 17);
            this.radioButton2.TabIndex = 1;
            this.radioButton2.Text = "Logarithmic";
            this.radioButton2.UseVisualStyleBackColor = true;
            this.radioButton2.CheckedChanged += new System.EventHandler(this.radioButton2_CheckedChanged);
            // 
            // radioButton1
            // 
            this.radioButton1.AutoSize = true;
            this.radioButton1.Checked = true;
            this.radioButton1.Location = new System.Drawing.Point(6, 19);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new System.Drawing.Size(54, 17);
            this.radioButton1.TabIndex = 0;
            this.radioButton1.TabStop = true;
            this.radioButton1.Text = "Linear";
            this.radioButton1.UseVisualStyleBackColor = true;
            this.radioButton1.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
            // 
            // chkSmooth
            // 
            this.chkSmooth.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.chkSmooth.AutoSize = true;
            this.chkSmooth.Location = new System.Drawing.Point(344, 58);
            this.chkSmooth.Name = "chkSmooth";
            this.chkSmooth.Size = new System.Drawing.Size(62, 17);
            this.chkSmooth.TabIndex = 6;
            this.chkSmooth.Text = "Smooth";
            this.chkSmooth.UseVisualStyleBackColor = true;
            this.chkSmooth.CheckedChanged += new System.EventHandler(this.chkSmooth_CheckedChanged);
            // 
            // HistogramDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(518, 241);
            this.Controls.Add(this.chkSmooth);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.comboBox1);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "HistogramDlg";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Histogram";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton radioButton2;
        private System.Windows.Forms.RadioButton radioButton1;
        private System.Windows.Forms.CheckBox chkSmooth;

        public HistogramDlg()
        {
            InitializeComponent();
            // Setting SelectedIndex raises SelectedIndexChanged, so the dialog starts in the RGB
            // layout with GraphHeight 90.
            this.comboBox1.SelectedIndex = 0;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Log of val to base x, truncated toward zero. With x = 1.1, a count of 10 gives 2.303 /
        /// 0.0953 = 24, and a count of 1 gives 0.
        /// </summary>
        static int LogX(int val, double x)
        {
            return (int)(Math.Log(val) / Math.Log(x));
        }

        /// <summary>
        /// Called for each accepted frame. It fills local arrays and assigns the fields only at the
        /// end, so OnPaint never reads an array that is still being counted.
        /// </summary>
        public unsafe void UpdateData(Bitmap img)
        {
            _isReady = false;
            int[] histogramR = new int[256];
            int[] histogramG = new int[256];
            int[] histogramB = new int[256];
            int[] histogramGray = new int[256];

            // Locks in the image's own pixel format; the grayscale loop below steps 4 bytes per
            // pixel and reads blue, green and red at offsets 0, 1 and 2.
            System.Drawing.Imaging.BitmapData srcData = img.LockBits(new Rectangle(0, 0, img.Width, img.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, img.PixelFormat);
            byte* srcPointer = (byte*)srcData.Scan0.ToPointer();

            GetHistogram(srcPointer, img.Width, img.Height, srcData.Stride, histogramR, histogramG, histogramB);

            // Grayscale counts each pixel's luma, with the 0.299/0.587/0.114 weights. For
            // example, R=100, G=200, B=50 gives 29.9 + 117.4 + 5.7 = 153.
            if (_selectedIndex == 4) //grayscale
            {
                for (int y = 0; y < img.Height; ++y)
                {
                    // Each row begins at Scan0 plus y × Stride, so any padding at the end of a row
                    // is skipped.
                    byte* p = srcPointer + y * srcData.Stride;
                    for (int x = 0; x < img.Width; ++x, p += 4)
                        ++histogramGray[(int)(p[2] * 0.299f + p[1] * 0.587f + p[0] * 0.114f)];
                }
            }

            // Unlocked only after the grayscale pass, which still reads through srcPointer.
            img.UnlockBits(srcData);

            // In grayscale mode the top label uses the luma peak; otherwise it uses the tallest of
            // the three color bins.
            if (_selectedIndex == 4) //grayscale
            {
                viewMax = histogramGray.Max();
            }
            else
            {
                viewMax = Math.Max(Math.Max(histogramG.Max(), histogramR.Max()), histogramB.Max());
            }


            // Log scaling replaces the new counts after viewMax was taken, before they are swapped
            // in. Empty bins stay 0 because the log of 0 has no value.
            if (useLog)
            {
                for (int i = 0; i < histogramR.Length; ++i)
                {
                    if (histogramR[i] > 0)
                        histogramR[i] = LogX(histogramR[i], 1.1);

                    if (histogramG[i] > 0)
                        histogramG[i] = LogX(histogramG[i], 1.1);

                    if (histogramB[i] > 0)
                        histogramB[i] = LogX(histogramB[i], 1.1);

                    if (histogramGray[i] > 0)
                        histogramGray[i] = LogX(histogramGray[i], 1.1);
                }
            }

            _histogramR = histogramR;
            _histogramG = histogramG;
            _histogramB = histogramB;
            // Outside grayscale mode histogramGray stays all zero.
            _histogramGray = histogramGray;

            // This runs on the camera's frame thread: the UI thread invalidates and paints later.
            this.BeginInvoke(new MethodInvoker(Invalidate)); //raises onpaint
            // Set right after the post, not after the paint, so the next frame can start counting
            // while the UI thread is still drawing.
            _isReady = true;
        }

        public bool IsReady
        {
            get { return _isReady; }
        }

        /// <summary>
        /// Overlays a yellow column, width / 256 pixels wide and the full graph height, on each bin
        /// with a zero count. OnPaint calls it after DrawHistogram, so the columns cover the filled
        /// area. In log mode a bin that held a count of 1 also reads 0 here.
        /// </summary>
        void DrawZeros(Graphics g, int[] data, int x, int y, int width, int height)
        {
            if (drawZeros)
            {
                float barWidth =(float)width / 256;

                for (int i = 0; i < data.Length; ++i)
                {
                    if (data[i] == 0)
                    {
                        g.FillRectangle(Brushes.Yellow, x + (float)i / 256 * width, y, barWidth, height);
                    }
                }
            }
        }


        /// <summary>
        /// Draws the axes, ticks and labels for one graph whose top-left corner is (x, y). The x
        /// axis lies at y + height - 1, the same baseline DrawHistogram uses. The top label is
        /// always the field viewMax, the raw count, while maximum, the largest drawn value, is used
        /// only for the log mid label.
        /// </summary>
        void DrawGraph(Graphics g, int x, int y, int width, int height, int maximum)
        {
            g.DrawLine(Pens.Black, x, y, x, y + height + 5);
            g.DrawLine(Pens.Black, x - 5, y + height - 1, x + width + 5, y + height - 1);
            g.DrawLine(Pens.Black, x - 2, y - 1, x + 2, y - 1);
            g.DrawLine(Pens.Black, x - 2, y - 1 + height / 2, x + 2, y - 1 + height / 2);

            
            string cnt = viewMax.ToString();
            Font f = new Font("Arial", 7);
            SizeF sz = g.MeasureString(cnt, f);

            g.DrawString(cnt, f, Brushes.Black, new PointF(x - 2 - sz.Width, y - 5));

            // With log scaling the bars are base-1.1 logs, so the mid label is the count at half
            // the axis. For example, viewMax 2000 gives a top of LogX(2000, 1.1) = 79 and a mid
            // label of 1.1 ^ 39.5 = 43.
            if (useLog)
            {
                cnt = ((int)Math.Pow(1.1, maximum / 2.0)).ToString();
            }
            else
            {
                cnt = (viewMax / 2).ToString();
            }

            sz = g.MeasureString(cnt, f);

            g.DrawString(cnt, f, Brushes.Black, new PointF(x - 2 - sz.Width, y - 5 + height / 2));

            // The bottom labels mark bins 0, 127 and 255 at the left edge, middle and right edge
            // of the plot.
            DrawString(g, f, "0", x, y + height);
            DrawString(g, f, "127", x + width / 2, y + height);
            g.DrawLine(Pens.Black, x + width / 2, y + height, x + width / 2, y + height + 5);
            DrawString(g, f, "255", x + width, y + height);
            g.DrawLine(Pens.Black, x + width, y + height, x + width, y + height + 5);
            f.Dispose();
        }

        /// <summary>
        /// Centers text horizontally on x and places it 6 pixels below y, under the tick marks.
        /// </summary>
        void DrawString(Graphics g, Font f, string text, float x, float y)
        {
            SizeF sz = g.MeasureString(text, f);
            g.DrawString(text, f, Brushes.Black, new PointF(x - sz.Width / 2, y + 6));
        }

        /// <summary>
        /// Fills the histogram as a polygon. Here y is the graph's bottom minus 10: each point lies
        /// at x + 10 + index / 256 × width and y + 9 - value / maximum × height. For example, with
        /// y = 220 and height 220, a bin equal to maximum reaches 9 and an empty bin stays at 229,
        /// which is the x axis DrawGraph draws at 10 + 220 - 1.
        /// </summary>
        void DrawHistogram(Graphics g, int[] data, int x, int y, int width, int height, int maximum, Brush b)
        {
            List<PointF> points = data.Select((value, index) => new PointF(x + 10 + (float)index / 256 * width, y + 10 - 1 - (float)value / maximum * height)).ToList();
            // Two corners on the baseline close the outline, so the area under the curve is
            // filled.
            points.Add(new PointF(x + 10 + width, y + 10 - 1));
            points.Add(new PointF(x + 10, y + 10 - 1));

            GraphicsPath path = new GraphicsPath(FillMode.Winding);
            path.AddPolygon(points.ToArray());
            g.FillPath(b, path);
            path.Dispose();

            DrawSmooth(g, data, x, y, width, height, maximum);
        }

        /// <summary>
        /// When enabled, draws a 40-bin moving average as a magenta line. Window i covers bins i to
        /// i + 39, and its integer mean goes to bin i + 20. Because i runs from 1 to 214, only
        /// smoothed bins 21 to 234 are filled and the rest stay 0; the mean of bins 1 to 40 lands
        /// in bin 21.
        /// </summary>
        void DrawSmooth(Graphics g, int[] data, int x, int y, int width, int height, int maximum)
        {
            if (drawSmooth)
            {
                int step = 40;
                int[] smooth = new int[256];

                for (int i = 0; i < 256; ++i)
                {
                    smooth[i] = 0;
                }

                int half = step/2;

                for (int i = 1; i < 255 - step; ++i)
                {
                    int sum = 0;
                    int nofPoints = 0;
                    for (int j = i; j < i + step; ++j)
                    {
                        sum += data[j];
                        ++nofPoints;
                    }

                    smooth[i + half] = sum / nofPoints;
                }

                List<PointF> smoothed = smooth.Select((value, index) => new PointF(x + 10 + (float)index / 256 * width, y + 10 - 1 - (float)value / maximum * height)).ToList();
                Pen p = new Pen(Color.FromArgb(255, 0, 255));
                p.Width = 2;

                for (int i = 0; i < smoothed.Count - 1; ++i)
                    g.DrawLine(p, smoothed[i], smoothed[i + 1]);
                p.Dispose();

                // LocMin fills idxs with bin positions on the smoothed curve, and each one gets a
                // yellow dot 6 pixels across.
                int MinUp, MinDown;

                List<int> idxs = new List<int>();
                LocMin(out MinDown, out MinUp, smooth, idxs);

                if (idxs.Count > 0)
                {
                    foreach (int idx in idxs)
                    {
                        g.FillEllipse(Brushes.Yellow, smoothed[idx].X - 3, smoothed[idx].Y - 3, 6, 6);
                    }
                }
            }
        }

        /// <summary>
        /// The local viewMax is the tallest red, green or blue bin after any log scaling, and it
        /// scales the bars. Until the first frame all arrays are zero, so nothing is drawn.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            int viewMax = Math.Max(Math.Max(_histogramG.Max(), _histogramR.Max()), _histogramB.Max());
            if (viewMax == 0)
                return;

            int width = GraphWidth;

            int height = GraphHeight;

            int x = 40;

            int y = 0;

            // The RGB layout stacks three graphs of height GraphHeight with 30 pixels between
            // them; with height 90 their tops are at 10, 130 and 250.
            switch (_selectedIndex)
            {
                case 0: //rgb
                    DrawHistogram(e.Graphics, _histogramR, x, y + height, width, height, viewMax, Brushes.Red);
                    DrawZeros(e.Graphics, _histogramR, x + 10, y + 10, width, height);
                    DrawGraph(e.Graphics, x + 10, y + 10, GraphWidth, GraphHeight, viewMax);

                    y += 30;
                    DrawHistogram(e.Graphics, _histogramG, x, y + height * 2, width, height, viewMax, Brushes.Green);
                    DrawZeros(e.Graphics, _histogramG, x + 10, y + 10 + height, width, height);
                    DrawGraph(e.Graphics, x + 10, y + 10 + height, GraphWidth, GraphHeight, viewMax);

                    y += 30;

                    DrawHistogram(e.Graphics, _histogramB, x, y + height * 3, width, height, viewMax, Brushes.Blue);
                    DrawZeros(e.Graphics, _histogramB, x + 10, y + 10 + height * 2, width, height);
                    DrawGraph(e.Graphics, x + 10, y + 10 + height * 2, GraphWidth, GraphHeight, viewMax);
                    break;

                case 1: //red
                    DrawHistogram(e.Graphics, _histogramR, x, y + height, width, height, viewMax, Brushes.Red);
                    DrawZeros(e.Graphics, _histogramR, x + 10, 10, width, height);
                    DrawGraph(e.Graphics, x + 10, y + 10, GraphWidth, GraphHeight, viewMax);
                    break;

                case 2: //green
                    DrawHistogram(e.Graphics, _histogramG, x, y + height, width, height, viewMax, Brushes.Green);
                    DrawZeros(e.Graphics, _histogramG, x + 10, 10, width, height);
                    DrawGraph(e.Graphics, x + 10, y + 10, GraphWidth, GraphHeight, viewMax);
                    break;

                case 3: //blue
                    DrawHistogram(e.Graphics, _histogramB, x, y + height, width, height, viewMax, Brushes.Blue);
                    DrawZeros(e.Graphics, _histogramB, x + 10, 10, width, height);
                    DrawGraph(e.Graphics, x + 10, y + 10, GraphWidth, GraphHeight, viewMax);
                    break;

                case 4: //grayscale
                    int[] histGray = _histogramGray;
                    // Grayscale is scaled to its own peak.
                    viewMax = histGray.Max();
                    DrawHistogram(e.Graphics, histGray, x, y + height, width, height, viewMax, Brushes.Gray);
                    DrawZeros(e.Graphics, histGray, x + 10, 10, width, height);
                    DrawGraph(e.Graphics, x + 10, y + 10, GraphWidth, GraphHeight, viewMax);
                    break;

                default:
                    return;
            }
        }

        #region OnEvents

        /// <summary>
        /// Switches between the stacked RGB layout and a single graph. It resizes the client height
        /// and keeps the Close button 5 pixels from the bottom: 90 × 3 + 100 = 370 for RGB,
        /// otherwise 220 + 40 = 260. No repaint is requested, so the next frame redraws.
        /// </summary>
        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            _selectedIndex = this.comboBox1.SelectedIndex;
            switch (_selectedIndex)
            {
                case 0:
                    GraphHeight = 90;
                    ClientSize = new Size(ClientSize.Width, GraphHeight * 3 + 100);
                    button1.Location = new Point(button1.Location.X, ClientSize.Height - button1.Size.Height - 5);
                    break;

                default:
                    GraphHeight = 220;
                    ClientSize = new Size(ClientSize.Width, GraphHeight + 40);
                    button1.Location = new Point(button1.Location.X, ClientSize.Height - button1.Size.Height - 5);
                    break;
            }

        }

        private void button1_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Both radio handlers read radioButton2, so useLog is true only when Logarithmic is
        /// checked, whichever button raised the event. The change applies from the next UpdateData.
        /// </summary>
        private void radioButton2_CheckedChanged(object sender, EventArgs e)
        {
            useLog = radioButton2.Checked;
        }

        private void radioButton1_CheckedChanged(object sender, EventArgs e)
        {
            useLog = radioButton2.Checked;
        }

        /// <summary>
        /// drawZeros and drawSmooth take effect at the next paint.
        /// </summary>
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            drawZeros = checkBox1.Checked;
        }

        private void chkSmooth_CheckedChanged(object sender, EventArgs e)
        {
            drawSmooth = chkSmooth.Checked;
        }

        #endregion //OnEvents

        #region ATR

        /// <summary>
        /// Mean of iCount bins starting at iPos, truncated; bins 2, 4, 6, 8 and 10 give 6. It reads
        /// up to Histogram[iPos + iCount - 1], so callers keep that inside the array.
        /// </summary>
        static int GetAvBright(int[] Histogram, int iPos, int iCount)    // average windows
        {
            float fBright = 0;
            for (int i = 0; i < iCount; i++)
                fBright += Histogram[iPos + i];
            fBright /= iCount;
            return (int)fBright;
        }

        /// <summary>
        /// Counts how many steps the five-bin average keeps rising from start. It returns 0 if the
        /// first step does not rise. Otherwise it walks on, ignoring flat steps, until the average
        /// falls, and returns the distance to the last rising step. For example, averages 3, 5, 5,
        /// 7, 6 from start give 3. The walk also stops before bin 245 if no fall comes.
        /// </summary>
        static int NofUp(int start, int[] hist)
        {
            int errorMargin = 10;
            int cur = GetAvBright(hist, start, 5);   // average in the interval of 5
            int dnv = GetAvBright(hist, start + 1, 5);  //moving differences +1

            if (cur >= dnv)
                return 0;
            int j = start;
            for (int i = start; i < 255 - errorMargin; i++)
            {
                cur = GetAvBright(hist, i, 5);     //initial value is your lowest value
                dnv = GetAvBright(hist, i + 1, 5);

                if (cur < dnv)
                    j = i + 1;

                else if (cur > dnv)
                    break;

            }

            return j - start;

        }

        /// <summary>
        /// Mirror of NofUp for falls: returns 0 unless the five-bin average drops at start,
        /// otherwise the distance to the last falling step before it rises again.
        /// </summary>
        static int NofDown(int start, int[] hist)
        {
            int errorMargin = 10;
            int cur = GetAvBright(hist, start, 5);
            int dnv = GetAvBright(hist, start + 1, 5);
            if (cur <= dnv)
                return 0;
            int j = start;
            for (int i = start; i < 255 - errorMargin; i++)
            {
                cur = GetAvBright(hist, i, 5);     //initial value is your lowest value
                dnv = GetAvBright(hist, i + 1, 5);

                if (cur > dnv)
                    j = i + 1;

                else if (cur < dnv)
                    break;

            }
            return j - start;
        }

        /// <summary>
        /// Looks for a rise of at least MinDown steps followed, at or after its end, by a fall of
        /// at least MinUp steps, with both minimums fixed at 2. For each match it adds the bin
        /// midway between the rise's end and the fall's start; a rise from 30 ending at 40 and a
        /// fall starting at 50 adds 45. The scan then resumes at j + D + 1. Returns the count of
        /// thresholds, including any entries passed in.
        /// </summary>
        static int LocMin(out int MinDown, out int MinUp, int[] hist, List<int> thresholds)
        {
            MinDown = 2;
            MinUp = 2;
            try
            {
                // The five-bin averages of NofUp and NofDown read up to bin i + 5.
                for (int i = 0; i < hist.Length - 5; i++)
                {
                    int U = NofUp(i, hist);

                    if (U >= MinDown) //number of points to go up
                    {
                        // If no fall qualifies before the end, nothing is added and the outer scan
                        // moves on to i + 1.
                        for (int j = i + U; j < hist.Length - 5; j++)
                        {
                            int D = NofDown(j, hist);

                            if (D >= MinUp)
                            {
                                thresholds.Add(i + U + (j - i - U) / 2);
                                i = j + D;
                                break;
                            }
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                // Any exception ends the search and is logged; the thresholds added before it stay
                // in thresholds.
                Log.WriteLine(ex.ToString());
            }

            return thresholds.Count;
        }

        #endregion ATR
    }
}
