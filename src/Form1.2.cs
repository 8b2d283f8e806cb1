using System.Windows.Forms;
using System.IO.Ports;

using Base;
using BaseWinForm;

namespace UpdateGM
{
    public partial class Form1 : System.Windows.Forms.Form
    {


    }
}
