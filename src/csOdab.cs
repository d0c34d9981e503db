/*
 * Keeps per-question records for one book in Dt_OdabAll, keyed by Qidx with a weight in odabcnt,
 * and a name table in Dt_NameIndex. The constructor loads both from local files named by book code
 * and Gb.mem_id, and ReadOdab_FromServer can later replace them through the result_ServerRead
 * callback. Reg_Odab and Del_Odab adjust the weights, while OdabGetWhereStr and outdic turn the
 * records into a query filter or a dictionary. The save methods write the local files and then
 * insert or update the remote row, with ExistWebData choosing between the two.
 */
using UnityEngine;
using System;
using System.Data;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using Gb = GameGlobals;

public class csOdab : MonoBehaviour
{

    /// <summary>
    /// Dt_NameIndex_original is assigned before loading because ReadOdab falls back to it when no
    /// saved name index exists.
    /// </summary>
    public csOdab(double BookCode, string BookName, DataTable distincNameIndex_original)
    {
        nbookcode = BookCode;
        nbookName = BookName;
        Dt_NameIndex_original = distincNameIndex_original;
        ReadOdab(nbookcode);
    }

    /// <summary>
    /// Returns an empty string for a null table, otherwise indented JSON of all rows; this text is
    /// stored in odabdata and nameindex_save and parsed back by result_ServerRead.
    /// </summary>
    public string GetJson(DataTable dt)
    {
        string Jsondata = "";
        if (dt != null)
        {
            Jsondata = JsonConvert.SerializeObject(dt, Formatting.Indented);
        }
        return Jsondata;
    }

    /// <summary>
    /// Finds the row whose nameindex matches, with single quotes doubled for the Select filter,
    /// keeps the higher of the stored and given per, and adds one to repeat. Example: stored per 40
    /// and repeat 2, called with 70, leaves per 70 and repeat 3 and returns 3; with no match
    /// nothing changes and 0 is returned.
    /// </summary>
    public int Reg_NameindexPer(string NameIndex, int per)
    {
        DataRow[] ndr2 = Dt_NameIndex.Select(string.Format("nameindex = '{0}'", NameIndex.Replace("'", "''")));
        if (ndr2.Length > 0)
        {
            if (Convert.ToInt16(ndr2[0]["per"]) < per)
            {
              ndr2[0]["per"] = per;
            }

            ndr2[0]["repeat"] = DbVal(ndr2[0]["repeat"]) + 1;
            
        }

        return ndr2.Length > 0 ? Convert.ToInt16(ndr2[0]["repeat"]) : 0;
    }

    public string DbNT(object dbvalue, string ReuturnStr = "")
    {
        if (dbvalue != DBNull.Value && dbvalue != null)
            return dbvalue.ToString();

        return ReuturnStr;
    }

    /// <summary>
    /// Null, DBNull and empty text count as 0; other text goes through double.Parse, which throws
    /// FormatException when it is not a number.
    /// </summary>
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
    /// Adds 16 to this question's odabcnt, creating the record with regdate and Qidx when missing
    /// or stamping editdate when present. A new row starts with a null odabcnt, which DbVal reads
    /// as 0, so the first call gives 16 and a second gives 32.
    /// </summary>
    public void Reg_Odab(ref DataRow Qdtr)
    {
        if (DbVal(Qdtr["idx"]) == 0)   //국가명(퀴즈아님)
            return;                           //국가명(퀴즈아님)

        DataRow ndr;
        DataRow[] ndrselect = Dt_OdabAll.Select("Qidx = " + DbVal(Qdtr["idx"]));
        if (ndrselect.Length > 0)
        {
            ndr = ndrselect[0];
            ndr["editdate"] = System.DateTime.Now.ToString("yyyy-MM-dd");
        }
        else
        {
            ndr = Dt_OdabAll.NewRow();
            ndr["regdate"] = System.DateTime.Now.ToString("yyyy-MM-dd");
            ndr["Qidx"] = Qdtr["idx"];

            Dt_OdabAll.Rows.Add(ndr);
        }

        ndr["odabcnt"] = DbVal(ndr["odabcnt"]) + 16;  // 중요도
    }

