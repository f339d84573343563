/*
 * Fetches products from the server on construction and sorts them into two bound lists: plans
 * ordered by DisplayOrder, and items whose producttype is "2". The first item of each non-empty
 * list is marked checked, so each list starts with a selection.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json.Linq;
using soldavik.Api;
using soldavik.Models;
using soldavik.Utils;

namespace soldavik.Common
{
    public class VipViewModel : ViewModelBase
    {
        /// <summary>
        /// 会员套餐（按时长排序，终身在最后）
        /// </summary>
        public ObservableCollection<VipInfoModel> VipInfoModels { get; set; } = new ObservableCollection<VipInfoModel>();
        /// <summary>
        /// 加油包（producttype 为 2）
        /// </summary>
        public ObservableCollection<VipInfoModel> OilInfoModels { get; set; } = new ObservableCollection<VipInfoModel>();

        public VipViewModel()
        {
            LoadProducts();
        }

        /// <summary>
        /// Request errors are logged; a null result leaves both lists unchanged.
        /// </summary>
        private async void LoadProducts()
        {
            try
            {
                JArray products = await NewRequestApi.GetProductInfo(new JObject());
                if (products != null) SetProducts(products);
            }
            catch (Exception ex)
            {
                Log.log("（会员）商品列表获取失败：" + ex.Message);
            }
        }

        public void SetProducts(JArray products)
        {
            VipInfoModels.Clear();
            OilInfoModels.Clear();
            // index counts only JObject entries, and each missing field becomes a null string.
            var items = products.OfType<JObject>().Select((p, index) => new VipInfoModel(index, (string)p["title"], (string)p["productid"],
                (string)p["productname"], (string)p["orginalprice"], (string)p["realprice"], (string)p["quantity"],
                (string)p["producttype"], (string)p["duration"], (string)p["sellquantity"], (string)p["note"])).ToList();
            // producttype is compared as a string, so a missing type counts as a plan; OrderBy is
            // stable, so equal DisplayOrder values keep server order.
            foreach (VipInfoModel item in items.Where(p => p.producttype != "2").OrderBy(p => p.DisplayOrder)) VipInfoModels.Add(item);
            foreach (VipInfoModel item in items.Where(p => p.producttype == "2")) OilInfoModels.Add(item);
            if (VipInfoModels.Count > 0) VipInfoModels[0].isChecked = true;
            if (OilInfoModels.Count > 0) OilInfoModels[0].isChecked = true;
        }
    }
}
