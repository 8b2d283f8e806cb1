/*
 * Defines codes that name which control of a window to change and how, and Interface, which
 * applies them. Each control method checks InvokeRequired. When called off the UI thread, it
 * re-runs itself through Invoke on the owning control, so the caller waits until the UI thread has
 * made the change. DialogForm does no such marshalling, so it must be called on the window's own
 * thread. After each step it pumps pending messages with Application.DoEvents. The two lock
 * objects and the stop flag are public for callers; nothing in this class uses them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BaseWinForm
{
    public enum LightComPort
    {
        Grey,
        Green,
        Red
    }

    public enum TypWindows
    {
        Form1,          // список портов и кнопка соединения
        Form1_Button,   // кнопка соединения
        Form1_CheckBox  // флажок "ознакомлен"
    }

    public enum TypeActionForControl
    {
        ComboBox_Clear,
        ComboBox_AddItem,
        ComboBox_SelectNada, // выбрать первый элемент
        ComboBox_Visible,
        Enable_False
    }

    public enum StatusDialog
    {
        show_all,
        show_rechange,
        show_info,
        hide_all
    }

    /// <summary>
    /// Действия с элементами окна из любого потока
    /// </summary>
    public class Interface
    {
        public Object lockerFindAdapter = new Object();
        public Object lockerInterface = new Object();
        public bool m_StopProgramm;

        //-------------------------------------------------------------------------------------------------
        // Цвет списка портов: есть ли связь
        public void LightListComPort(Form form, ToolStripComboBox Combo, LightComPort Light)
        {
            if (form.InvokeRequired)
            {
                // Invoke runs the same call again on the UI thread and waits, so the colour is set
                // before this method returns.
                form.Invoke((MethodInvoker)delegate { LightListComPort(form, Combo, Light); });
                return;
            }
            // Grey, or any other value, gives LightGray.
            if (Light == LightComPort.Green)
                Combo.BackColor = Color.LightGreen;
            else if (Light == LightComPort.Red)
                Combo.BackColor = Color.Red;
            else
                Combo.BackColor = Color.LightGray;
        }
        //-------------------------------------------------------------------------------------------------
        public void ShowListComPort(Form form, ToolStripComboBox Combo)
        {
            // Only shows the list. Hiding it goes through the ComboBox_Visible action with bState
            // false.
            if (form.InvokeRequired)
                form.Invoke((MethodInvoker)delegate { Combo.Visible = true; });
            else
                Combo.Visible = true;
        }
        //-------------------------------------------------------------------------------------------------
        public void SetActionControlButton(ToolStrip Bar, TypWindows Window, bool bState, string strText,
            TypeActionForControl Action, ToolStripComboBox Combo, ToolStripButton Button, CheckBox Check = null)
        {
            // Bar's thread is used for every control passed in, so Combo, Button and Check must
            // belong to the same UI thread as Bar.
            if (Bar.InvokeRequired)
            {
                Bar.Invoke((MethodInvoker)delegate { SetActionControlButton(Bar, Window, bState, strText, Action, Combo, Button, Check); });
                return;
            }
            switch (Action)
            {
                case TypeActionForControl.ComboBox_Clear:
                    Combo.Items.Clear();
                    break;
                case TypeActionForControl.ComboBox_AddItem:
                    Combo.Items.Add(strText);
                    break;
                case TypeActionForControl.ComboBox_SelectNada:
                    // Guards the empty list, where setting SelectedIndex to 0 would throw
                    // ArgumentOutOfRangeException.
                    if (Combo.Items.Count > 0)
                        Combo.SelectedIndex = 0;
                    break;
                case TypeActionForControl.ComboBox_Visible:
                    // The only action that uses bState as visibility.
                    Combo.Visible = bState;
                    break;
                case TypeActionForControl.Enable_False:
                    // Despite the name, the action sets the enabled state to bState. Form1 covers
                    // both the list and the button, while Form1_Button covers the button alone.
                    // For Form1_CheckBox it sets the check state instead, and Check must not be
                    // null.
                    if (Window == TypWindows.Form1)
                        Combo.Enabled = bState;
                    if (Window == TypWindows.Form1 || Window == TypWindows.Form1_Button)
                        Button.Enabled = bState;
                    // флажок снимается: перед следующей прошивкой пользователь подтверждает снова
                    if (Window == TypWindows.Form1_CheckBox)
                        Check.CheckState = bState ? CheckState.Checked : CheckState.Unchecked;
                    break;
            }
        }
        //-------------------------------------------------------------------------------------------------
        // Окно сообщения: показать окно и кнопку, бегущая полоса, текст, скрыть; затем поток окна
        // обрабатывает ждущие сообщения (окно перерисовывается)
        public void DialogForm(Form Dig, StatusDialog Status, string strText, Button Button, ProgressBar Bar, Label Label)
        {
            switch (Status)
            {
                case StatusDialog.show_all:
                    // show_all shows the window and its OK button together.
                    Dig.Show();
                    Button.Visible = true;
                    break;
                case StatusDialog.show_rechange:
                    // Marquee makes the bar run continuously without tracking any value.
                    Bar.Style = ProgressBarStyle.Marquee;
                    break;
                case StatusDialog.show_info:
                    Label.Text = strText;
                    break;
                case StatusDialog.hide_all:
                    // Hiding keeps the form, so a later show_all can show it again.
                    Dig.Hide();
                    break;
            }
            // Runs for every status so changes are painted at once, even during a long step on the
            // UI thread. It also dispatches pending input, so click handlers may run before
            // DialogForm returns.
            Application.DoEvents();
        }
    }
}
