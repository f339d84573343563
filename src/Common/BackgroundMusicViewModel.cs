/*
 * Supplies twelve background-music category lists for binding. They are filled once, at
 * construction, from one of two sources. If the BackgroundMusicDatas1 setting holds text, all
 * twelve lists are rebuilt from JSON stored in settings. Otherwise the online music list is
 * fetched, each category array is turned into BackgroundMusicModel items on the UI dispatcher, and
 * every list is written back to settings so that later constructions take the cached path.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using soldavik.Api;
using soldavik.Models;
using soldavik.Utils;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;

namespace soldavik.Common
{
    public class BackgroundMusicViewModel :ViewModelBase
    {
        /// <summary>
        /// List N holds the entries of items[N-1] from the online response, and it is cached under
        /// the setting key BackgroundMusicDatasN. Both paths rely on that fixed index-to-list
        /// mapping.
        /// </summary>
        public ObservableCollection<BackgroundMusicModel> backgroundMusicDatas1 { get; set; } = new ObservableCollection<BackgroundMusicModel>();
        public ObservableCollection<BackgroundMusicModel> backgroundMusicDatas2 { get; set; } = new ObservableCollection<BackgroundMusicModel>();
        public ObservableCollection<BackgroundMusicModel> backgroundMusicDatas3 { get; set; } = new ObservableCollection<BackgroundMusicModel>();
        public ObservableCollection<BackgroundMusicModel> backgroundMusicDatas4 { get; set; } = new ObservableCollection<BackgroundMusicModel>();
        public ObservableCollection<BackgroundMusicModel> backgroundMusicDatas5 { get; set; } = new ObservableCollection<BackgroundMusicModel>();
        public ObservableCollection<BackgroundMusicModel> backgroundMusicDatas6 { get; set; } = new ObservableCollection<BackgroundMusicModel>();
        public ObservableCollection<BackgroundMusicModel> backgroundMusicDatas7 { get; set; } = new ObservableCollection<BackgroundMusicModel>();
        public ObservableCollection<BackgroundMusicModel> backgroundMusicDatas8 { get; set; } = new ObservableCollection<BackgroundMusicModel>();
        public ObservableCollection<BackgroundMusicModel> backgroundMusicDatas9 { get; set; } = new ObservableCollection<BackgroundMusicModel>();
        public ObservableCollection<BackgroundMusicModel> backgroundMusicDatas10 { get; set; } = new ObservableCollection<BackgroundMusicModel>();
        public ObservableCollection<BackgroundMusicModel> backgroundMusicDatas11 { get; set; } = new ObservableCollection<BackgroundMusicModel>();
        public ObservableCollection<BackgroundMusicModel> backgroundMusicDatas12 { get; set; } = new ObservableCollection<BackgroundMusicModel>();
        /// <summary>
        /// initBackgroundMusicDatas is async void, so the constructor cannot await it. The cached
        /// path contains no await and finishes before the constructor returns. On the online path,
        /// the lists are still empty when the constructor returns and fill in later; an exception
        /// thrown after the first await is not seen by the code that created the object.
        /// </summary>
        public BackgroundMusicViewModel()
        {
            initBackgroundMusicDatas();
        }

        /// <summary>
        /// The setting BackgroundMusicDatas1 on its own decides which source is used. An empty
        /// string or null means nothing has been cached yet.
        /// </summary>
        private async void initBackgroundMusicDatas()
        {
            
            string data1 =  UserInfo.GetSettingString("BackgroundMusicDatas1");
            if (data1 !="" && data1!=null)
            {
                // The stored text is read again rather than reusing data1, and it is cast to
                // JArray. This works because the online path saves each list as a JSON array. Each
                // property is given a new collection instance instead of having items added to the
                // existing one. Keys 2 to 12 are read without checking, on the assumption that
                // they were written together with key 1.
                var jsonArray1 = (JArray)JsonConvert.DeserializeObject(UserInfo.GetSettingString("BackgroundMusicDatas1"));
                backgroundMusicDatas1 = jsonArray1.ToObject<ObservableCollection<BackgroundMusicModel>>();
                var jsonArray2 = (JArray)JsonConvert.DeserializeObject(UserInfo.GetSettingString("BackgroundMusicDatas2"));
                backgroundMusicDatas2 = jsonArray2.ToObject<ObservableCollection<BackgroundMusicModel>>();
                var jsonArray3 = (JArray)JsonConvert.DeserializeObject(UserInfo.GetSettingString("BackgroundMusicDatas3"));
                backgroundMusicDatas3 = jsonArray3.ToObject<ObservableCollection<BackgroundMusicModel>>();
                var jsonArray4 = (JArray)JsonConvert.DeserializeObject(UserInfo.GetSettingString("BackgroundMusicDatas4"));
                backgroundMusicDatas4 = jsonArray4.ToObject<ObservableCollection<BackgroundMusicModel>>();
                var jsonArray5 = (JArray)JsonConvert.DeserializeObject(UserInfo.GetSettingString("BackgroundMusicDatas5"));
                backgroundMusicDatas5 = jsonArray5.ToObject<ObservableCollection<BackgroundMusicModel>>();
                var jsonArray6 = (JArray)JsonConvert.DeserializeObject(UserInfo.GetSettingString("BackgroundMusicDatas6"));
                backgroundMusicDatas6 = jsonArray6.ToObject<ObservableCollection<BackgroundMusicModel>>();
                var jsonArray7 = (JArray)JsonConvert.DeserializeObject(UserInfo.GetSettingString("BackgroundMusicDatas7"));
                backgroundMusicDatas7 = jsonArray7.ToObject<ObservableCollection<BackgroundMusicModel>>();
                var jsonArray8 = (JArray)JsonConvert.DeserializeObject(UserInfo.GetSettingString("BackgroundMusicDatas8"));
                backgroundMusicDatas8 = jsonArray8.ToObject<ObservableCollection<BackgroundMusicModel>>();
                var jsonArray9 = (JArray)JsonConvert.DeserializeObject(UserInfo.GetSettingString("BackgroundMusicDatas9"));
                backgroundMusicDatas9 = jsonArray9.ToObject<ObservableCollection<BackgroundMusicModel>>();
                var jsonArray10 = (JArray)JsonConvert.DeserializeObject(UserInfo.GetSettingString("BackgroundMusicDatas10"));
                backgroundMusicDatas10 = jsonArray10.ToObject<ObservableCollection<BackgroundMusicModel>>();
                var jsonArray11 = (JArray)JsonConvert.DeserializeObject(UserInfo.GetSettingString("BackgroundMusicDatas11"));
                backgroundMusicDatas11 = jsonArray11.ToObject<ObservableCollection<BackgroundMusicModel>>();
                var jsonArray12 = (JArray)JsonConvert.DeserializeObject(UserInfo.GetSettingString("BackgroundMusicDatas12"));
                backgroundMusicDatas12 = jsonArray12.ToObject<ObservableCollection<BackgroundMusicModel>>();
            }
            else
            {
                // If the query returns null, the method stops here. All twelve lists stay empty
                // and nothing is cached, so the next construction tries the network again.
                JObject BgmDatas = await RequestApi.queryOnlineMusicList(null);
                if (BgmDatas == null) return;
                // Task.Run moves onto a pool thread, and Dispatcher.Invoke immediately sends all
                // parsing and every Add back to the UI thread, where collections bound to the view
                // are modified. Invoke blocks the pool thread until the work is done, and the
                // outer await resumes once it is.
                await Task.Run(() => { 
                    Application.Current.Dispatcher.Invoke(()=> {
                        
                        // The response must have an "items" array with at least twelve entries in
                        // fixed category order. Each entry needs an "item" array of objects whose
                        // id, name and url values are read as strings.
                        JToken BgmItems = BgmDatas["items"];
                        //1轻松休闲
                        foreach (JObject item in (JArray)BgmItems[0]["item"])
                        {
                            // Each model takes id, name and url as strings, with false as the
                            // fourth constructor argument. The same pattern repeats for every
                            // category.
                            BackgroundMusicModel model = new BackgroundMusicModel(item["id"].ToString(), item["name"].ToString(), item["url"].ToString(),false);
                            backgroundMusicDatas1.Add(model);
                        }
                        //2抒情悠扬
                        foreach (JObject item in (JArray)BgmItems[1]["item"])
                        {
                            BackgroundMusicModel model = new BackgroundMusicModel(item["id"].ToString(), item["name"].ToString(), item["url"].ToString(),false);
                            backgroundMusicDatas2.Add(model);
                        }
                        //3运动节奏
                        foreach (JObject item in (JArray)BgmItems[2]["item"])
                        {
                            BackgroundMusicModel model = new BackgroundMusicModel(item["id"].ToString(), item["name"].ToString(), item["url"].ToString(),false);
                            backgroundMusicDatas3.Add(model);
                        }
                        //4温暖治愈
                        foreach (JObject item in (JArray)BgmItems[3]["item"])
                        {
                            BackgroundMusicModel model = new BackgroundMusicModel(item["id"].ToString(), item["name"].ToString(), item["url"].ToString(),false);
                            backgroundMusicDatas4.Add(model);
                        }
                        //5新闻资讯
                        foreach (JObject item in (JArray)BgmItems[4]["item"])
                        {
                            BackgroundMusicModel model = new BackgroundMusicModel(item["id"].ToString(), item["name"].ToString(), item["url"].ToString(),false);
                            backgroundMusicDatas5.Add(model);
                        }
                        //6科技未来
                        foreach (JObject item in (JArray)BgmItems[5]["item"])
                        {
                            BackgroundMusicModel model = new BackgroundMusicModel(item["id"].ToString(), item["name"].ToString(), item["url"].ToString(),false);
                            backgroundMusicDatas6.Add(model);
                        }
                        //7悬疑紧张
                        foreach (JObject item in (JArray)BgmItems[6]["item"])
                        {
                            BackgroundMusicModel model = new BackgroundMusicModel(item["id"].ToString(), item["name"].ToString(), item["url"].ToString(),false);
                            backgroundMusicDatas7.Add(model);
                        }
                        //8浪漫
                        foreach (JObject item in (JArray)BgmItems[7]["item"])
                        {
                            BackgroundMusicModel model = new BackgroundMusicModel(item["id"].ToString(), item["name"].ToString(), item["url"].ToString(),false);
                            backgroundMusicDatas8.Add(model);
                        }
                        //9广告背景
                        foreach (JObject item in (JArray)(BgmItems[8]["item"]))
                        {
                            BackgroundMusicModel model = new BackgroundMusicModel(item["id"].ToString(), item["name"].ToString(), item["url"].ToString(),false);
                            backgroundMusicDatas9.Add(model);
                        }
                        //10美食风格
                        foreach (JObject item in (JArray)(BgmItems[9]["item"]))
                        {
                            BackgroundMusicModel model = new BackgroundMusicModel(item["id"].ToString(), item["name"].ToString(), item["url"].ToString(),false);
                            backgroundMusicDatas10.Add(model);
                        }
                        //11民族风格
                        foreach (JObject item in (JArray)(BgmItems[10]["item"]))
                        {
                            BackgroundMusicModel model = new BackgroundMusicModel(item["id"].ToString(), item["name"].ToString(), item["url"].ToString(),false);
                            backgroundMusicDatas11.Add(model);
                        }
                        //12特朗普专用
                        foreach (JObject item in (JArray)(BgmItems[11]["item"]))
                        {
                            // The twelfth category, items[11], fills backgroundMusicDatas12. It is
                            // the last index the response must contain.
                            BackgroundMusicModel model = new BackgroundMusicModel(item["id"].ToString(), item["name"].ToString(), item["url"].ToString(),false);
                            backgroundMusicDatas12.Add(model);
                        }
                        // Caching happens only after all twelve loops have succeeded. An exception
                        // in any loop skips every write, and the next start fetches online again.
                        // For example, if items[0].item holds three objects, backgroundMusicDatas1
                        // gets three models and BackgroundMusicDatas1 stores a three-element JSON
                        // array. An empty category stores "[]", which is still non-empty text, so
                        // the cached path is chosen next time.
                        UserInfo.UpdateSettingString("BackgroundMusicDatas1", JsonConvert.SerializeObject(backgroundMusicDatas1));
                        UserInfo.UpdateSettingString("BackgroundMusicDatas2", JsonConvert.SerializeObject(backgroundMusicDatas2));
                        UserInfo.UpdateSettingString("BackgroundMusicDatas3", JsonConvert.SerializeObject(backgroundMusicDatas3));
                        UserInfo.UpdateSettingString("BackgroundMusicDatas4", JsonConvert.SerializeObject(backgroundMusicDatas4));
                        UserInfo.UpdateSettingString("BackgroundMusicDatas5", JsonConvert.SerializeObject(backgroundMusicDatas5));
                        UserInfo.UpdateSettingString("BackgroundMusicDatas6", JsonConvert.SerializeObject(backgroundMusicDatas6));
                        UserInfo.UpdateSettingString("BackgroundMusicDatas7", JsonConvert.SerializeObject(backgroundMusicDatas7));
                        UserInfo.UpdateSettingString("BackgroundMusicDatas8", JsonConvert.SerializeObject(backgroundMusicDatas8));
                        UserInfo.UpdateSettingString("BackgroundMusicDatas9", JsonConvert.SerializeObject(backgroundMusicDatas9));
                        UserInfo.UpdateSettingString("BackgroundMusicDatas10", JsonConvert.SerializeObject(backgroundMusicDatas10));
                        UserInfo.UpdateSettingString("BackgroundMusicDatas11", JsonConvert.SerializeObject(backgroundMusicDatas11));
                        UserInfo.UpdateSettingString("BackgroundMusicDatas12", JsonConvert.SerializeObject(backgroundMusicDatas12));
                    });
                    
                });
            }
        }
    }
}
