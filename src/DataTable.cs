/*
 * Minimal in-memory table of column names and DataRow dictionaries, where each row value is stored
 * under the column at the same index.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class DataTable {
    public DataTable() {
        Columns = new List<string>();
        Rows = new List<DataRow>();
    }
    public List<string> Columns { get; set; }
    public List<DataRow> Rows { get; set; }
    public DataRow this[int row] {
        get {
            return Rows[row];
        }
    }

    public void AddRow(object[] values) {
        // Needs exactly one value per column; for example, three columns with two values throws
        // IndexOutOfRangeException.
        if(values.Length != Columns.Count) {
            throw new IndexOutOfRangeException("The number of values in the row must match the number of column");
        }
        else {
                var dr = new DataRow();
                for(var index = 0; index < values.Length; index++) {
                    dr[Columns[index]] = values[index];
                }
            Rows.Add(dr);
        }
    }
}
