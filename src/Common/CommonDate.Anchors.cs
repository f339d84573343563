namespace soldavik.Common
{
    public partial class CommonDate
    {
        /// <summary>
        /// 内置主播列表：线上主播接口取不到数据时使用
        /// </summary>
        public static string AnchorDatas = @"{""anchors"":[
{""anchor"":{""id"":""tx_101018"",""name"":""智靖"",""vaild"":""1"",""url"":""https://cdn.dubbing.example/audio/voicepersion/tx_101018_i.mp3"",""desc"":""大家好，我是你们的录音主播智靖。大家都说我的低音很好听，很有磁性。"",""country"":""中国"",""price"":""0"",""gender"":""1"",""type"":""1,2"",""lg"":""zh"",""character"":""磁性男声"",""icon"":""https://cdn.dubbing.example/app/anchor_icon1/man_153.png"",""tag"":""热门"",""issvip"":""0"",""issrt"":""1""},""sample"":[]},
{""anchor"":{""id"":""tx_101001"",""name"":""晓悦"",""vaild"":""1"",""url"":""https://cdn.dubbing.example/audio/voicepersion/tx_101001_i.mp3"",""desc"":""你好，我是晓悦，声音温柔亲切，适合讲故事和读美文。"",""country"":""中国"",""price"":""0"",""gender"":""0"",""type"":""1,3"",""lg"":""zh"",""character"":""温柔女声"",""icon"":""https://cdn.dubbing.example/app/anchor_icon1/woman_101.png"",""tag"":""推荐"",""issvip"":""0"",""issrt"":""1""},""sample"":[]},
{""anchor"":{""id"":""tx_101050"",""name"":""阿强"",""vaild"":""1"",""url"":""https://cdn.dubbing.example/audio/voicepersion/tx_101050_i.mp3"",""desc"":""各位老板注意啦，我是阿强，专为门店广告吆喝。"",""country"":""中国"",""price"":""0"",""gender"":""1"",""type"":""4"",""lg"":""zh"",""character"":""广告男声"",""icon"":""https://cdn.dubbing.example/app/anchor_icon1/man_150.png"",""tag"":"""",""issvip"":""1"",""issrt"":""1""},""sample"":[]},
{""anchor"":{""id"":""tx_101070"",""name"":""小糖"",""vaild"":""1"",""url"":""https://cdn.dubbing.example/audio/voicepersion/tx_101070_i.mp3"",""desc"":""嗨，我是小糖，可以开心、可以难过，情绪随你选。"",""country"":""中国"",""price"":""0"",""gender"":""0"",""type"":""9"",""lg"":""zh"",""character"":""情感女声"",""icon"":""https://cdn.dubbing.example/app/anchor_icon1/woman_120.png"",""tag"":""情绪"",""issvip"":""1"",""issrt"":""1""},""sample"":[
{""degree"":""1"",""desc"":""开心"",""name"":""开心"",""style"":""happy"",""url"":""https://cdn.dubbing.example/audio/voicepersion/tx_101070_happy.mp3""},
{""degree"":""1"",""desc"":""悲伤"",""name"":""悲伤"",""style"":""sad"",""url"":""https://cdn.dubbing.example/audio/voicepersion/tx_101070_sad.mp3""}]}
]}";

        /// <summary>
        /// 内置主播分类：第五项为情绪主播（type 9）
        /// </summary>
        public static string AnchorTpyesDatas = @"{""items"":[
{""id"":""1"",""name"":""热门"",""type"":""1"",""tag"":""1""},
{""id"":""2"",""name"":""男声"",""type"":""2"",""tag"":""2""},
{""id"":""3"",""name"":""女声"",""type"":""3"",""tag"":""3""},
{""id"":""4"",""name"":""广告"",""type"":""4"",""tag"":""4""},
{""id"":""9"",""name"":""情绪主播"",""type"":""9"",""tag"":""9""}
]}";
    }
}
