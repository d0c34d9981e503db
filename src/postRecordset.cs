using System;
using System.Collections;
using System.Data;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Posts the database name and the SQL to one server and hands the callback the rows as a DataTable:
/// empty for a statement that returns none, null when the request or the SQL failed.
/// </summary>
public class postRecordset
{
    private clsall.enum_Serveriplist nServer;
    private string nDbName;

    public postRecordset(clsall.enum_Serveriplist Server, string DbName)
    {
        nServer = Server;
        nDbName = DbName;
    }

    public IEnumerator OpenSql(string Sql, Action<DataTable> Output_Result)
    {
        WWWForm form = new WWWForm();
        form.AddField("db", nDbName);
        form.AddField("sql", Sql);

        using (UnityWebRequest www = UnityWebRequest.Post(clsall.ServerUrl[nServer], form))
        {
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error + " " + www.downloadHandler.text);
                Output_Result(null);
                yield break;
            }
            Output_Result(ReadJsonToDT(www.downloadHandler.text));
        }
    }

    //서버 응답 json 을 dt로 전환 (WriteXml 에 테이블 이름이 필요하다)
    private DataTable ReadJsonToDT(string jsontext)
    {
        JObject jo = JObject.Parse(jsontext);
        DataTable Dt = new DataTable("Table");

        foreach (JToken col in jo["columns"])
        {
            Type tp = Type.GetType(col["type"].ToString()) ?? typeof(string);
            Dt.Columns.Add(col["name"].ToString(), tp);
        }
        foreach (JArray jrow in jo["rows"])
        {
            DataRow dr = Dt.NewRow();
            for (int i = 0; i < Dt.Columns.Count; i++)
            {
                if (jrow[i].Type == JTokenType.Null)
                    dr[i] = DBNull.Value;
                else
                    dr[i] = jrow[i].ToObject(Dt.Columns[i].DataType);
            }
            Dt.Rows.Add(dr);
        }
        Dt.AcceptChanges();
        return Dt;
    }
}
