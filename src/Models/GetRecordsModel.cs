/*
 * Carries one record as three unparsed strings, quantity, desc and timeformat, in that constructor
 * order.
 */
namespace soldavik.Models
{
    public class GetRecordsModel
    {
        public string quantity { get; set; }
        public string desc { get; set; }
        public string timeformat { get; set; }
        public GetRecordsModel(string quantity, string desc, string timeformat) {
            this.quantity = quantity;
            this.desc = desc;
            this.timeformat = timeformat;
        }
    }
}