    /// <summary>
    /// Subtracts 1 per call and never creates a record. After one Reg_Odab and sixteen Del_Odab
    /// calls the weight is 0, which outdic drops but OdabGetWhereStr, selecting odabcnt &gt;= 0,
    /// still includes.
    /// </summary>
    public void Del_Odab(ref DataRow Qdtr)
    {
        if (DbVal(Qdtr["idx"]) == 0)   //국가명(퀴즈아님)
            return;                           //국가명(퀴즈아님)

        DataRow ndr;
        DataRow[] ndrselect = Dt_OdabAll.Select("Qidx = " + DbVal(Qdtr["idx"]));
        if (ndrselect != null && ndrselect.Length > 0)
        {
            ndr = ndrselect[0];
            ndr["editdate"] = System.DateTime.Now.ToString("yyyy-MM-dd");
            ndr["odabcnt"] = DbVal(ndr["odabcnt"]) - 1;
        }
    }

    /// <summary>
    /// Adds each of the four columns only when absent, so calling it on an already shaped table
    /// changes nothing.
    /// </summary>
    public void MakeQdbTableColumn(ref DataTable DtQdb)
    {
        if (DtQdb == null) { DtQdb = new DataTable(); }

            AddColumn(ref DtQdb, "Qidx", typeof(double));
            AddColumn(ref DtQdb, "odabcnt", typeof(double));
            AddColumn(ref DtQdb, "regdate", typeof(string));
            AddColumn(ref DtQdb, "editdate", typeof(string));
    }

    public void AddColumn(ref DataTable DtTarget, string ColName, Type tp)
    {
        if (DtTarget == null) { DtTarget = new DataTable(); }

            if (DtTarget.Columns.Contains(ColName) == false)
            {
                DataColumn ncol = new DataColumn( ColName, tp);
                DtTarget.Columns.Add(ncol);
            }

    }

    private enum EnumTypestr
    {
        EString,
        EDouble,
        EBoolean,
        EDatetime,
        Eint16,
        Eindex,
        Eint32,
    }
    
    private void result(DataTable dtresult)
    {
    }

    /// <summary>
    /// The name index file is always written; the record file only when the table has at least one
    /// row.
    /// </summary>
    public void SaveOdab_Local(double BookCode)
    {
        string sourcefile = string.Format("{0}/{1}-{2}.niinf", Gb.RootPath, BookCode, Gb.mem_id);

        var nmms = new MemoryFileSave();     //아규먼트에 텍스트 디비 아이디 기술
        nmms.Save( sourcefile , Dt_NameIndex);                 //식별자 만들어 보관

        if (Dt_OdabAll == null) { return; }
        if (Dt_OdabAll.Rows.Count == 0) { return; }

        sourcefile = string.Format("{0}/{1}-{2}.odinf", Gb.RootPath, BookCode, Gb.mem_id);

        nmms.Save(sourcefile, Dt_OdabAll);                 //식별자 만들어 보관
    }

