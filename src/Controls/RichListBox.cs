/*
 * Paints each item itself, walking the regex matches of its line from left to right. Text before a
 * tag is drawn in the current colour, a colour tag changes that colour for the rest of the line,
 * and a bar tag draws a framed green bar. Each helper returns the x at which the next piece
 * starts.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace RALDARA.Controls
{
    /// <summary>
    /// A ListBox whose lines carry markup: <color=AARRGGBB> colours the text that follows it,
    /// <bar width=N,value=F> draws a bar N pixels wide, filled to F (0..1).
    /// </summary>
    public class RichListBox : ListBox
    {
        /// <summary>
        /// The bar value takes anything up to the next '&gt;' and is parsed only when drawn, so a
        /// value that does not parse still matches and gives an empty bar.
        /// </summary>
        protected static Regex _tag = new Regex(@"<(color=(?<color>[0-9A-Fa-f]{8})|bar width=(?<width>\d+),value=(?<value>[^>]*))>");

        public RichListBox()
        {
            this.DrawMode = DrawMode.OwnerDrawFixed;
            this.HorizontalScrollbar = true;
            this.ItemHeight = this.Font.Height + 2;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index < 0 || e.Index >= Items.Count)
                return;
            string line = Items[e.Index].ToString();
            float x = e.Bounds.X;
            Color color = Color.Black;
            int pos = 0;
            foreach (Match m in _tag.Matches(line))
            {
                x = _draw_text(e, line.Substring(pos, m.Index - pos), color, x);
                if (m.Groups["color"].Success)
                    color = Color.FromArgb(int.Parse(m.Groups["color"].Value, NumberStyles.HexNumber));
                else
                    x = _draw_bar(e, int.Parse(m.Groups["width"].Value), m.Groups["value"].Value, x);
                pos = m.Index + m.Length;
            }
            _draw_text(e, line.Substring(pos), color, x);
        }

        protected float _draw_text(DrawItemEventArgs e, string text, Color color, float x)
        {
            if (text.Length == 0)
                return x;
            using (Brush brush = new SolidBrush(color))
                e.Graphics.DrawString(text, e.Font, brush, x, e.Bounds.Y, StringFormat.GenericTypographic);
            return x + e.Graphics.MeasureString(text, e.Font, PointF.Empty, StringFormat.GenericTypographic).Width;
        }

        protected float _draw_bar(DrawItemEventArgs e, int width, string value, float x)
        {
            double fill;
            double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out fill);
            fill = Math.Max(0, Math.Min(1, fill));
            Rectangle r = new Rectangle((int)x + 2, e.Bounds.Y + 2, width, e.Bounds.Height - 4);
            e.Graphics.FillRectangle(Brushes.Green, r.X, r.Y, (int)(width * fill), r.Height);
            e.Graphics.DrawRectangle(Pens.Gray, r);
            // There are 2 pixels of margin on each side: width=50 at x=10 draws the bar over
            // 12..62 and returns 64 for the next text.
            return x + width + 4;
        }
    }
}
