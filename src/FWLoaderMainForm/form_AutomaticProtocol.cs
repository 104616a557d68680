/*
 * Shows an empty dialog titled Automatic Protocol; its constructor only runs InitializeComponent.
 */
using System.Windows.Forms;

namespace FWLoaderMainForm
{
    public partial class form_AutomaticProtocol : Form
    {
        public form_AutomaticProtocol()
        {
            InitializeComponent();
        }
    }
}
