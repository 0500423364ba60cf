/*
 * Makes a WinForms Button show as a command link: on OS major version 6 or later the native
 * control draws it, and on older versions OnPaint draws an imitation. Each property checks the OS
 * version on every access. On the newer branch the values go through window messages or base.Text,
 * and on the older branch they live in private fields that OnPaint reads.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using System.ComponentModel;
using JaldaRel.CustomControls.Properties;

namespace JaldaRel.CustomControls
{
    /// <summary>
    ///     Represents a managed Windows Command Link button.
    /// </summary>
    public class CommandLinkButton : Button
    {
        public CommandLinkButton()
        {
            // System style hands drawing to the native control, which the command-link style
            // relies on, while Standard keeps the managed painting that OnPaint extends.
            if (Environment.OSVersion.Version.Major < 6)
            {
                base.FlatStyle = FlatStyle.Standard;
            }
            else
            {
                base.FlatStyle = FlatStyle.System;
            }
        }

        /// <summary>
        /// Kept on every system; on older ones OnPaint reads it to choose the shield or arrow
        /// image.
        /// </summary>
        private bool shield;

        /// <summary>
        ///     Gets or sets the visibility of the UAC Shield icon.
        /// </summary>
        [Category("Command Link")]
        [Description("Gets or sets the visibility of the UAC Shield icon.")]
        [DefaultValue(false)]
        public bool Shield
        {
            get
            {
                return shield;
            }
            set
            {
                shield = value;
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    // Reading Handle creates the window if needed, so the message reaches the
                    // native control even before it is shown.
                    Unmanaged.SendMessage(Handle, Unmanaged.BCM_SETSHIELD, IntPtr.Zero, shield);
                }
            }
        }

        /// <summary>
        /// Used only below major version 6; on newer systems the note is held by the native
        /// control.
        /// </summary>
        private string note;

        /// <summary>
        ///     Gets or sets the sub-text under the main label.
        /// </summary>
        [Description("Gets or sets the sub-text under the main label.")]
        [DefaultValue("Note text")]
        [Category("Command Link")]
        public string Note
        {
            get
            {
                if (Environment.OSVersion.Version.Major < 6)
                {
                    return note;
                }
                else
                {
                    // The reported length excludes the terminating null, so one is added: a
                    // 5-character note gives a 6-character buffer.
                    int length = Unmanaged.SendMessage(Handle, Unmanaged.BCM_GETNOTELENGTH, IntPtr.Zero, IntPtr.Zero) + 1;
                    StringBuilder sb = new StringBuilder(length);
                    Unmanaged.SendMessage(Handle, Unmanaged.BCM_GETNOTE, ref length, sb);
                    return sb.ToString();
                }
            }
            set
            {
                if (Environment.OSVersion.Version.Major < 6)
                {
                    note = value;
                }
                else
                {
                    Unmanaged.SendMessage(Handle, Unmanaged.BCM_SETNOTE, IntPtr.Zero, value);
                }
            }
        }

        /// <summary>
        /// Written on every set, so the older getter and OnPaint always have the value.
        /// </summary>
        private string text;

        /// <summary>
        ///     Gets or sets the main label text.
        /// </summary>
        [Description("Gets or sets the main label text.")]
        [DefaultValue("Command Link")]
        [Category("Command Link")]
        public override string Text
        {
            get
            {
                if (Environment.OSVersion.Version.Major < 6)
                {
                    return text;
                }
                else
                {
                    return base.Text;
                }
            }
            set
            {
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    base.Text = value;
                }
                text = value;
            }
        }

        /// <summary>
        ///		Gets or sets a value that determines whether the control is fixed flat-style
        ///		(non user configurable).
        /// </summary>
        [Description("Button style must be Flat")]
        [Category("Command Link")]
        [DefaultValue(FlatStyle.Flat)]
        public new FlatStyle FlatStyle
        {
            get
            {
                if (Environment.OSVersion.Version.Major < 6)
                {
                    return FlatStyle.Standard;
                }
                else
                {
                    return FlatStyle.System;
                }
            }
            // Assignments are ignored, so the getter's OS-based style always stands.
            set
            {
                //maintain constant
            }
        }

        /// <summary>
        /// 200 by 60 leaves room for the icon and label at y 15 and the note at y 35.
        /// </summary>
        protected override Size DefaultSize => new Size(200, 60);

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    // Takes effect only when the window handle is created.
                    cp.Style |= Unmanaged.BS_COMMANDLINK;
                }
                return cp;
            }
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            if (Environment.OSVersion.Version.Major < 6)
            {
                // Text is blanked so the base draws the frame and background without its own
                // label, then restored for the drawing below.
                string t = Text;
                Text = string.Empty;
                base.OnPaint(pevent);
                Text = t;

                // Resets the base style if it was changed, keeping the Standard look on later
                // paints.
                if (base.FlatStyle != FlatStyle.Standard)
                {
                    base.FlatStyle = FlatStyle.Standard;
                }

                // Icon at (5, 15); text starts at x 30, to the right of the icon.
                pevent.Graphics.DrawImage(shield ? Resources.xp_shield : Resources.xp_arrow, new Point(5, 15));
                // Both fonts reuse the control's family at sizes 11 and 8 and are disposed after
                // drawing.
                using (Font textFont = new Font(Font.FontFamily, 11, FontStyle.Regular), noteFont = new Font(Font.FontFamily, 8, FontStyle.Regular))
                {
                    pevent.Graphics.DrawString(Text, textFont, Enabled ? SystemBrushes.ControlText : SystemBrushes.GrayText, new PointF(30, 15));
                    pevent.Graphics.DrawString(Note, noteFont, Enabled ? SystemBrushes.ControlText : SystemBrushes.GrayText, new PointF(30, 35));
                }
            }
            else
            {
                base.OnPaint(pevent);
            }
        }
    }
}
