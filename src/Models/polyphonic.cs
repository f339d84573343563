/*
 * Wraps one reading so that a button shows its text through ToString; a null value shows as an
 * empty string.
 */
namespace soldavik.Models
{
    /// <summary>
    /// 多音字的一个读音，按钮显示其拼音
    /// </summary>
    public class polyphonic<T>
    {
        public T Value { get; set; }

        public polyphonic(T value)
        {
            Value = value;
        }

        public override string ToString()
        {
            return Value == null ? "" : Value.ToString();
        }
    }
}
