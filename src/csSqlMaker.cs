/*
 * Collects column/value pairs and renders them as one INSERT or UPDATE statement. SetItem records
 * each value with a type name, taken from the value or, when a DataRow is bound, from the row's
 * column, and skips Boolean or DateTime values equal to what the row holds. GetValueStr turns each
 * pair into SQL text according to that type name. Rendering clears the collected items, and for
 * updates also the WHERE text, so each round of SetItem calls yields one statement.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Data;

public class csSqlMaker : MonoBehaviour
{

    public string DataTableName;
    public string WhereStr;
    /// <summary>
    /// Optional bound row; when set, SetItem reads its column types and writes new values into it.
    /// </summary>
    public DataRow NDtr;

    public void Close()
    {
        AList.Clear();
    }

    public struct ItemData
    {
       public string ColumnName;
       public object Columnvalue;
       public string ColumnType;
       public string UpSqlStr;
       public string InsertSqlStr;
}


    /// <summary>
    /// Without NDtr the type name is the value's full type name minus the System. prefix, so a
    /// string becomes String and a double becomes Double; a null value is typed as DBNull.
    /// </summary>
    public void SetItem(string ColumnName,  object NewValue)
    {
        ItemData ndata = new ItemData();

        string td = "";
        if (NDtr == null)
        {
            td = (NewValue ?? DBNull.Value).GetType().FullName;
            td = td.Replace("System.", "");
            td = td.Replace("MySql.Data.Types.", "");
            ndata.ColumnType = td;
        }
        else
        {
            if (NewValue != null)
            {
                if (NDtr[ColumnName] == DBNull.Value)
                {
                    //비어 있던 값은 비교하지 않고 아래에서 새 값을 넣는다

                }
                else if (NewValue == NDtr[ColumnName])
                {
                    return;
                }

            }

            // The bound column's Type.Name already has no namespace. Boolean and DateTime values
            // equal to the stored ones end the call without recording anything.
            td = NDtr.Table.Columns[ColumnName].DataType.Name;
            td = td.Replace("System.", "");
            td = td.Replace("MySql.Data.Types.", "");
            ndata.ColumnType = td;

            switch (ndata.ColumnType)
            {
                case "Boolean":
                    if (NewValue != DBNull.Value && NDtr[ColumnName] != DBNull.Value)
                    {
                        if (((bool)NDtr[ColumnName] == (bool)NewValue))
                        {
                            return;
                        }

                    }
                    break;

                case "DateTime":
                    if (NewValue != DBNull.Value && NDtr[ColumnName] != DBNull.Value)
                    {
                        if (((DateTime)NDtr[ColumnName] == (DateTime)NewValue))
                        {
                            return;
                        }
                    }
                    break;
            }

            NDtr[ColumnName] = NewValue;
        }


        ndata.Columnvalue = NewValue;
        ndata.ColumnName = ColumnName;
        ItemData tdata;
        // Walks backwards so RemoveAt does not shift unvisited entries; any earlier entry for the
        // column is dropped and the new one is appended, so each column appears once, in the order
        // it was last set.
        for (int k = AList.Count - 1; k >= 0; k += -1)
        {
            tdata = (ItemData)AList[k];
            if (ColumnName == tdata.ColumnName)
            {
                AList.RemoveAt(k);
            }
        }
        AList.Add(ndata);
    }

    public void RemoveItem(string ColumnName)
    {
        ItemData tdata;
        for (int k = AList.Count - 1; k >= 0; k += -1)
        {
            tdata = (ItemData)AList[k];
            if (ColumnName == tdata.ColumnName)
            {
                AList.RemoveAt(k);
            }
        }
    }

     ArrayList AList = new ArrayList();


    public csSqlMaker(string TableName, string inWhereStr="", DataRow gdtr=null)
    {

        DataTableName = TableName;
        WhereStr = inWhereStr;
        if (gdtr != null)
        {
            NDtr = gdtr;
        }
    }

    /// <summary>
    /// Returns an empty string when there is no table name or no item. Example: SetItem("a", "x")
    /// then SetItem("b", 2) on table t gives Insert into t (a, b) VALUES ('x', 2); and empties the
    /// item list.
    /// </summary>
    public string Get_InsertSql()
    {
        if (DataTableName == "")
            return "";

        if (AList.Count == 0)
            return "";

        string fldstr = "";
        string valuestr = "";
        ItemData tdata;
        for (int k = 0; k <= AList.Count - 1; k++)
        {
            tdata = (ItemData)AList[k];
            if (k == 0)
            {
                fldstr += tdata.ColumnName;
                valuestr += GetValueStr(tdata);
            }
            else
            {
                fldstr = fldstr + ", " + tdata.ColumnName;
                valuestr = valuestr + ", " + GetValueStr(tdata);
            }
        }
        string xstr = string.Format("Insert into {0} ({1}) VALUES ({2});", DataTableName, fldstr, valuestr);
        AList.Clear();
        return xstr;
    }

    public string Get_UpdateSql()
    {
        if (DataTableName == "") {
            Debug.Log("테이블 명이 지정 되지 않았습니다."); 
            return "";
        }

        // An empty WhereStr yields an empty string, so no update without a condition is produced.
        if (WhereStr == "") {
            Debug.Log("조건절이 지정 되지 않았습니다.");
            return "";
        }

        if (AList.Count == 0)
            return "";

        ItemData tdata;
        string valuestr = "";
        for (int k = 0; k <= AList.Count - 1; k++)
        {
            tdata = (ItemData)AList[k];
            if (k == 0)
            {
                valuestr = tdata.ColumnName + " = " + GetValueStr(tdata);
            }
            else
            {
                valuestr = valuestr + ", " + tdata.ColumnName + " = " + GetValueStr(tdata);
            }
        }
        string xstr = string.Format("Update {0} Set {1} Where ({2});", DataTableName, valuestr, WhereStr);

        // Because WhereStr is cleared, a second call on the same instance returns an empty string
        // until a new condition is set.
        WhereStr = "";

        AList.Clear();
        return xstr;
    }


    public string DbNT(object dbvalue, string ReuturnStr = "")
    {
        if (dbvalue != DBNull.Value && dbvalue != null)
            return dbvalue.ToString();

        return ReuturnStr;
    }

    public double DbVal(object dbvalue)
    {
        if (dbvalue != DBNull.Value && dbvalue != null)
        {

            if (dbvalue.ToString() == "")
                return 0;
            else
                return double.Parse(dbvalue.ToString());
        }

        return 0;
    }


    /// <summary>
    /// Returns an empty string when ColumnType is empty or MySqlDateTime.
    /// </summary>
    public string GetValueStr( ItemData NValue)
    {
        string sqlstr = "";
        if (NValue.ColumnType != "")
        {
            switch (NValue.ColumnType)
            {
                case "String":
                    // Strings are quoted with single quotes doubled, except now() in any letter
                    // case, which is emitted unquoted as the function call.
                    sqlstr = String.Format("'{0}'", DbNT(NValue.Columnvalue, "").Replace("'", "''"));
                    if (DbNT(NValue.Columnvalue, "").Replace("'", "''").ToLower() == "now()")
                    {
                        sqlstr = "now()";
                    }
                    break;
                case "DateTime":
                    if (NValue.Columnvalue == DBNull.Value)
                    {
                        sqlstr = "NULL";
                    }
                    else
                    {
                        DateTime wstimedate = (DateTime)NValue.Columnvalue;
                        sqlstr = String.Format("CAST('{0}' AS datetime)", wstimedate.ToString("yyyy-MM-dd") + " " + wstimedate.ToString("HH:mm:ss"));
                        DateTime datezerotime = DateTime.Parse("1900-01-01");
                        // Any time on 1900-01-01 is replaced by now().
                        if (wstimedate.ToString("yyyy-MM-dd") == datezerotime.ToString("yyyy-MM-dd"))
                        {
                            sqlstr = "now()";
                        }
                    }
                    break;
                case "DBNull":
                    sqlstr = "NULL";
                    break;
                case "MySqlDateTime":
                    Debug.Log("mysql dattime은 포기");
                    break;
                case "Boolean":
                    sqlstr = "";
                    if ((bool)NValue.Columnvalue == true)
                    {
                        sqlstr = "1";
                    }
                    else
                    {
                        sqlstr = "0";
                    }
                    break;
                default:
                    // Numbers and other IFormattable values use the invariant culture, so 3.5 is
                    // written as 3.5 even under a comma culture; other values go through DbVal.
                    sqlstr = NValue.Columnvalue is IFormattable ? ((IFormattable)NValue.Columnvalue).ToString(null, System.Globalization.CultureInfo.InvariantCulture) : String.Format("{0}",  DbVal(NValue.Columnvalue));
                    break;
            }
        }
        return sqlstr;
    }


}
