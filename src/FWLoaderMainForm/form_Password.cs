/*
 * Shows an empty dialog titled Password; its constructor only runs InitializeComponent.
 */
using System.Windows.Forms;

namespace FWLoaderMainForm
{
    public partial class form_Password : Form
    {
        public form_Password()
        {
            InitializeComponent();
        }
    }
}
