/*
 * Makes a borderless white form that paints its own solid border of BorderColor and
 * BorderThickness. Padding keeps docked child controls from covering that border.
 */
using System.Drawing;
using System.IO.Compression;
using System.Net.Http;
using System.Windows.Forms;
using AlriVex.Exceptions;
using AlriVex.Models;
using AlriVex.Util;
using ProgressBar = System.Windows.Forms.ProgressBar;

namespace AlriVex.View
{
    public class BaseForm : Form
    {
        public Color BorderColor { get; set; } = Color.Black;

        public int BorderThickness { get; set; } = 1;
        public BaseForm()
        {
           FormBorderStyle = FormBorderStyle.None;
           // Padding uses the thickness at construction, so later BorderThickness changes affect
           // only the drawn border.
           this.Padding = new Padding(BorderThickness);
           this.BackColor = Color.White;
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // The border is drawn after base painting, on all four edges of the client area, so it
            // stays on top of the background.
            ControlPaint.DrawBorder(e.Graphics, this.ClientRectangle,
                BorderColor, BorderThickness, ButtonBorderStyle.Solid,
                BorderColor, BorderThickness, ButtonBorderStyle.Solid,
                BorderColor, BorderThickness, ButtonBorderStyle.Solid,
                BorderColor, BorderThickness, ButtonBorderStyle.Solid);
        }
    }
}
