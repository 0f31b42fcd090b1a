// Stand-in for HartleyCF's file picker: hands on to System.Windows.Forms.OpenFileDialog.
// Windows CE paths use '\', so the initial folder's are turned into '/'.
using System.Windows.Forms;

namespace HartleyCF
{
    public class OpenFileDlg
    {
        public string InitialDirectory;
        public string Filter;
        public int FilterIndex;
        public string FileName = string.Empty;

        public DialogResult ShowDialog()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.InitialDirectory = InitialDirectory.Replace('\\', '/');
                dialog.Filter = Filter;
                dialog.FilterIndex = FilterIndex;
                DialogResult result = dialog.ShowDialog();
                FileName = dialog.FileName;
                return result;
            }
        }
    }
}
