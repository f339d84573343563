/*
 * Checks that with the service URLs pointed at the local machine, the anchor view model falls back
 * to the built-in voice lists. It also checks that voices already collected in SQLite are marked,
 * that search filters by name, and that collecting and cancelling stay in step with the database.
 * The first test runs in a fresh working directory that is restored in finally. The 'settings'
 * collection keeps these tests from running in parallel with others.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using soldavik.Common;
using soldavik.Models;
using soldavik.Utils;
using Xunit;

namespace soldavik.Tests
{
    [Collection("settings")]
    public class AnchorViewModelTests
    {
        [Fact]
        public async Task BuiltInVoicesWhenServiceGivesNothingWithSearchAndCollect()
        {
            string previous = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pyy-anchor-" + Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                UserInfo.UpdateSettingString("machineId", "ABCDEFGHIJKLMNOPQRSTUVWX");
                APP.BaseUrl_data = "http://127.0.0.1:9/win";
                APP.ResourceUrl = "http://127.0.0.1:9/resource/";
                SqliteHelperUtil.Instance.initDb();
                SqliteHelperUtil.Instance.insertModel(new CollectionModel("3", "tx_101001", "晓悦"));

                var vm = new AnchorViewModel();
                // The lists load asynchronously, so the test polls every 100 ms, up to 300 times
                // (30 s), until the last category is the emotion category.
                for (int i = 0; i < 300 && vm.AnchorTpyesDatas.ToArray().LastOrDefault()?.Name != "情绪主播"; i++) await Task.Delay(100);

                Assert.Equal(new[] { "热门", "男声", "女声", "广告", "情绪主播" }, vm.AnchorTpyesDatas.Select(t => t.Name));
                // Index 4 is the type 9 category. Its single voice carries the two emotion samples
                // from the built-in JSON.
                Assert.Equal("1", vm.AnchorTpyesDatas[4].IsEmotionAnchor);
                Assert.Equal(2, vm.AnchorTpyesDatas[4].anchorDatas.Single().sample.Count);
                // The "1" comes from the row inserted before the view model was built; the same
                // voice is listed in the category at index 2.
                Assert.Equal("1", vm.AnchorTpyesDatas[2].anchorDatas.Single(a => a.name == "晓悦").Collection);
                DubbingAnchorModel zhijing = vm.AnchorTpyesDatas[1].anchorDatas.Single(a => a.name == "智靖");
                Assert.Equal("0", zhijing.Collection);

                vm.SearchAnchorDatasCommand.Execute("晓");
                Assert.Equal(new[] { "晓悦" }, vm.SearchAnchorDatas.Select(a => a.name));
                Assert.Equal("Visible", vm.ShowSearchAnchorDatasResult);
                // A blank search (a single space) brings back the full list and hides the result
                // list.
                vm.SearchAnchorDatasCommand.Execute(" ");
                Assert.Equal("Visible", vm.ShowAnchorDatasResult);
                Assert.Equal("Collapsed", vm.ShowSearchAnchorDatasResult);

                // Collecting one voice also marks its copy in the first category. The cancel
                // further down removes only the common collection and leaves the emotion
                // collection in place.
                vm.Collection(zhijing);
                Assert.Equal("1", vm.AnchorTpyesDatas[0].anchorDatas.Single(a => a.name == "智靖").Collection);
                Assert.Equal("智靖", SqliteHelperUtil.Instance.queryCommonModels().First().name);
                vm.Collection_emotion(vm.AnchorTpyesDatas[4].anchorDatas.Single());
                Assert.Equal(new[] { "小糖" }, SqliteHelperUtil.Instance.queryEmotionModels().Select(m => m.name));

                vm.CancelCollection(zhijing);
                Assert.Equal("0", zhijing.Collection);
                Assert.Equal(new[] { "晓悦" }, SqliteHelperUtil.Instance.queryCommonModels().Select(m => m.name));
                Assert.Equal(new[] { "小糖" }, SqliteHelperUtil.Instance.queryEmotionModels().Select(m => m.name));
            }
            finally
            {
                Environment.CurrentDirectory = previous;
            }
        }

        [Fact]
        public void BackgroundMusicListsStayEmptyWhenServiceGivesNothing()
        {
            UserInfo.UpdateSettingString("machineId", "ABCDEFGHIJKLMNOPQRSTUVWX");
            UserInfo.UpdateSettingString("BackgroundMusicDatas1", "");
            APP.BaseUrl_data = "http://127.0.0.1:9/win";

            Assert.Empty(new BackgroundMusicViewModel().backgroundMusicDatas1);
        }
    }
}
