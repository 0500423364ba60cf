/*
 * Checks the command-link button with real native windows: each test creates the handle before
 * setting anything, so every value is read back after the window exists. Two buttons are used to
 * show that a note or shield set on one does not appear on the other.
 */
using System.Windows.Forms;
using JaldaRel.CustomControls;
using Xunit;

namespace JaldaRel.Tests
{
    public class CustomControlsTests
    {
        [Fact]
        public void NoteAndShieldLiveInTheNativeWindow()
        {
            using (CommandLinkButton first = new CommandLinkButton())
            using (CommandLinkButton second = new CommandLinkButton())
            {
                first.CreateControl();
                second.CreateControl();

                first.Note = "Merge the selected files";
                second.Note = string.Empty;
                first.Shield = true;

                Assert.Equal("Merge the selected files", first.Note);
                Assert.Equal(string.Empty, second.Note);
                Assert.True(first.Shield);
                Assert.False(second.Shield);
            }
        }

        [Fact]
        public void TextIsSetAndFlatStyleStaysFixed()
        {
            using (CommandLinkButton button = new CommandLinkButton())
            {
                button.CreateControl();

                button.Text = "Merge";
                button.FlatStyle = FlatStyle.Popup;

                Assert.Equal("Merge", button.Text);
                Assert.Equal(FlatStyle.System, button.FlatStyle);
                // The cast reads the base-class property, so the fixed System style holds even
                // when the derived property is bypassed.
                Assert.Equal(FlatStyle.System, ((ButtonBase)button).FlatStyle);
            }
        }
    }
}
