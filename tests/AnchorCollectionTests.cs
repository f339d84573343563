using System;
using System.IO;
using System.Linq;
using soldavik.Models;
using soldavik.Utils;
using Xunit;

namespace soldavik.Tests
{
    [Collection("settings")]
    public class AnchorCollectionTests
    {
        [Fact]
        public void CollectedVoicesAreListedNewestFirstAndUncollectLeavesTheOtherList()
        {
            string folder = Path.Combine(Path.GetTempPath(), "pyy-db-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string previous = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            try
            {
                SqliteHelperUtil db = SqliteHelperUtil.Instance;
                db.initDb();
                db.insertModel(new CollectionModel("1", "tx_1", "智靖"));
                db.insertModel(new CollectionModel("2", "tx_2", "晓悦"));
                db.insertEmotionModel(new CollectionModel("9", "tx_9", "小糖"));

                Assert.Equal(new[] { "晓悦", "智靖" }, db.queryCommonModels().Select(m => m.name));
                Assert.Equal(new[] { "tx_9" }, db.queryEmotionModels().Select(m => m.id));

                db.deleteModel(new CollectionModel("1", "tx_1", "智靖"));
                Assert.Equal(new[] { "晓悦" }, db.queryCommonModels().Select(m => m.name));
                Assert.Equal(new[] { "小糖" }, db.queryEmotionModels().Select(m => m.name));
            }
            finally
            {
                Environment.CurrentDirectory = previous;
            }
        }
    }
}
