// Stand-in for the simulator proper, which is not part of this code: it shows the program's main window.
using System.Windows.Forms;

namespace Substation_Simulator
{
    public class Class1
    {
        public static void fun()
        {
            new Form { Text = Application.ProductName }.ShowDialog();
        }
    }
}
