/*
 * Exercises the context-menu, colour, font, date and toast helpers on a WinForms UI thread through
 * Ui.Run. A WorkFolder supplies the INI that each helper reads and writes. Modal dialogs are
 * answered by a handler armed with Ui.WhenDialogShows before the call that opens them, since that
 * call returns only after the dialog closes. Results are checked both on the controls and in the
 * INI section named after the form, here "Menu".
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using TelviVia.Forms;
using TelviVia.Forms.ContextMenuFunction;
using TelviVia.Ini;
using Xunit;

namespace TelviVia.Tests
{
    /// <summary>
    /// Context menu helpers, colour and font dialogs, the date dialog and the toast.
    /// </summary>
    public class DialogTests
    {
        /// <summary>
        /// Presses the first button that is the OK button, by its DialogResult or by its text, so
        /// the dialog's current selection is accepted unchanged.
        /// </summary>
        private static void PressOk(Form dialog) =>
            Ui.All(dialog).OfType<Button>().First(b => b.DialogResult == DialogResult.OK || b.Text == "OK").PerformClick();

        [Fact]
        public void ContextMenuHelperWritesAndReadsItsIniValues()
        {
            Ui.Run(() =>
            {
                using (var work = new WorkFolder())
                using (var form = new Form { Name = "Menu", Text = "元の題" })
                {
                    form.Show();
                    Ui.WhenDialogShows(dialog =>
                    {
                        Ui.Find<TextBox>(dialog, "InputTextBox").Text = "新しい題";
                        PressOk(dialog);
                    });
                    // SetFormTitle opens the text input dialog and sends the answer both to
                    // form.Text and to the Title key of the form's section.
                    ContextMenuHelper.SetFormTitle(form);
                    Assert.Equal("新しい題", form.Text);
                    Assert.Equal("新しい題", IniHelper.ReadValue(null, "Menu", "Title"));

                    var combo = new ToolStripComboBox { Name = "Kind", Text = "B" };
                    ContextMenuHelper.SaveComboMenuToIni(form, combo);
                    combo.Text = "";
                    // The saved "B" wins over the default "A".
                    ContextMenuHelper.LoadComboMenuFromIni(form, combo, "A");
                    Assert.Equal("B", combo.Text);

                    var check = new ToolStripMenuItem { Name = "Check", CheckOnClick = true };
                    var parent = new ToolStripMenuItem { Name = "Parent" };
                    parent.DropDownItems.Add(check);
                    var menu = new ContextMenuStrip();
                    menu.Items.Add(parent);
                    ContextMenuHelper.MenuCheckBoxItemClick(form, check);
                    check.Checked = false;
                    // Checked was reset to false, so its final true comes from what
                    // MenuCheckBoxItemClick stored. The item sits inside Parent's drop-down, so
                    // LoadAllMenuStates reaches nested items.
                    ContextMenuHelper.LoadAllMenuStates(form, menu);
                    Assert.True(check.Checked);

                    int clicks = 0;
                    var disabled = new ToolStripMenuItem { ShortcutKeys = Keys.Control | Keys.D, Enabled = false };
                    var nested = new ToolStripMenuItem { ShortcutKeys = Keys.Control | Keys.S };
                    nested.Click += (s, e) => clicks++;
                    parent.DropDownItems.Add(nested);
                    menu.Items.Add(disabled);
                    // Ctrl+S is found inside Parent's drop-down and fires Click. Ctrl+D matches
                    // only a disabled item, so that call returns false and nothing fires, leaving
                    // clicks at 1.
                    Assert.True(ContextMenuHelper.ExecuteShortcutWithEnabledCheck(menu.Items, Keys.Control | Keys.S));
                    Assert.False(ContextMenuHelper.ExecuteShortcutWithEnabledCheck(menu.Items, Keys.Control | Keys.D));
                    Assert.Equal(1, clicks);

                    // colours: a dialog's choice goes to the form's section as an HTML colour
                    form.BackColor = Color.Red;
                    Ui.WhenDialogShows(PressOk);
                    // OK accepts the form's current Red, which is stored by its name rather than
                    // as a hex code.
                    ContextMenuHelper.SelectBackColor(form);
                    Assert.Equal("Red", IniHelper.ReadValue(null, "Menu", "BackColor"));
                    IniHelper.WriteValue(null, "Menu", "BackColor", "#102030");
                    ContextMenuHelper.SetBackColorFromIni(form);
                    // #102030 parses to red 0x10, green 0x20 and blue 0x30. Comparing ToArgb
                    // ignores whether a Color is named, and so dark a background gets white from
                    // GetContrastColor.
                    Assert.Equal(Color.FromArgb(0x10, 0x20, 0x30).ToArgb(), form.BackColor.ToArgb());
                    Assert.Equal(Color.White, ColorHelper.GetContrastColor(form.BackColor));
                    Ui.WhenDialogShows(dialog => dialog.DialogResult = DialogResult.Cancel);
                    // Cancelling returns null and writes nothing, so reading Pen falls back to the
                    // supplied default.
                    Assert.Null(ColorHelper.SelectColor(form, Color.Blue, "Pen"));
                    Assert.Equal("#FFFFFF", IniHelper.ReadValue(null, "Menu", "Pen", "#FFFFFF"));

                    // fonts: the dialog's choice is written, and GetFont reads it back
                    var label = new Label { Name = "Caption", Font = new Font(FontFamily.GenericSansSerif, 12, FontStyle.Bold) };
                    Ui.WhenDialogShows(PressOk);
                    ContextMenuHelper.SelectControlFont(form, label);
                    var saved = IniHelper.ReadValue(null, "Menu", "Caption.Font");
                    // The stored text is "name,size,bold": for this label, size 12 and True.
                    Assert.Equal(label.Font.Name + "," + label.Font.Size + "," + label.Font.Bold, saved);
                    IniHelper.WriteValue(null, "Menu", "Caption.Font", label.Font.Name + ",20,False");
                    // GetFont takes a section, a key and a fallback font, and parses the edited
                    // "name,20,False" into a 20-point, non-bold font.
                    var font = FontUxer.GetFont("Menu", "Caption.Font", SystemFonts.DefaultFont);
                    Assert.Equal((20f, false), (font.Size, font.Bold));
                }
            });
        }

        [Fact]
        public void DateDialogReturnsTheDateAndToastShowsThenCloses()
        {
            Ui.Run(() =>
            {
                Ui.WhenDialogShows(PressOk);
                // OK returns the date the dialog opened with, while closing without OK gives null.
                Assert.Equal(new DateTime(2026, 12, 24), DatePickerHelper.ShowDateDialog(new DateTime(2026, 12, 24)));
                Ui.WhenDialogShows(dialog => dialog.Close());
                Assert.Null(DatePickerHelper.ShowDateDialog());

                using (var owner = new Form())
                {
                    owner.Show();
                    // The toast is already open when ShowAsync returns its task, so it can be
                    // found among the open forms before waiting.
                    var task = ToastNotifier.ShowAsync(owner, "保存しました", Color.Green, 100);
                    var toast = Application.OpenForms.OfType<NoActivateForm>().Single();
                    Assert.Equal("保存しました", toast.Controls.OfType<Label>().Single().Text);
                    while (!task.IsCompleted) Application.DoEvents();
                    Assert.True(toast.IsDisposed);
                    Assert.Empty(Application.OpenForms.OfType<NoActivateForm>());
                }
            });
        }
    }
}
