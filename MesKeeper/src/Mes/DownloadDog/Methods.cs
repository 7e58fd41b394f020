/*
 * Opens a download window for a list of items, or a JSON array of them, on the UI thread with an
 * optional title; a null or empty list opens nothing.
 */
using System;
using Apewer;
using Apewer.Web;
using System.Windows.Forms;
using Forms = System.Windows.Forms;

namespace MesKeeper.Mes.DownloadDog
{
    internal class Methods
    {
        public static void ComfirmDownload(Item[] items, string title)
        {
            if (items == null) return;
            if (items.Length < 1) return;
            Program.BeginInvoke(delegate ()
            {
                var form = new DownForm(items);
                if (title.NotEmpty()) form.Text = title;
                form.Show();
            });
        }

        public static void ComfirmDownload(Json array, string title)
        {
            if (!array) return;
            ComfirmDownload(array.Array<Item>(), title);
        }
    }
}
