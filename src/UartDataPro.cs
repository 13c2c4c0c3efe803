/*
 * Declares a delegate taking a colour and text to append.
 */
using System.Windows.Forms;

using System.Drawing;
namespace GUart
{
    public class UartDataPro
    {

        public delegate void LogAppendDelegate(Color color, string text);
    }


   
}
