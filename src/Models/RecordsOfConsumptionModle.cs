/*
 * Holds one bill record as seven strings, with fee and time kept as unparsed text.
 */
namespace soldavik.Models
{
    public class RecordsOfConsumptionModle
    {
        public string description { get; set; }
        public string time { get; set; }
        public string userid { get; set; }
        public string fee { get; set; }
        public string tradeno { get; set; }
        public string billid { get; set; }
        public string type { get; set; }
        /// <summary>
        /// Parameter order differs from property order: here type comes sixth and billid seventh,
        /// so positional callers must follow this order.
        /// </summary>
        public RecordsOfConsumptionModle(string description, string time, string userid, string fee, string tradeno,string type,string billid)
        {
            this.description = description;
            this.time = time;
            this.userid = userid;
            this.fee = fee;
            this.tradeno=tradeno;
            this.type=type;
            this.billid=billid;
        }
    }
}
