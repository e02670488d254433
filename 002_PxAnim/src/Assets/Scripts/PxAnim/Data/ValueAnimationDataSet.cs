/*
 * Builds the typed schema in code. The constructor creates the Keys table with its two float
 * columns and registers it in Tables. NewRowFromBuilder makes the table create KeysRow objects, so
 * the rows AddKeysRow returns, and rows loaded into the table, can be read through KeysRow's typed
 * getters.
 */
using System.Data;

namespace PxAnim.Data {
    /// <summary>
    /// The typed DataSet that ValueAnimation.ReadFromXml/SaveToXml use: one table "Keys" with the float columns "Time" and "Value".
    /// </summary>
    public class ValueAnimationDataSet : DataSet {
        public ValueAnimationDataSet() {
            DataSetName = "ValueAnimationDataSet";
            Keys = new KeysDataTable();
            Tables.Add( Keys );
        }

        public KeysDataTable Keys { get; }

        public class KeysDataTable : TypedTableBase<KeysRow> {
            public KeysDataTable() {
                TableName = "Keys";
                Columns.Add( "Time", typeof( float ) );
                Columns.Add( "Value", typeof( float ) );
            }

            public KeysRow AddKeysRow( float Time, float Value ) {
                // Values go in column order: Time, then Value.
                return (KeysRow)Rows.Add( Time, Value );
            }

            protected override DataRow NewRowFromBuilder( DataRowBuilder builder ) {
                return new KeysRow( builder );
            }
        }

        public class KeysRow : DataRow {
            internal KeysRow( DataRowBuilder builder ) : base( builder ) {
            }

            public float Time {
                // The unboxing cast throws InvalidCastException on an empty (DBNull) cell.
                get { return (float)this[ "Time" ]; }
            }

            public float Value {
                get { return (float)this[ "Value" ]; }
            }
        }
    }
}
