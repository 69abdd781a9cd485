/*
 * Dictionary keyed by column name whose indexer returns null for an absent column instead of
 * throwing, and adds or overwrites on set.
 */
using System.Collections.Generic;

public class DataRow:Dictionary<string, object> {
    public new object this[string column] {
        get {
            if(ContainsKey(column)) {
                return base[column];
            }
            return null;
        }
        set {
            if(ContainsKey(column)) {
                base[column] = value;
            }
            else {
                Add(column, value);
            }
        }
    }
}
