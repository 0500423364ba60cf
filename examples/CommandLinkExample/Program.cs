/*
 * Shows a form with two command link buttons whose Text, Note and Shield are set in the Shown
 * handler. One shared Click handler prints each button's text, its note and a shield marker. With
 * --click, the Shown handler clicks both buttons and closes the form, so the run needs no user
 * input.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JaldaRel.CustomControls;

namespace CommandLinkExample
{
    /// <summary>
    /// A form with two command links; a click prints the button's Text and Note.
    /// With --click, both buttons are clicked once the form shows, and the form closes.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on its UI thread.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Form form = new Form { Text = "Command links", ClientSize = new Size(220, 140) };
            CommandLinkButton merge = new CommandLinkButton { Location = new Point(10, 10) };
            CommandLinkButton settings = new CommandLinkButton { Location = new Point(10, 75) };
            form.Controls.Add(merge);
            form.Controls.Add(settings);
            form.Shown += (sender, e) =>
            {
                merge.Text = "Merge";
                merge.Note = "Merge the selected files";
                settings.Text = "Change settings";
                settings.Note = "Needs administrator rights";
                settings.Shield = true;
                if (Array.IndexOf(args, "--click") >= 0)
                {
                    // PerformClick raises Click synchronously, so both lines are printed before
                    // Close runs.
                    merge.PerformClick();
                    settings.PerformClick();
                    form.Close();
                }
            };
            EventHandler print = (sender, e) =>
            {
                CommandLinkButton button = (CommandLinkButton)sender;
                Console.WriteLine(button.Text + ": " + button.Note + (button.Shield ? " (shield)" : string.Empty));
            };
            merge.Click += print;
            settings.Click += print;
            Application.Run(form);
        }
    }
}
