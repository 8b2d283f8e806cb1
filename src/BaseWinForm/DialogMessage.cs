/*
 * Builds a fixed-size wait window centred on screen: a label above a progress bar, and an OK
 * button below them. The controls are public so callers can pass them to Interface.DialogForm.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BaseWinForm
{
    /// <summary>
    /// Окно ожидания: надпись, бегущая полоса и кнопка
    /// </summary>
    public class DialogMessage : Form
    {
        public Button button1 = new Button();
        public ProgressBar progressBar1 = new ProgressBar();
        public Label label1 = new Label();

        public DialogMessage()
        {
            label1.SetBounds(12, 12, 276, 20);
            progressBar1.SetBounds(12, 40, 276, 16);
            button1.SetBounds(213, 66, 75, 23);
            button1.Text = "ОК";
            // Hidden at first; the show_all step of DialogForm makes the button visible.
            button1.Visible = false;
            Controls.AddRange(new Control[] { label1, progressBar1, button1 });
            ClientSize = new Size(300, 100);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Загрузчик";
        }
    }
}
