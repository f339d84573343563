/*
 * Holds the sample texts offered as templates, each a TemplateModel made from a title and a
 * passage of copy, in an ObservableCollection so that a bound list follows added or removed items.
 */
using System.Collections.ObjectModel;
using soldavik.Models;

namespace soldavik.Common
{
    public class CommonViewModel : ViewModelBase
    {
        /// <summary>
        /// 样本模板
        /// </summary>
        public ObservableCollection<TemplateModel> TemplateDatas { get; set; } = new ObservableCollection<TemplateModel>
        {
            new TemplateModel("产品推广", "这款保温杯采用双层不锈钢设计，热水六小时依然温热，轻巧便携，是上班族和学生党的贴心之选。"),
            new TemplateModel("新闻播报", "各位听众大家好，欢迎收听今天的新闻。本市今日天气晴朗，最高气温二十六度，适宜出行。"),
            new TemplateModel("故事讲述", "很久很久以前，在一座安静的小山村里，住着一位喜欢讲故事的老爷爷。每到傍晚，孩子们都会围坐在他身边。"),
            new TemplateModel("门店广告", "好消息好消息！本店周年庆，全场商品八折优惠，买二送一，活动仅限三天，欢迎新老顾客光临选购！")
        };
    }
}
