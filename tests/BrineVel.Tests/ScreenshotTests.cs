/*
 * Opens MainForm's screenshot panel against a StandIn screen, loads the picture, presses device
 * keys and changes the ink color, then checks pixels of the panel's m_image bitmap. The panel does
 * its loading on m_bgScreenshotWorker, so each step waits through Ui.pumpUntil for that worker to
 * go idle before it clicks or reads pixels.
 */
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RennoRen;
using Xunit;

namespace BrineVel.Tests
{
    public class ScreenshotTests
    {
        private static readonly int INK = Color.FromArgb(34, 35, 31).ToArgb();
        private static readonly int BACKGROUND = Color.FromArgb(219, 232, 217).ToArgb();

        private static bool ink(ScreenshotForm panel, int x, int y)
        {
            return Ui.field<Bitmap>(panel, "m_image").GetPixel(x, y).ToArgb() == INK;
        }

        // the key code along the bottom of the stand-in's screen: 8 squares, high bit first
        private static int keyCode(ScreenshotForm panel)
        {
            // Square i is tested at x = 16(i+1) + 4, that is 20, 36, ..., 132, on y 228. For
            // example, 'D' (0x44) shows as ink in squares 1 and 5.
            return Enumerable.Range(0, 8).Sum(i => ink(panel, 16 * (i + 1) + 4, 228) ? 0x80 >> i : 0);
        }

        private static void press(ScreenshotForm panel, string strButton, int iKey)
        {
            // Waits for an idle worker before clicking, then for both an idle worker and the
            // expected key code, so the picture checked is the one drawn after this key.
            BackgroundWorker worker = Ui.field<BackgroundWorker>(panel, "m_bgScreenshotWorker");
            Ui.pumpUntil(() => !worker.IsBusy);
            Ui.click(panel, strButton);
            Ui.pumpUntil(() => !worker.IsBusy && keyCode(panel) == iKey);
        }

        [Fact]
        public void thePanelShowsTheScreenAndPressesTheKeys()
        {
            using (StandIn standIn = new StandIn(""))
            using (MainForm form = Ui.mainForm())
            {
                Ui.click(form, "m_btScreenshot");
                ScreenshotForm panel = Ui.field<ScreenshotForm>(form, "m_screenshotForm");
                BackgroundWorker worker = Ui.field<BackgroundWorker>(panel, "m_bgScreenshotWorker");
                Ui.pumpUntil(() => !worker.IsBusy);
                Ui.click(panel, "btLoadScreenshort");
                Ui.pumpUntil(() => !worker.IsBusy && ink(panel, 20, 20));
                Bitmap image = Ui.field<Bitmap>(panel, "m_image");
                // The corners and (31, 31) are ink while (32, 32) is background, so the marker
                // square stops before x and y of 32.
                Assert.True(ink(panel, 0, 0) && ink(panel, 319, 239) && ink(panel, 31, 31));
                Assert.Equal(BACKGROUND, image.GetPixel(32, 32).ToArgb());
                Assert.Equal(BACKGROUND, image.GetPixel(160, 120).ToArgb());

                press(panel, "btDown", 'D');
                // After Down, (20, 36) and (31, 47) are ink and (20, 20) is not, so the marker
                // moved 16 pixels down.
                Assert.True(ink(panel, 20, 36) && ink(panel, 31, 47));
                Assert.Equal(BACKGROUND, image.GetPixel(20, 20).ToArgb());

                // Alt is clicked without waiting for a key code. M pressed after it is expected to
                // report '1'.
                Ui.click(panel, "btAlt");
                press(panel, "btM", '1');
                press(panel, "btBacklight", '0');
                Assert.Equal("Картинка считана", Ui.field<ToolStripStatusLabel>(form, "m_tsStatusLabel").Text);

                // Цвет чернил перерисовывает последнюю картинку выбранным цветом
                Color custom = Color.FromArgb(200, 10, 10);
                // The handler reaches the ColorDialog through the shown dialog's private owner
                // field by reflection, sets the color, then answers OK.
                Ui.answerDialog(dialog =>
                {
                    ((ColorDialog)dialog.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog)).Color = custom;
                    dialog.DialogResult = DialogResult.OK;
                });
                Ui.click(panel, "btFontColor");
                // Ink pixels take the new color while background pixels stay as they were.
                Assert.Equal(custom.ToArgb(), image.GetPixel(20, 36).ToArgb());
                Assert.Equal(BACKGROUND, image.GetPixel(20, 20).ToArgb());
            }
        }
    }
}
