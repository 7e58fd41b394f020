using System;

namespace MesKeeper.DownloadDog
{
    [Serializable]
    class Item
    {
        public string Url { get; set; }

        public string Path { get; set; }

        public long Size { get; set; }

        public bool Replace { get; set; }

        public Item()
        {
            Replace = true;
        }
    }


    class Methods
    {
        public static void ComfirmDownload(Item[] items, string title)
        {
            if (items == null) { return; }
            if (items.Length < 1) { return; }
            Apewer.RuntimeUtility.InBackground(() =>
            {
                Program.BeginInvoke(() =>
                {
                    var form = new DownForm(items);
                    if (title.NotEmpty()) { form.Text = title; }
                    form.Show();
                });
            }, false);
        }

        public static void ComfirmDownload(Apewer.Json array, string title)
        {
            if (!array) { return; }
            ComfirmDownload(array.Array<Item>(true), title);
        }
    }
}