    /// <summary>
    /// Local files are written before the remote call, so they are current even if the network step
    /// fails. A null or empty odabdt skips everything, including the name index save.
    /// </summary>
    public void ServerSaveOdab(double BookCode , ref DataTable odabdt )
    {

        if (odabdt == null) { return; }
        if (odabdt.Rows.Count == 0) { return; }

        string sourcefile;
        sourcefile    = string.Format("{0}/{1}-{2}.odinf", Gb.RootPath, BookCode, Gb.mem_id);

        var nmms = new MemoryFileSave();     //아규먼트에 텍스트 디비 아이디 기술
        nmms.Save(sourcefile, odabdt);                 //식별자 만들어 보관

        sourcefile = string.Format("{0}/{1}-{2}.niinf", Gb.RootPath, BookCode, Gb.mem_id);
        nmms.Save(sourcefile, Dt_NameIndex);                 //식별자 만들어 보관

        postRecordset rs = new postRecordset((clsall.enum_Serveriplist.s103), "imtstore");

        csSqlMaker nSqlmake = new csSqlMaker("odabjson", string.Format(" userid= '{0}' and  bookcode = {1}", DbNT(Gb.mem_id).Replace("'", "''"),  BookCode));

        // ExistWebData is true only after ReadOdab found a .binfo file or result_ServerRead
        // received a row; otherwise an insert is issued, and later saves update the row and
        // increment studycnt.
        if (ExistWebData == false)
        {
            // The text now() is emitted unquoted by GetValueStr, so it becomes the SQL function
            // call.
            nSqlmake.SetItem("regdate", "now()");
            nSqlmake.SetItem("schootopid", "gong");
            nSqlmake.SetItem("userid", Gb.mem_id);
            nSqlmake.SetItem("bookcode", BookCode);
            nSqlmake.SetItem("BookName", nbookName);
            nSqlmake.SetItem("odabdata", GetJson(odabdt));
            nSqlmake.SetItem("nameindex_save", GetJson( Dt_NameIndex));
            nSqlmake.SetItem("studycnt", 1);

            StartCoroutine(rs.OpenSql(nSqlmake.Get_InsertSql(), result));
        }
        else
        {
            // Written by hand so studycnt can refer to its own value; the JSON and the user id
            // have single quotes doubled because they sit inside quoted literals.
            string SqlMake = string.Format("Update odabjson set odabdata = '{0}',  nameindex_save = '{1}', editdate = now(), studycnt = studycnt + 1  Where userid= '{2}' and  bookcode = {3};"
                   , GetJson(odabdt).Replace("'", "''"), GetJson(Dt_NameIndex).Replace("'", "''"), DbNT(Gb.mem_id).Replace("'", "''"),  BookCode);    //같은 아이디 는 업데이트를 한다.
            StartCoroutine(rs.OpenSql(SqlMake, result));
        }        



    }

    /// <summary>
    /// A result with rows marks the remote row as existing and replaces Dt_OdabAll only when
    /// odabdata parses to a table. Dt_NameIndex comes from nameindex_save, or from
    /// Dt_NameIndex_original when that column is missing, empty or unparsable. A null result also
    /// falls back, while an empty result leaves both tables unchanged.
    /// </summary>
    private void result_ServerRead(DataTable dtresult)
    {
        if (dtresult != null)
        {
            if (dtresult.Rows.Count > 0)
            {
                ExistWebData = true;

                DataRow ndr = dtresult.Rows[0];
                if (dtresult.Columns.Contains("odabdata") == true && DbNT(ndr["odabdata"], "") != "")
                {
                    DataTable OdabAll = JsonConvert.DeserializeObject<DataTable>(DbNT(ndr["odabdata"], ""));

                    if (OdabAll != null)
                    {
                        Dt_OdabAll = OdabAll;
                    }
                }

                if (dtresult.Columns.Contains("nameindex_save") == true )
                {
                    if (DbNT(ndr["nameindex_save"], "") != "")
                    {
                        DataTable nSaveNameIndex = JsonConvert.DeserializeObject<DataTable>(DbNT(ndr["nameindex_save"], ""));
                        if (nSaveNameIndex != null)
                        {
                            Dt_NameIndex = nSaveNameIndex;
                        } else
                        {
                            Dt_NameIndex = Dt_NameIndex_original;
                        }
                            
                    } else
                    {
                        Dt_NameIndex = Dt_NameIndex_original;
                    }

                }
                else
                {
                    Dt_NameIndex = Dt_NameIndex_original;
                }

            }
        }
        else
        {
            Dt_NameIndex = Dt_NameIndex_original;
        }
    }

    /// <summary>
    /// Returns at once; the tables and ExistWebData change only when result_ServerRead runs, so
    /// ServerSaveOdab chooses update only after that callback. Book codes of 0 or less send
    /// nothing.
    /// </summary>
    public void ReadOdab_FromServer(double BookCode)
    {

        if (BookCode > 0)
        {

            postRecordset rs = new postRecordset((clsall.enum_Serveriplist.mssql), "imtmssql");

            string SqlMake = string.Format("Select * from odabjson Where userid= '{0}' and  bookcode = {1};", DbNT(Gb.mem_id).Replace("'", "''"),  BookCode);
            StartCoroutine(rs.OpenSql(SqlMake, result_ServerRead));
        }

    }

