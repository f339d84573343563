/*
 * Loads voice-anchor catalogs for a WPF dubbing screen and exposes them to bindings, grouped by
 * category, along with search and favorites views. Construction starts an asynchronous load that
 * first tries the resource-system endpoints. When those yield nothing or throw, it falls back to
 * the versioned legacy endpoints, then a settings cache, and finally the JSON built into
 * CommonDate. Both paths fill AnchorDatas, the flat list used by search and favorites, replace the
 * contents of AnchorTpyesDatas, the per-category lists the UI shows, and store AnchorDatas in the
 * AnchorDataList setting. Favorites live in two SQLite tables reached through SqliteHelperUtil,
 * one for ordinary anchors and one for emotion anchors. Three visibility strings switch between
 * the full, search and favorites views, and each handler leaves exactly one of them Visible.
 */
using Microsoft.Expression.Drawing.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using soldavik.Api;
using soldavik.Models;
using soldavik.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace soldavik.Common
{
    /// <summary>
    /// Every bindable property setter calls the inherited onPropertyChanged with its own name as a
    /// string literal, so a renamed property must have its literal renamed too or bindings stop
    /// refreshing.
    /// </summary>
    public class AnchorViewModel : ViewModelBase
    {

        /// <summary>
        /// Starts with several identical copies of one category holding one sample anchor, so bound
        /// lists have items before loading finishes. Both load paths call Clear and then add the
        /// real categories; if loading fails entirely, these entries remain. Collection_emotion and
        /// CancelCollection_emotion read position 4, which these initial entries already provide.
        /// </summary>
        public ObservableCollection<AnchorTpyeModel> AnchorTpyesDatas { get; set; } = new ObservableCollection<AnchorTpyeModel> {

                new AnchorTpyeModel ("1","数据加载中...","1","1",new ObservableCollection<DubbingAnchorModel>(){
                    new DubbingAnchorModel("tx_101018", "智靖", "1", "https://cdn.dubbing.example/audio/voicepersion/tx_101018_i.mp3", "大家好，我是你们的录音主播智靖。大家都说我的低音很好听，很有磁性。喜欢我声音的朋友，快来试一试吧。", null, null, "1", "1,10,12", "zh", "数据加载中...", "https://cdn.dubbing.example/app/anchor_icon1/man_153.png", null, "0", "1", null, false, "0", "0", "0", "", "", false),
                },"0"),
                new AnchorTpyeModel ("1","数据加载中...","1","1",new ObservableCollection<DubbingAnchorModel>(){
                    new DubbingAnchorModel("tx_101018", "智靖", "1", "https://cdn.dubbing.example/audio/voicepersion/tx_101018_i.mp3", "大家好，我是你们的录音主播智靖。大家都说我的低音很好听，很有磁性。喜欢我声音的朋友，快来试一试吧。", null, null, "1", "1,10,12", "zh", "数据加载中...", "https://cdn.dubbing.example/app/anchor_icon1/man_153.png", null, "0", "1", null, false, "0", "0", "0", "", "", false),
                },"0"),
                new AnchorTpyeModel ("1","数据加载中...","1","1",new ObservableCollection<DubbingAnchorModel>(){
                    new DubbingAnchorModel("tx_101018", "智靖", "1", "https://cdn.dubbing.example/audio/voicepersion/tx_101018_i.mp3", "大家好，我是你们的录音主播智靖。大家都说我的低音很好听，很有磁性。喜欢我声音的朋友，快来试一试吧。", null, null, "1", "1,10,12", "zh", "数据加载中...", "https://cdn.dubbing.example/app/anchor_icon1/man_153.png", null, "0", "1", null, false, "0", "0", "0", "", "", false),
                },"0"),
                new AnchorTpyeModel ("1","数据加载中...","1","1",new ObservableCollection<DubbingAnchorModel>(){
                    new DubbingAnchorModel("tx_101018", "智靖", "1", "https://cdn.dubbing.example/audio/voicepersion/tx_101018_i.mp3", "大家好，我是你们的录音主播智靖。大家都说我的低音很好听，很有磁性。喜欢我声音的朋友，快来试一试吧。", null, null, "1", "1,10,12", "zh", "数据加载中...", "https://cdn.dubbing.example/app/anchor_icon1/man_153.png", null, "0", "1", null, false, "0", "0", "0", "", "", false),
                },"0"),
                new AnchorTpyeModel ("1","数据加载中...","1","1",new ObservableCollection<DubbingAnchorModel>(){
                    new DubbingAnchorModel("tx_101018", "智靖", "1", "https://cdn.dubbing.example/audio/voicepersion/tx_101018_i.mp3", "大家好，我是你们的录音主播智靖。大家都说我的低音很好听，很有磁性。喜欢我声音的朋友，快来试一试吧。", null, null, "1", "1,10,12", "zh", "数据加载中...", "https://cdn.dubbing.example/app/anchor_icon1/man_153.png", null, "0", "1", null, false, "0", "0", "0", "", "", false),
                },"0"),
                new AnchorTpyeModel ("1","数据加载中...","1","1",new ObservableCollection<DubbingAnchorModel>(){
                    new DubbingAnchorModel("tx_101018", "智靖", "1", "https://cdn.dubbing.example/audio/voicepersion/tx_101018_i.mp3", "大家好，我是你们的录音主播智靖。大家都说我的低音很好听，很有磁性。喜欢我声音的朋友，快来试一试吧。", null, null, "1", "1,10,12", "zh", "数据加载中...", "https://cdn.dubbing.example/app/anchor_icon1/man_153.png", null, "0", "1", null, false, "0", "0", "0", "", "", false),
                },"0"),
                new AnchorTpyeModel ("1","数据加载中...","1","1",new ObservableCollection<DubbingAnchorModel>(){
                    new DubbingAnchorModel("tx_101018", "智靖", "1", "https://cdn.dubbing.example/audio/voicepersion/tx_101018_i.mp3", "大家好，我是你们的录音主播智靖。大家都说我的低音很好听，很有磁性。喜欢我声音的朋友，快来试一试吧。", null, null, "1", "1,10,12", "zh", "数据加载中...", "https://cdn.dubbing.example/app/anchor_icon1/man_153.png", null, "0", "1", null, false, "0", "0", "0", "", "", false),
                },"0"),
                new AnchorTpyeModel ("1","数据加载中...","1","1",new ObservableCollection<DubbingAnchorModel>(){
                    new DubbingAnchorModel("tx_101018", "智靖", "1", "https://cdn.dubbing.example/audio/voicepersion/tx_101018_i.mp3", "大家好，我是你们的录音主播智靖。大家都说我的低音很好听，很有磁性。喜欢我声音的朋友，快来试一试吧。", null, null, "1", "1,10,12", "zh", "数据加载中...", "https://cdn.dubbing.example/app/anchor_icon1/man_153.png", null, "0", "1", null, false, "0", "0", "0", "", "", false),
                },"0"),
                new AnchorTpyeModel ("1","数据加载中...","1","1",new ObservableCollection<DubbingAnchorModel>(){
                    new DubbingAnchorModel("tx_101018", "智靖", "1", "https://cdn.dubbing.example/audio/voicepersion/tx_101018_i.mp3", "大家好，我是你们的录音主播智靖。大家都说我的低音很好听，很有磁性。喜欢我声音的朋友，快来试一试吧。", null, null, "1", "1,10,12", "zh", "数据加载中...", "https://cdn.dubbing.example/app/anchor_icon1/man_153.png", null, "0", "1", null, false, "0", "0", "0", "", "", false),
                },"0"),
                new AnchorTpyeModel ("1","数据加载中...","1","1",new ObservableCollection<DubbingAnchorModel>(){
                    new DubbingAnchorModel("tx_101018", "智靖", "1", "https://cdn.dubbing.example/audio/voicepersion/tx_101018_i.mp3", "大家好，我是你们的录音主播智靖。大家都说我的低音很好听，很有磁性。喜欢我声音的朋友，快来试一试吧。", null, null, "1", "1,10,12", "zh", "数据加载中...", "https://cdn.dubbing.example/app/anchor_icon1/man_153.png", null, "0", "1", null, false, "0", "0", "0", "", "", false),
                },"0"),
                new AnchorTpyeModel ("1","数据加载中...","1","1",new ObservableCollection<DubbingAnchorModel>(){
                    new DubbingAnchorModel("tx_101018", "智靖", "1", "https://cdn.dubbing.example/audio/voicepersion/tx_101018_i.mp3", "大家好，我是你们的录音主播智靖。大家都说我的低音很好听，很有磁性。喜欢我声音的朋友，快来试一试吧。", null, null, "1", "1,10,12", "zh", "数据加载中...", "https://cdn.dubbing.example/app/anchor_icon1/man_153.png", null, "0", "1", null, false, "0", "0", "0", "", "", false),
                },"0"),
                new AnchorTpyeModel ("1","数据加载中...","1","1",new ObservableCollection<DubbingAnchorModel>(){
                    new DubbingAnchorModel("tx_101018", "智靖", "1", "https://cdn.dubbing.example/audio/voicepersion/tx_101018_i.mp3", "大家好，我是你们的录音主播智靖。大家都说我的低音很好听，很有磁性。喜欢我声音的朋友，快来试一试吧。", null, null, "1", "1,10,12", "zh", "数据加载中...", "https://cdn.dubbing.example/app/anchor_icon1/man_153.png", null, "0", "1", null, false, "0", "0", "0", "", "", false),
                },"0"),
                new AnchorTpyeModel ("1","数据加载中...","1","1",new ObservableCollection<DubbingAnchorModel>(){
                    new DubbingAnchorModel("tx_101018", "智靖", "1", "https://cdn.dubbing.example/audio/voicepersion/tx_101018_i.mp3", "大家好，我是你们的录音主播智靖。大家都说我的低音很好听，很有磁性。喜欢我声音的朋友，快来试一试吧。", null, null, "1", "1,10,12", "zh", "数据加载中...", "https://cdn.dubbing.example/app/anchor_icon1/man_153.png", null, "0", "1", null, false, "0", "0", "0", "", "", false),
                },"0"),

        };
        /// <summary>
        /// Filled by SearchAnchor with name matches from AnchorDatas and cleared at the start of
        /// every non-empty search.
        /// </summary>
        public ObservableCollection<DubbingAnchorModel> SearchAnchorDatas { get; set; } = new ObservableCollection<DubbingAnchorModel>();

        /// <summary>
        /// Ordinary favorites resolved against AnchorDatas by name; CollectionAnchor rebuilds this
        /// list from scratch on each call.
        /// </summary>
        public ObservableCollection<DubbingAnchorModel> CollectionAnchorDatas { get; set; } = new ObservableCollection<DubbingAnchorModel>();

        /// <summary>
        /// Emotion favorites, rebuilt alongside CollectionAnchorDatas from the emotion table.
        /// </summary>
        public ObservableCollection<DubbingAnchorModel> EmotionCollectionAnchorDatas { get; set; } = new ObservableCollection<DubbingAnchorModel>();
        /// <summary>
        /// Flat list of all loaded anchors, used for search and favorites lookups; it is a field,
        /// not a property, so WPF cannot bind to it. In the legacy path it holds one copy per
        /// anchor with an empty type (or 9 for emotion anchors), separate from the per-type copies
        /// in the categories. In the resource path it holds the same instances as the category
        /// lists, so flag changes show up in both places.
        /// </summary>
        public ObservableCollection<DubbingAnchorModel> AnchorDatas = new ObservableCollection<DubbingAnchorModel>();//存储所有的主播列表
        /// <summary>
        /// Visibility of the search-result view, held as the string Visible or Collapsed.
        /// </summary>
        public string ShowSearchAnchorDatasResult
        {
            get { return showSearchAnchorDatasResult; }
            set
            {
                showSearchAnchorDatasResult = value;
                onPropertyChanged("ShowSearchAnchorDatasResult");
            }
        }
        /// <summary>
        /// Visibility of the favorites view; the cancel handlers read its backing field to decide
        /// whether to rebuild that view.
        /// </summary>
        public string ShowCollectionAnchorDatasResult
        {
            get { return showCollectionAnchorDatasResult; }
            set
            {
                showCollectionAnchorDatasResult = value;
                onPropertyChanged("ShowCollectionAnchorDatasResult");
            }
        }
        /// <summary>
        /// Shows the emotion-favorites heading only while the emotion table has rows, as decided by
        /// CollectionAnchor.
        /// </summary>
        public string ShowEmotionAnchorCollectionTitle
        {
            get { return showEmotionAnchorCollectionTitle; }
            set
            {
                showEmotionAnchorCollectionTitle = value;
                onPropertyChanged("ShowEmotionAnchorCollectionTitle");
            }
        }
        /// <summary>
        /// Visibility of the full categorized list, which is the default view.
        /// </summary>
        public string ShowAnchorDatasResult
        {
            get { return showAnchorDatasResult; }
            set
            {
                showAnchorDatasResult = value;
                onPropertyChanged("ShowAnchorDatasResult");
            }
        }

        /// <summary>
        /// Initial values show the full list and hide search results, favorites and the emotion
        /// heading.
        /// </summary>
        private string showSearchAnchorDatasResult = "Collapsed";
        private string showCollectionAnchorDatasResult = "Collapsed";
        private string showAnchorDatasResult = "Visible";
        private string showEmotionAnchorCollectionTitle = "Collapsed";

        /// <summary>
        /// Checked state of the full-list tab as the string True or False; every handler that sets
        /// it also sets IsCollectionAnchorListChecked to the opposite value.
        /// </summary>
        public string IsAnchorListChecked
        {
            get { return isAnchorListChecked; }
            set
            {
                isAnchorListChecked = value;
                onPropertyChanged("IsAnchorListChecked");
            }
        }


        public string IsCollectionAnchorListChecked
        {
            get { return isCollectionAnchorListChecked; }
            set
            {
                isCollectionAnchorListChecked = value;
                onPropertyChanged("IsCollectionAnchorListChecked");
            }
        }
        /// <summary>
        /// The full-list tab starts out selected.
        /// </summary>
        private string isAnchorListChecked = "True";
        private string isCollectionAnchorListChecked = "False";

        /// <summary>
        /// These three commands are always executable; each one wraps a view-switch handler that
        /// receives the command parameter.
        /// </summary>
        public RelayCommandBase AnchorDatasCommand { get; set; }

        public RelayCommandBase SearchAnchorDatasCommand { get; set; }

        public RelayCommandBase CollectionAnchorDatasCommand { get; set; }
        /// <summary>
        /// The load is started without being awaited, so the constructor returns while
        /// AnchorTpyesDatas still holds its initial entries. Any handler that reads AnchorDatas
        /// before loading finishes sees a partial or empty list.
        /// </summary>
        public AnchorViewModel()
        {
            initAnchorDatas();
            AnchorDatasCommand = new RelayCommandBase();
            AnchorDatasCommand.DoCanExcute = o => true;
            AnchorDatasCommand.DoExcute = new Action<object>(Anchor);

            SearchAnchorDatasCommand = new RelayCommandBase();
            SearchAnchorDatasCommand.DoCanExcute = o => true;
            SearchAnchorDatasCommand.DoExcute = new Action<object>(SearchAnchor);

            CollectionAnchorDatasCommand = new RelayCommandBase();
            CollectionAnchorDatasCommand.DoCanExcute = o => true;
            CollectionAnchorDatasCommand.DoExcute = new Action<object>(CollectionAnchor);
        }
        /// <summary>
        /// Async void wrapper that lets the constructor start the load. Since nothing awaits it,
        /// exceptions from either path are caught and logged here, and the view keeps whatever data
        /// was already in place.
        /// </summary>
        private async void initAnchorDatas()
        {
            try
            {
                await initAnchorDatasCore(); //获取主播标签列表
            }
            catch (Exception ex)
            {
                // The message and stack trace go to the app log, and the exception is not
                // rethrown.
                Log.log("（主播）数据加载失败：" + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Tries the resource-system path first and returns at once if it succeeds. Otherwise it
        /// runs the legacy flow: resolve the server catalog version, pick network, cache or
        /// built-in anchor data, expand each anchor into one model per type, then attach those
        /// models to the category list. Example: with a cached version of 235, a server version of
        /// 236 and a working anchor request, the anchors are fetched again and cached, and the
        /// categories are refetched as well because the versions differ.
        /// </summary>
        private async Task initAnchorDatasCore()
        {
            // 优先尝试使用资源系统接口（initAnchorDatasNew）
            if (await initAnchorDatasNew())
            {
                // On success, AnchorDatas and the categories stay exactly as the resource path
                // filled them.
                return;
            }

            // Stays empty when the version request fails or its status is not 0. An empty version
            // is then compared with the cached one like any other value, so after one such run an
            // empty cached version matches an empty server version.
            string LineAnchorDetailVersion = "";
            //1、请求对象参数
            JObject GrayControl = await RequestApi.GrayControl(null);
            // Only a response with status 0 supplies AnchorDetailVersion, which is also saved in
            // settings as LineAnchorDetailVersion.
            if (GrayControl != null && GrayControl["status"] != null && GrayControl["status"].ToString().Equals("0"))
            {
                LineAnchorDetailVersion = GrayControl["AnchorDetailVersion"].ToString();
                UserInfo.UpdateSettingString("LineAnchorDetailVersion", LineAnchorDetailVersion);
            }
            // Read before any branch below updates it, so the category-cache check further down
            // compares against the version from the previous run, not the one written below.
            string LocalAnchorDetailVersion = UserInfo.GetSettingString("LocalAnchorDetailVersion");
            Collection<DubbingAnchorModel> dubbingAnchorModels = new Collection<DubbingAnchorModel>();
            // Anchors are requested before the branch below. The built-in data is chosen only when
            // the server version is 236, empty or null and this request returned no anchors array.
            // For example, version 236 with a working request still goes on to the version
            // comparison.
            JObject anchorDatas = await RequestApi.getAnchorDatas(null);
            //为了解决国内可能获取不到主播的信息情况，内置一份主播信息列表。
            if ((LineAnchorDetailVersion == "236" || LineAnchorDetailVersion == ""||LineAnchorDetailVersion==null)&&(anchorDatas == null || anchorDatas["anchors"] == null))
            {
                //使用本地数据
                string jsonString = CommonDate.AnchorDatas;
                // The built-in JSON is parsed and also written to the anchorDatas cache with
                // version 236, so a later run with a matching version reads the same data from
                // settings.
                anchorDatas = JsonConvert.DeserializeObject<JObject>(CommonDate.AnchorDatas);
                UserInfo.UpdateSettingString("anchorDatas", jsonString);
                UserInfo.UpdateSettingString("LocalAnchorDetailVersion", "236");

            }
            else if (LocalAnchorDetailVersion != LineAnchorDetailVersion)  //若版本号不一致，则取新数据源
            {
                // The versions differ, so anchors are requested a second time, and the result is
                // serialized into the cache with the new version even when it is null.
                anchorDatas = await RequestApi.getAnchorDatas(null);
                UserInfo.UpdateSettingString("anchorDatas", JsonConvert.SerializeObject(anchorDatas));
                UserInfo.UpdateSettingString("LocalAnchorDetailVersion", LineAnchorDetailVersion);
            }
            else                                            //若版本号一致，则读取本地缓存数据
            {
                // The versions match, so the cache written by an earlier run is used instead of
                // the response already fetched above.
                string jsonString = UserInfo.GetSettingString("anchorDatas");
                anchorDatas = JsonConvert.DeserializeObject<JObject>(jsonString);
            }


            // 回退：先尝试本地缓存，再使用代码内置数据
            if (anchorDatas == null || anchorDatas["anchors"] == null)
            {
                // Fallback when the chosen source has no anchors array: the cached JSON is tried
                // first, and a parse failure counts as no data.
                string anchorDatasJsonString = UserInfo.GetSettingString("anchorDatas");
                // 尝试从本地存储获取
                if (!string.IsNullOrEmpty(anchorDatasJsonString))
                {
                    try
                    {
                        anchorDatas = JsonConvert.DeserializeObject<JObject>(anchorDatasJsonString);
                    }
                    catch (Exception)
                    {
                        anchorDatas = null;
                    }
                }
            }
            if (anchorDatas == null || anchorDatas["anchors"] == null)
            {
                // Last resort is the built-in JSON, so the loop below has an anchors array unless
                // CommonDate itself lacks one.
                anchorDatas = JsonConvert.DeserializeObject<JObject>(CommonDate.AnchorDatas);
            }

          
            // Every field read from anchor must be present, because ToString on a missing one
            // throws and the catch in initAnchorDatas ends the whole legacy load.
            // newDubbingAnchor_ is the single flat copy that goes to AnchorDatas, with an empty
            // type and collection 0.
            foreach (JObject anchorData in (JArray)anchorDatas["anchors"])
            {
                JToken anchor = anchorData["anchor"];
                // sample is only enumerated for type 9 and must then be present; for other types
                // it is never read.
                JToken sample = anchorData["sample"];

                // 创建一个DubbingAnchor对象，将信息放进自定义的DubbingAnchor对象中
                DubbingAnchorModel newDubbingAnchor_ = new DubbingAnchorModel(
                    anchor["id"].ToString(),
                    anchor["name"].ToString(),
                    anchor["vaild"].ToString(),
                    anchor["url"].ToString(),
                    anchor["desc"].ToString(),
                    anchor["country"].ToString(),
                    anchor["price"].ToString(),
                    anchor["gender"].ToString(),
                    "",
                    anchor["lg"].ToString(),
                    anchor["character"].ToString(),
                    anchor["icon"].ToString(),
                    anchor["tag"].ToString(),
                    anchor["issvip"].ToString(),
                    anchor["issrt"].ToString(),
                    null,
                    false,
                    "0",
                    "0",
                    "0",
                    "",
                    "",
                    false
                );

                // The comma-separated type list fans one anchor out into one category model per
                // type. Example: 1,10,12 yields three models with types 1, 10 and 12, one in each
                // of those groups, while AnchorDatas still receives a single copy.
                string[] anchorTypes = anchor["type"].ToString().Split(',');
                foreach (string type in anchorTypes)
                {
                    ObservableCollection<DubbingAnchorSampleModel> samples = null;
                    // 将对应type的实例放进anchors集合中

                    if ("9".Equals(type))
                    {
                        // Type 9 marks an emotion anchor. The flat copy takes type 9 and the same
                        // sample list, and each sample's image path is built from its style name
                        // under the Mood image folder.
                        newDubbingAnchor_.type = "9";
                        samples = new ObservableCollection<DubbingAnchorSampleModel>();
                        // 创建情绪样例对象
                        foreach (JToken oneSample in sample)
                        {
                            DubbingAnchorSampleModel aa = new DubbingAnchorSampleModel(
                            oneSample[@"degree"].ToString(),
                            oneSample[@"desc"].ToString(),
                            oneSample[@"name"].ToString(),
                            oneSample[@"style"].ToString(),
                            oneSample[@"url"].ToString(),
                            anchor["id"].ToString(),
                            anchor["name"].ToString(),
                            anchor["icon"].ToString(),
                            anchor["issrt"].ToString(),
                            "../Assets/Images/Mood/" + oneSample[@"style"].ToString() + ".png", false);

                            samples.Add(aa);
                        }
                        newDubbingAnchor_.sample = samples;
                    }

                    // 创建一个DubbingAnchor对象，将信息放进自定义的DubbingAnchor对象中
                    string collection = "0";
                    // Both favorites tables are queried again for every type of every anchor,
                    // matching by name only. Ordinary favorites mark non-emotion types and emotion
                    // favorites mark type 9, so an anchor favorited in one table stays unmarked in
                    // categories governed by the other.
                    Collection<CollectionModel> collectionModels = SqliteHelperUtil.Instance.queryCommonModels(); //返回实体类数组
                    foreach (CollectionModel collectionModel in collectionModels)
                    {
                        if (collectionModel.name == anchor["name"].ToString() && type != "9")
                        {
                            collection = "1";
                        }
                    }
                    Collection<CollectionModel> emitionCollectionModels = SqliteHelperUtil.Instance.queryEmotionModels(); //返回实体类数组
                    foreach (CollectionModel collectionModel in emitionCollectionModels)
                    {
                        if (type == "9")
                        {
                            if (collectionModel.name == anchor["name"].ToString())
                            {
                                collection = "1";
                            }
                        }
                    }
                    // This per-type copy carries the type, the samples (null unless the type is 9)
                    // and the favorite flag; it is the model the category lists display.
                    DubbingAnchorModel newDubbingAnchor = new DubbingAnchorModel(
                        anchor["id"].ToString(),
                        anchor["name"].ToString(),
                        anchor["vaild"].ToString(),
                        anchor["url"].ToString(),
                        anchor["desc"].ToString(),
                        anchor["country"].ToString(),
                        anchor["price"].ToString(),
                        anchor["gender"].ToString(),
                        type,
                        anchor["lg"].ToString(),
                        anchor["character"].ToString(),
                        anchor["icon"].ToString(),
                        anchor["tag"].ToString(),
                        anchor["issvip"].ToString(),
                        anchor["issrt"].ToString(),
                        samples,
                        false,
                        "0",
                        collection,
                        "0",
                        "",
                        "",
                        false
                    );

                    dubbingAnchorModels.Add(newDubbingAnchor);
                    samples = null;
                }
                // The flat copy is added after all of its types have been handled, so AnchorDatas
                // gets one entry per element of the anchors array.
                AnchorDatas.Add(newDubbingAnchor_);
            }
            // Saved in settings under AnchorDataList, which the resource path also does.
            UserInfo.UpdateSettingString("AnchorDataList", JsonConvert.SerializeObject(AnchorDatas));


            // Per-type copies are grouped by their type string, and categories are matched to
            // these groups by the category's own type field below.
            var groupedData = dubbingAnchorModels.GroupBy(item => item.type);
            //从线上的主播列表中获取标签对应关系
            JObject anchorTpyes;
            // Categories come from the cache only when the previous run's version equals the
            // server version; otherwise they are fetched and cached. The built-in list is used
            // when neither source yields an items array.
            if (LocalAnchorDetailVersion == LineAnchorDetailVersion)
            {
                //读取字符串内容
                string jsonString = UserInfo.GetSettingString("anchorTpyes");
                //将json字符串转为jobject对象
                anchorTpyes = JsonConvert.DeserializeObject<JObject>(jsonString);
            }
            else
            {
                anchorTpyes = await RequestApi.getAnchorType(null);
                UserInfo.UpdateSettingString("anchorTpyes", JsonConvert.SerializeObject(anchorTpyes));

            }
            if (anchorTpyes == null || anchorTpyes["items"] == null)
            {
                // 如果接口请求失败，使用本地数据
                anchorTpyes = JsonConvert.DeserializeObject<JObject>(CommonDate.AnchorTpyesDatas);
            }




            // The initial entries are cleared only here, after anchors are parsed, so an earlier
            // failure leaves them in place.
            AnchorTpyesDatas.Clear();
            // Each category item becomes one AnchorTpyeModel in the order the server sends them. A
            // category whose type has no anchors gets an empty list, and anchors whose type
            // matches no category appear in no category.
            foreach (JObject anchorType in (JArray)anchorTpyes["items"])
            {

                //通过group 获取主要实体，进行遍历
                var group = groupedData.FirstOrDefault(g => g.Key == anchorType["type"].ToString());

                // 当前分组为空时使用空列表
                List<DubbingAnchorModel> groupList =
                    group == null
                    ? new List<DubbingAnchorModel>()
                    : group.ToList();

                string isEmotionAnchor = "0";
                // Only type 9 sets the emotion flag of the category to 1.
                if ("9".Equals(anchorType["type"].ToString()))
                {
                    isEmotionAnchor = "1";
                }
                AnchorTpyeModel anchorTpyeModel = new AnchorTpyeModel(
                    anchorType["id"].ToString(),
                    anchorType["name"].ToString(),
                    anchorType["type"].ToString(),
                    anchorType["tag"].ToString(),
                    new ObservableCollection<DubbingAnchorModel>(groupList),
                    isEmotionAnchor
                );

                AnchorTpyesDatas.Add(anchorTpyeModel);

            }



        }
        /// <summary>
        /// 使用资源系统接口拉取主播数据并构造 AnchorTpyesDatas。
        /// 1) 根据 featureCode=ttsAnchor、parentId=0 拉取分类列表（items）。
        /// 2) 逐个分类拉取主播（list）。
        /// 3) 将主播组映射为 AnchorTpyeModel，并缓存到本地。
        /// 若失败则返回 false，调用方会回退到原有逻辑。
        /// </summary>
        private async Task<bool> initAnchorDatasNew()
        {
            // Any exception returns false so the legacy flow runs instead, for example a
            // non-numeric category id in Convert.ToInt32 or a missing anchorid or name.
            // AnchorDatas and AnchorTpyesDatas are modified only after every request has finished,
            // so a failure here leaves both untouched for the legacy flow.
            try
            {
                // Catalog request for the top-level categories of the ttsAnchor feature.
                JObject cataParam = new JObject();
                cataParam.Add("featureCode", "ttsAnchor");
                cataParam.Add("parentId", 0);
                cataParam.Add("version", "1");
                // Missing, null or JSON-null items means no catalog is available, and the method
                // reports failure.
                JObject cataResult = await RequestApi.getAnchorType_new(cataParam);
                if (cataResult == null || cataResult["items"] == null || cataResult["items"].Type == JTokenType.Null)
                {
                    return false;
                }
                JArray cataList = (JArray)cataResult["items"];
                if (cataList.Count == 0)
                {
                    return false;
                }

                // Favorite names are read once here rather than once per anchor; membership is
                // decided by name only.
                Collection<string> collectedNames = new Collection<string>();
                foreach (CollectionModel collectionModel in SqliteHelperUtil.Instance.queryCommonModels())
                {
                    collectedNames.Add(collectionModel.name);
                }
                Collection<string> emotionCollectedNames = new Collection<string>();
                foreach (CollectionModel collectionModel in SqliteHelperUtil.Instance.queryEmotionModels())
                {
                    emotionCollectedNames.Add(collectionModel.name);
                }

                ObservableCollection<AnchorTpyeModel> tpyeModels = new ObservableCollection<AnchorTpyeModel>();
                foreach (JObject cata in cataList)
                {
                    // The category id also serves as the type of the AnchorTpyeModel, unlike the
                    // legacy path, where the type comes from the category item.
                    string cataId = cata["id"].ToString();
                    string cataName = cata["categoryName"].ToString();
                    string cataTag = (cata["tag"] != null && cata["tag"].Type != JTokenType.Null) ? cata["tag"].ToString() : "";

                    // Unpaged request for up to 500 anchors in this category.
                    JObject resParam = new JObject();
                    resParam.Add("featureCode", "ttsAnchor");
                    resParam.Add("isPage", false);
                    resParam.Add("categoryId", Convert.ToInt32(cataId));
                    resParam.Add("page", 1);
                    resParam.Add("pageSize", 500);

                    JObject resResult = await RequestApi.getAnchorDatas_new(resParam);
                    // A category without a list is skipped rather than kept empty, so it does not
                    // appear at all.
                    if (resResult == null || resResult["list"] == null || resResult["list"].Type == JTokenType.Null)
                    {
                        continue;
                    }

                    // Icon paths in the list are relative and get this prefix; an absent prefix
                    // leaves them exactly as returned.
                    string avatarUrlPrefix = (resResult["avatarUrlPrefix"] != null && resResult["avatarUrlPrefix"].Type != JTokenType.Null) ? resResult["avatarUrlPrefix"].ToString() : "";
                    JArray anchorList = (JArray)resResult["list"];
                    ObservableCollection<DubbingAnchorModel> anchors = new ObservableCollection<DubbingAnchorModel>();
                    foreach (JObject item in anchorList)
                    {
                        // Emotion membership is decided by the category name, not by the anchor's
                        // type. Anchors in the category named 情绪主播 are checked against emotion
                        // favorites, and all others against ordinary favorites.
                        DubbingAnchorModel anchor = BuildAnchorFromResource(item, avatarUrlPrefix, (cataName == "情绪主播" ? emotionCollectedNames : collectedNames).Contains(item["name"].ToString()) ? "1" : "0");
                        if (anchor != null)
                        {
                            anchors.Add(anchor);
                        }
                    }

                    string isEmotionAnchor = "0";
                    if (cataName == "情绪主播")
                    {
                        isEmotionAnchor = "1";
                    }
                    tpyeModels.Add(new AnchorTpyeModel(cataId, cataName, cataId, cataTag, anchors, isEmotionAnchor));
                }

                // If every category was skipped, the method returns false and the legacy flow is
                // used.
                if (tpyeModels.Count == 0)
                {
                    return false;
                }

                // Replaces the initial categories and appends each category's anchors to
                // AnchorDatas. An anchor listed in two categories ends up there twice, as two
                // separate instances.
                AnchorTpyesDatas.Clear();
                foreach (AnchorTpyeModel tpyeModel in tpyeModels)
                {
                    AnchorTpyesDatas.Add(tpyeModel);
                    AnchorDatas.AddRange(tpyeModel.anchorDatas);
                }
                UserInfo.UpdateSettingString("AnchorDataList", JsonConvert.SerializeObject(AnchorDatas));
                return true;
            }
            catch (Exception ex)
            {
                Log.log("（主播）新接口数据加载失败：" + ex.Message + Environment.NewLine + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Maps one resource-system list item to a DubbingAnchorModel. Absent or JSON-null fields
        /// default to empty strings, except vaild, which defaults to 1, and issvip, which defaults
        /// to 0. The type string is split on commas and trimmed: 8 sets the derived isSrt to 1, and
        /// 9 sets hasEmotion. Example: type 1, 9 gives hasEmotion true and isSrt 0. The item's own
        /// issrt takes precedence over the derived value when present. anchorid and name are
        /// required, since reading them throws when they are absent.
        /// </summary>
        private DubbingAnchorModel BuildAnchorFromResource(JObject item, string avatarUrlPrefix, string collection)
        {
            string id = item["anchorid"].ToString();
            string name = item["name"].ToString();
            string type = (item["type"] != null && item["type"].Type != JTokenType.Null) ? item["type"].ToString() : "";
            string isSrt = "0";
            bool hasEmotion = false;
            string[] types = type.Split(',');
            foreach (string typeItem in types)
            {
                string trimmed = typeItem.Trim();
                if (trimmed == "8")
                {
                    isSrt = "1";
                }
                if (trimmed == "9")
                {
                    hasEmotion = true;
                }
            }

            // The icon is the prefix plus the relative path, or empty when absent, and the samples
            // reuse this value.
            string icon = (item["icon"] != null && item["icon"].Type != JTokenType.Null) ? avatarUrlPrefix + item["icon"].ToString() : "";

            // Samples are built only for emotion anchors with a non-empty samples array; otherwise
            // the model gets null, just as legacy non-emotion models do. Each sample's description
            // is left empty and its image path comes from its style name.
            ObservableCollection<DubbingAnchorSampleModel> samples = null;
            JArray sampleList = item["samples"] as JArray;
            if (hasEmotion && sampleList != null && sampleList.Count > 0)
            {
                samples = new ObservableCollection<DubbingAnchorSampleModel>();
                foreach (JObject sample in sampleList)
                {
                    string style = (sample["style"] != null && sample["style"].Type != JTokenType.Null) ? sample["style"].ToString() : "";
                    string degree = (sample["degree"] != null && sample["degree"].Type != JTokenType.Null) ? sample["degree"].ToString() : "";
                    string sampleName = (sample["name"] != null && sample["name"].Type != JTokenType.Null) ? sample["name"].ToString() : "";
                    string url = (sample["sampleurl"] != null && sample["sampleurl"].Type != JTokenType.Null) ? sample["sampleurl"].ToString() : "";
                    string issrt = (item["issrt"] != null && item["issrt"].Type != JTokenType.Null) ? item["issrt"].ToString() : "";
                    samples.Add(new DubbingAnchorSampleModel(
                        degree,
                        "",
                        sampleName,
                        style,
                        url,
                        id,
                        name,
                        icon,
                        issrt,
                        "../Assets/Images/Mood/" + style + ".png",
                        false
                    ));
                }
            }

            // Country and price do not exist in the resource data and stay empty. The flag after
            // collection is 1 for emotion anchors and 0 otherwise.
            return new DubbingAnchorModel(
                id,
                name,
                (item["vaild"] != null && item["vaild"].Type != JTokenType.Null) ? item["vaild"].ToString() : "1",
                (item["introduceurl"] != null && item["introduceurl"].Type != JTokenType.Null) ? item["introduceurl"].ToString() : "",
                (item["description"] != null && item["description"].Type != JTokenType.Null) ? item["description"].ToString() : "",
                "",
                "",
                (item["gender"] != null && item["gender"].Type != JTokenType.Null) ? item["gender"].ToString() : "",
                type,
                (item["lg"] != null && item["lg"].Type != JTokenType.Null) ? item["lg"].ToString() : "",
                (item["character"] != null && item["character"].Type != JTokenType.Null) ? item["character"].ToString() : "",
                icon,
                (item["tag"] != null && item["tag"].Type != JTokenType.Null) ? item["tag"].ToString() : "",
                (item["issvip"] != null && item["issvip"].Type != JTokenType.Null) ? item["issvip"].ToString() : "0",
                (item["issrt"] != null && item["issrt"].Type != JTokenType.Null) ? item["issrt"].ToString() : isSrt,
                samples,
                false,
                "0",
                collection,
                hasEmotion ? "1" : "0",
                "",
                "",
                false
            );
        }

        /**
		 * 主播列表显示
		 */
        private async void Anchor(object o)
        {
            // Shows the full list and hides the other two views; the tab check states are left
            // unchanged.
            ShowSearchAnchorDatasResult = "Collapsed";
            ShowCollectionAnchorDatasResult = "Collapsed";
            ShowAnchorDatasResult = "Visible";
        }

        /**
		 * 搜索主播
		 */
        private async void SearchAnchor(object o)
        {
            // A null or whitespace-only parameter counts as empty: it returns to the full list and
            // re-checks its tab.
            string keyword = (o == null ? "" : o.ToString()).Trim();
            if (keyword.Length == 0)
            {
                ShowSearchAnchorDatasResult = "Collapsed";
                ShowCollectionAnchorDatasResult = "Collapsed";
                ShowAnchorDatasResult = "Visible";
                IsAnchorListChecked = "True";
                IsCollectionAnchorListChecked = "False";
                return;
            }
            // Matches AnchorDatas by case-sensitive ordinal substring of the name. Matched models
            // get collection 2, which they keep after leaving search until CollectionAnchor sets
            // matched favorites to 1. In the resource path these are the same instances shown in
            // the categories.
            SearchAnchorDatas.Clear();
            //遍历构想主集合
            List<DubbingAnchorModel> matchedAnchors = AnchorDatas.Where(a => a.name != null && a.name.Contains(keyword)).ToList();

            // 修改找到的数据的属性
            foreach (var dubbingAnchorModel in matchedAnchors)
            {
                dubbingAnchorModel.collection = "2";
            }

            // 使用AddRange一次性将所有匹配的项加入集合
            SearchAnchorDatas.AddRange(matchedAnchors);

            // Shows only the search results; the tab check states are left as they were.
            ShowSearchAnchorDatasResult = "Visible";
            ShowCollectionAnchorDatasResult = "Collapsed";
            ShowAnchorDatasResult = "Collapsed";
        }

        /**
		 * 收藏主播列表显示
		 */
        public async void CollectionAnchor(object o)
        {
            // Favorites are read from both SQLite tables on every call. When both are empty it
            // falls back to the full list, and only a null parameter also shows a message box; the
            // cancel handlers pass a non-null one, so they switch views silently.
            Collection<CollectionModel> collection = SqliteHelperUtil.Instance.queryCommonModels();//返回实体类数组
            Collection<CollectionModel> emotionCollection = SqliteHelperUtil.Instance.queryEmotionModels();//返回实体类数组
            if (collection.Count == 0 && emotionCollection.Count == 0)
            {
                IsAnchorListChecked = "True";
                IsCollectionAnchorListChecked = "False";
                if (o == null)
                {
                    Anchor(null);
                    MessageBox.Show("收藏列表为空");

                }
                else
                {
                    Anchor(null);
                }
            }
            else
            {
                // Both lists are rebuilt from scratch. Each stored name adds every AnchorDatas
                // entry with that name and sets its collection flag to 1, while stored names no
                // longer present in AnchorDatas add nothing.
                CollectionAnchorDatas.Clear();
                EmotionCollectionAnchorDatas.Clear();

                if (collection.Count > 0)
                {
                    foreach (CollectionModel collectionModel in collection)
                    {
                        // 找出所有匹配的DubbingAnchor对象
                        List<DubbingAnchorModel> matchedAnchors = AnchorDatas
                            .Where(a => a.name == collectionModel.name)
                            .ToList();

                        // 修改找到的数据的属性
                        foreach (var dubbingAnchorModel in matchedAnchors)
                        {
                            dubbingAnchorModel.collection = "1";
                        }

                        // 使用AddRange一次性将所有匹配的项加入集合
                        CollectionAnchorDatas.AddRange(matchedAnchors);
                    }
                }
                // The emotion heading is shown only when the emotion table has rows.
                if (emotionCollection.Count > 0)
                {
                    ShowEmotionAnchorCollectionTitle = "Visible";
                    foreach (CollectionModel collectionModel in emotionCollection)
                    {
                        // 找出所有匹配的DubbingAnchor对象
                        List<DubbingAnchorModel> matchedAnchors_emotion = AnchorDatas
                            .Where(a => a.name == collectionModel.name)
                            .ToList();


                        // 修改找到的数据的属性
                        foreach (var dubbingAnchorModel_emotion in matchedAnchors_emotion)
                        {
                            dubbingAnchorModel_emotion.collection = "1";
                        }

                        // 使用AddRange一次性将所有匹配的项加入集合
                        EmotionCollectionAnchorDatas.AddRange(matchedAnchors_emotion);
                    }
                }
                else
                {
                    ShowEmotionAnchorCollectionTitle = "Collapsed";
                }


                // Shows favorites, hides the other views and moves the tab selection to favorites.
                ShowSearchAnchorDatasResult = "Collapsed";
                ShowCollectionAnchorDatasResult = "Visible";
                ShowAnchorDatasResult = "Collapsed";

                IsAnchorListChecked = "False";
                IsCollectionAnchorListChecked = "True";


            }
        }

        /**
         * 收藏按钮注册
         */
        public void Collection(object o)
        {
            // The parameter must be a DubbingAnchorModel or the cast throws. Every model with the
            // same id and name in categories not named 情绪主播 is marked, then one row with the
            // argument's type, id and name goes into the ordinary favorites table.
            DubbingAnchorModel dubbingAnchorModel = (DubbingAnchorModel)o;
            foreach (AnchorTpyeModel anchorTpyeModel in AnchorTpyesDatas)
            {
                if (anchorTpyeModel.name != "情绪主播")
                {
                    foreach (DubbingAnchorModel a in anchorTpyeModel.anchorDatas)
                    {
                        if (a.id == dubbingAnchorModel.id && a.name == dubbingAnchorModel.name)
                        {
                            a.Collection = "1";
                        }
                    }
                }
            }
            CollectionModel collectionModel = new CollectionModel(dubbingAnchorModel.type, dubbingAnchorModel.id, dubbingAnchorModel.name);
            SqliteHelperUtil.Instance.insertModel(collectionModel);
        }

        /**
		 * 取消收藏按钮注册
		 */
        public void CancelCollection(object o)
        {
            // Unmarks by name alone across categories not named 情绪主播 and deletes the row built
            // from the argument's fields.
            DubbingAnchorModel dubbingAnchorModel = (DubbingAnchorModel)o;
            foreach (AnchorTpyeModel anchorTpyeModel in AnchorTpyesDatas)
            {
                if (anchorTpyeModel.name != "情绪主播")
                {
                    foreach (DubbingAnchorModel a in anchorTpyeModel.anchorDatas)
                    {
                        if (a.name == dubbingAnchorModel.name)
                        {
                            a.Collection = "0";
                        }
                    }
                }
            }
            CollectionModel collectionModel = new CollectionModel(dubbingAnchorModel.type, dubbingAnchorModel.id, dubbingAnchorModel.name);
            SqliteHelperUtil.Instance.deleteModel(collectionModel);
            // If the favorites view is open, it is rebuilt with a non-null parameter, so no
            // message box appears when the list becomes empty.
            if (showCollectionAnchorDatasResult == "Visible")
            {
                CollectionAnchor("1");
            }
        }

        /**
		 *  情绪收藏按钮注册
		 */
        public void Collection_emotion(object o)
        {
            // Works only on the category at index 4 of AnchorTpyesDatas, whatever its name, and
            // inserts one emotion-table row per model matching by id and name. After a load with
            // fewer than five categories, the indexer throws ArgumentOutOfRangeException.
            DubbingAnchorModel dubbingAnchorModel = (DubbingAnchorModel)o;
            foreach (DubbingAnchorModel a in AnchorTpyesDatas[4].anchorDatas)
            {
                if (a.id == dubbingAnchorModel.id && a.name == dubbingAnchorModel.name)
                {
                    a.Collection = "1";
                    CollectionModel collectionModel = new CollectionModel(dubbingAnchorModel.type, dubbingAnchorModel.id, dubbingAnchorModel.name);
                    SqliteHelperUtil.Instance.insertEmotionModel(collectionModel);
                }
            }
        }

        /**
		 * 取消情绪收藏
		 */
        public void CancelCollection_emotion(object o)
        {
            // Uses the same fixed index 4 and matches by name only. For each match it deletes the
            // row built from the argument and rebuilds the favorites view when that view is
            // visible.
            DubbingAnchorModel dubbingAnchorModel = (DubbingAnchorModel)o;
            foreach (DubbingAnchorModel a in AnchorTpyesDatas[4].anchorDatas)
            {
                if (a.name == dubbingAnchorModel.name)
                {
                    a.Collection = "0";
                    CollectionModel collectionModel = new CollectionModel(dubbingAnchorModel.type, dubbingAnchorModel.id, dubbingAnchorModel.name);
                    SqliteHelperUtil.Instance.deleteEmotionModel(collectionModel);

                    if (showCollectionAnchorDatasResult == "Visible")
                    {
                        CollectionAnchor("1");
                    }

                }
            }
        }
        

    }
}
