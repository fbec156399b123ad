using System.Windows.Forms;

namespace SybeFen
{
    public partial class CloudService : Form
    {
    }
}
