/*
 * Describes one purchasable membership product, with prices, quantities and duration kept as
 * strings, and derives a lifetime flag and a sort key from duration and title. It implements
 * INotifyPropertyChanged itself, and only the isChecked wrapper raises the event.
 */
using System;
using System.ComponentModel;

namespace soldavik.Models
{
    public class VipInfoModel : INotifyPropertyChanged
    {
        public int index { get; set; }
        public string title { get; set; }
        public string productid { get; set; }
        public string productname { get; set; }
        public string orginalprice { get; set; }
        public string realprice { get; set; }
        public string quantity { get; set; }
        public string producttype { get; set; }
        public string duration { get; set; }
        public bool IsLifetime
        {
            // A duration of "36500", or a title containing 终身 or 永久, counts as lifetime. A null
            // title is read as empty, so Contains is never called on null.
            get { return duration == "36500" || (title ?? "").Contains("终身") || (title ?? "").Contains("永久"); }
        }

        public int DisplayOrder
        {
            get
            {
                // Checks run in order and the first match wins. Duration "365" with title 终身年卡
                // gives 4, not 3. Duration "7" with a title containing 月 gives 1. Duration "90"
                // with title 季卡 matches none and gives 5.
                if (IsLifetime) return 4; // 终身
                if (duration == "1" || (title ?? "").Contains("日会员")) return 0;
                if (duration == "7" || (title ?? "").Contains("周")) return 1;
                if (duration == "30" || duration == "31" || (title ?? "").Contains("月")) return 2;
                if (duration == "365" || (title ?? "").Contains("年")) return 3;
                return 5; // 兜底
            }
        }
        public string sellquantity { get; set; }
        public string note { get; set; }
        public bool IsChecked { get; set; }
        /// <summary>
        /// Raises the event under "IsChecked", the storage property's name, and only when the value
        /// actually changes.
        /// </summary>
        public bool isChecked { get => IsChecked; set { if (IsChecked != value) { IsChecked = value; OnPropertyChanged("IsChecked"); } } }
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public VipInfoModel(int index, string title, string productid, string productname, string orginalprice, string realprice,
            string quantity, string producttype, string duration, string sellquantity, string note, bool isChecked = false)
        {
            this.index = index;
            this.title = title;
            this.productid = productid;
            this.productname = productname;
            this.orginalprice = orginalprice;
            this.realprice = realprice;
            this.quantity = quantity;
            this.producttype = producttype;
            this.duration = duration;
            this.sellquantity = sellquantity;
            this.note = note;
            this.isChecked = isChecked;
        }
    }
}
