// Stand-in for the printer maker's ColoredProgressBar (namespace QLSControls): a level bar that paints itself.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace QLSControls
{
    /// <summary>
    /// Shows a level from 0 to 100 as a bar in BarColor: bottom-up when vertical, left to right otherwise.
    /// </summary>
    public class ColoredProgressBar : Control
    {
        public enum OrientationType
        {
            Horizontal,
            Vertical,
        }

        private int m_iValue;
        private Color m_BarColor = Color.Green;
        private OrientationType m_eOrientation = OrientationType.Horizontal;
        private bool m_bUnableToRead;
        private bool m_bDisplayLevel;

        public ColoredProgressBar()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        }

        #region Properties
        public Color BarColor
        {
            get { return m_BarColor; }
            set { m_BarColor = value; Invalidate(); }
        }

        public OrientationType Orientation
        {
            get { return m_eOrientation; }
            set { m_eOrientation = value; Invalidate(); }
        }

        /// <summary>
        /// Set when the level could not be read: the bar is crossed out.
        /// </summary>
        public bool UnableToRead
        {
            get { return m_bUnableToRead; }
            set { m_bUnableToRead = value; Invalidate(); }
        }

        /// <summary>
        /// Set to write the level as a percentage on the bar.
        /// </summary>
        public bool DisplayLevel
        {
            get { return m_bDisplayLevel; }
            set { m_bDisplayLevel = value; Invalidate(); }
        }

        /// <summary>
        /// The level, from 0 to 100; a value outside that range throws.
        /// </summary>
        public int Value
        {
            get { return m_iValue; }
            set
            {
                if (value < 0 || value > 100)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                m_iValue = value;
                Invalidate();
            }
        }
        #endregion

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle rcBounds = new Rectangle(0, 0, Width - 1, Height - 1);
            Rectangle rcBar;
            if (m_eOrientation == OrientationType.Vertical)
            {
                int iHeight = Height * m_iValue / 100;
                rcBar = new Rectangle(0, Height - iHeight, Width, iHeight);
            }
            else
            {
                rcBar = new Rectangle(0, 0, Width * m_iValue / 100, Height);
            }

            e.Graphics.Clear(Enabled ? SystemColors.Window : SystemColors.Control);
            using (Brush brBar = new SolidBrush(Enabled ? m_BarColor : SystemColors.ControlDark))
            {
                e.Graphics.FillRectangle(brBar, rcBar);
            }
            e.Graphics.DrawRectangle(SystemPens.ControlDarkDark, rcBounds);

            if (m_bUnableToRead)
            {
                e.Graphics.DrawLine(Pens.Red, 0, 0, Width - 1, Height - 1);
                e.Graphics.DrawLine(Pens.Red, Width - 1, 0, 0, Height - 1);
            }
            else if (m_bDisplayLevel)
            {
                TextRenderer.DrawText(e.Graphics, m_iValue + "%", Font, rcBounds, Enabled ? SystemColors.ControlText : SystemColors.GrayText,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }
        }
    }
}
