/*
 * Holds a transfer's name, owning control, UI culture and progress, plus a Result flag.
 */
using System.Globalization;
using System.Windows.Forms;

namespace DataProxy
{
    public class TrasferData
    {
        public bool Result { get; set; }
        public string Name { get; set; }
        public Control Owner { get; set; }
        public CultureInfo CInfo { get; set; }
        public Link.TransferProgress Progress { get; set; }
    }
}
