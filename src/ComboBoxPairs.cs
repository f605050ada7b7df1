/*
 * Pairs a display string with an integer value, both set through the constructor.
 */
namespace RalbeTo
{
    public class ComboBoxPairs
    {
        public string _Key
        {
            get;
            set;
        }
        public int _Value
        {
            get;
            set;
        }
        public ComboBoxPairs(string _key, int _value)
        {
            _Key = _key;
            _Value = _value;
        }
    }

}
