/*
 * Holds a settable string key and a string value.
 */
namespace Com.JalteRix.Util.Util {
    public class StringPair {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
