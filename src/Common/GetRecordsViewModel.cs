/*
 * Loads the user's points history from the server and splits it into two bound lists: entries
 * whose quantity starts with a minus sign go to ConsumeRecords, and all others go to AddRecords.
 * Loading starts from the constructor and is skipped when no user ID is stored.
 */
using System;
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;
using soldavik.Api;
using soldavik.Models;
using soldavik.Utils;

namespace soldavik.Common
{
    public class GetRecordsViewModel : ViewModelBase
    {
        /// <summary>
        /// 积分获取记录
        /// </summary>
        public ObservableCollection<GetRecordsModel> AddRecords { get; set; } = new ObservableCollection<GetRecordsModel>();
        /// <summary>
        /// 积分消耗记录（数量为负）
        /// </summary>
        public ObservableCollection<GetRecordsModel> ConsumeRecords { get; set; } = new ObservableCollection<GetRecordsModel>();

        public GetRecordsViewModel()
        {
            LoadRecords();
        }

        /// <summary>
        /// This is async void, so the constructor starts it without waiting and the lists fill
        /// after construction; request and parsing errors are logged, not thrown.
        /// </summary>
        public async void LoadRecords()
        {
            if (UserInfo.GetSettingString("userid").Length == 0) return;
            try
            {
                JObject result = await NewRequestApi.UserRightRecord(new JObject());
                // The lists are cleared only after the request returns, so a failed request keeps
                // the old lists, while a reply without a list array leaves both empty.
                AddRecords.Clear();
                ConsumeRecords.Clear();
                if (result?["list"] is not JArray list) return;
                foreach (JToken item in list)
                {
                    // For example, a quantity of "-20" goes to ConsumeRecords, and "20" or a
                    // missing quantity goes to AddRecords.
                    var record = new GetRecordsModel((string)item["quantity"], (string)item["desc"], (string)item["timeformat"]);
                    (record.quantity != null && record.quantity.StartsWith("-") ? ConsumeRecords : AddRecords).Add(record);
                }
            }
            catch (Exception ex)
            {
                Log.log("（积分）记录获取失败：" + ex.Message);
            }
        }
    }
}