    /// <summary>
    /// Reads up to three files under Gb.RootPath: .odinf into Dt_OdabAll, then .binfo JSON, which
    /// replaces Dt_OdabAll and marks remote data as existing, then .niinf into Dt_NameIndex,
    /// falling back to the original table.
    /// </summary>
    public void ReadOdab(double BookCode)
    {
        string sfile = string.Format("{0}/{1}-{2}.odinf", Gb.RootPath, BookCode, Gb.mem_id);
        if (File.Exists(sfile))
        {
            var nmms = new MemoryFileSave();               //아규먼트에 텍스트 디비 아이디 기술
            nmms.Load(sfile, ref Dt_OdabAll);
            // dic_odab reflects the .odinf content only; a .binfo file loaded below changes
            // Dt_OdabAll but not dic_odab.
            dic_odab = outdic( Dt_OdabAll );
        }


        ExistWebData = false;
        string readfile = string.Format("{0}/{1}-{2}.binfo", Gb.RootPath, BookCode, Gb.mem_id);
        if (File.Exists(readfile))
        {
            string rdata2 = File.ReadAllText(readfile);

            Dt_OdabAll = JsonConvert.DeserializeObject<DataTable>(rdata2);
            ExistWebData = true;
        }
        else if (ExistWebData == false)
        {
            MakeQdbTableColumn(ref Dt_OdabAll);
        }

        sfile = string.Format("{0}/{1}-{2}.niinf", Gb.RootPath, BookCode, Gb.mem_id);
        if (File.Exists(sfile))
        {
            var nNameIndexMem = new MemoryFileSave();               //아규먼트에 텍스트 디비 아이디 기술
            nNameIndexMem.Load(sfile, ref Dt_NameIndex);

        } else
        {
            Dt_NameIndex = Dt_NameIndex_original;
        }

    }

    private void result2(DataTable dtresult)
    {
    }

    /// <summary>
    /// Builds an OR filter over records with odabcnt of 0 or more. Example: Qidx 5 and 9 give "idx
    /// = 5 or  idx = 9", and no records give an empty string. A null table is replaced by an empty
    /// one and also yields an empty string.
    /// </summary>
    public  string OdabGetWhereStr()
    {
        if (Dt_OdabAll == null)
        {
            
            Dt_OdabAll = new DataTable();

            return "";
        }
        if (Dt_OdabAll.Columns.Count == 0)
        {
            MakeQdbTableColumn(ref Dt_OdabAll);
        }

        string whrstr = "";

        int wrchk = 0;
        string wrchkstr = " or ";

        DataRow[] ndrselect = Dt_OdabAll.Select("odabcnt >= 0");
        foreach (DataRow odabdr in ndrselect)
        {
            if (wrchk == 0)
                whrstr = whrstr + "idx = " + DbNT(odabdr["Qidx"], "");
            else
                whrstr = whrstr + wrchkstr + " idx = " + DbNT(odabdr["Qidx"], "");

            wrchk = wrchk + 1;
        }

        return whrstr;
    }

    /// <summary>
    /// Keeps only rows with a positive weight, logging each pair; a later row with the same Qidx
    /// overwrites an earlier one.
    /// </summary>
    public Dictionary<double, double> outdic(DataTable dtsource)
    {
        Dictionary<double, double> odab_dic = new Dictionary<double, double>();

        DataRow ndr;
        for (int i = 0; i < dtsource.Rows.Count; i++)
        {
            ndr = dtsource.Rows[i];

            if (Convert.ToDouble(ndr["odabcnt"]) > 0)
            {
                odab_dic[Convert.ToDouble(ndr["Qidx"])] = Convert.ToDouble(ndr["odabcnt"]);
                Debug.Log(ndr["Qidx"].ToString() + "::" + ndr["odabcnt"].ToString());
            }
        }


        return odab_dic;
    }

    public Dictionary<double, double> dic_odab;
    public double nbookcode;

    private string nbookName;
    [SerializeField]
    public DataTable Dt_NameIndex; //프린트 하고 남은 뿌려질 국가명  초기에는 nameindex 에서 가져오지만 저장하고 읽어오는 곳을 만든다.
    [SerializeField]
    public DataTable Dt_OdabAll = new DataTable();
    public DataTable Dt_OdabRealQ = new DataTable();


    public DataTable Dt_NameIndex_original; //국가명 원본 저장 복원을 위해

    private bool ExistWebData;

}
