/*
 * Loads and caches quiz book data and member data kept as DES-encrypted XML files under
 * GameGlobals.RootPath, and gets the media each question needs. Members come from a SQL query
 * through postRecordset, are written to an encrypted mems-<school>.qxcc file and are stored in
 * GameGlobals.Dtmembers. A book's <code>.qxcc file is read from disk or, when missing, fetched by
 * fbsavebookdata. ReadXmlToDT turns the decrypted XML into a DataTable and adds any missing
 * question columns, and GetNameIndexDT groups those rows by NameIndex with a count for each group.
 * mediaDn then goes through the question rows, downloads sound and image files into
 * GameGlobals.bookmediaPath and makes spoken audio through cnavertts.
 */
using DG.Tweening;
using NAudio.Wave;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class csBookFilehandle : MonoBehaviour
{
    /// <summary>
    /// Makes the Korean and English speech files that mediaDn writes for questions with no sound
    /// file.
    /// </summary>
    public csnavertts cnavertts;
    /// <summary>
    /// Must carry an fbsavebookdata component, which is used when a book file is not on disk.
    /// </summary>
    public GameObject Mainobj;
    /// <summary>
    /// Base for media requests. mediaDn adds either the book code and file name, or a backslash
    /// path taken from the row.
    /// </summary>
    public string mediaurl = "http://203.0.113.7/media/";

    /// <summary>
    /// Makes the table when the reference is null and adds the column only if it is missing, so a
    /// second call with the same name does nothing.
    /// </summary>
    public void AddColumn(ref DataTable DtTarget, string ColName, Type tp)
    {
        if (DtTarget == null)
        {
            DtTarget = new DataTable();
        }
        if (DtTarget.Columns.Contains(ColName) == false)
        {
            DataColumn Dc = new DataColumn(ColName, tp);
            DtTarget.Columns.Add(Dc);
        }
    }

    public void MakeQdbTableColumn_nameindex(ref DataTable DtQdb)
    {
        if (DtQdb == null)
        {
            DtQdb = new DataTable();
        }
        
        // Gives each NameIndex group the per, repeat, method and remainday columns. AcceptChanges
        // then marks the rows as unchanged.
        AddColumn(ref DtQdb, "per", typeof(int));
        AddColumn(ref DtQdb, "repeat", typeof(int));
        AddColumn(ref DtQdb, "method", typeof(string));
        AddColumn(ref DtQdb, "remainday", typeof(string));
        DtQdb.AcceptChanges();
    }

    /// <summary>
    /// Also sets GameGlobals.dtQAll to a copy of the whole book table, or to null when the book
    /// file is missing, in which case it returns null.
    /// </summary>
    public DataTable GetNameIndexDT(double BookCode)
    {
        DataTable Dt = GetBookDataToDt(BookCode);
        GameGlobals.dtQAll = Dt?.Copy();
        DataTable Dtgrp = null;
        if (Dt != null)
        {
            DataView dvQ = new DataView(Dt);
            dvQ.Sort = "NameIndex ASC";
            // Builds a table of distinct NameIndex values, sorted ascending.
            Dtgrp = dvQ.ToTable(true, "NameIndex");
            AddColumn(ref Dtgrp, "Qcnt", typeof(double));
            foreach (DataRow dr in Dtgrp.Rows)
            {
                // Counts the book rows in each group by string compare. Rows with NameIndex A, A
                // and B give A with Qcnt 2 and B with Qcnt 1.
                dr["Qcnt"] = Dt.Select(string.Format("NameIndex = '{0}'", dr["NameIndex"].ToString().Replace("'", "''"))).Length;
            }
            MakeQdbTableColumn_nameindex(ref Dtgrp);
        }
        return Dtgrp;
    }

    #region 메인 넘겨주기 가져오기

    /// <summary>
    /// Returns the decrypted member table but does not store it in GameGlobals.Dtmembers. When the
    /// file is missing it starts the server fetch and returns null at once, and the result comes
    /// later through result_mem.
    /// </summary>
    public DataTable LoadDTmembers()
    {
        string xccpath = string.Format("{0}/mems-{1}.qxcc", GameGlobals.RootPath, GameGlobals.SchooTopID);
        if (File.Exists(xccpath))
        {
            string strxccDecrypt = DecryptString(xccpath, "CHANGEME");
            return ReadXmlToDT(strxccDecrypt);
        }
        else
        {
            Save_members();
        }
        return null;
    }

    public void Save_members()
    {
        postRecordset pRs = new postRecordset(clsall.enum_Serveriplist.mssql, "imtmssql");
        
        // The school id is quote-doubled inside the SQL literal, and rows come newest first by
        // idx.
        string Sql = string.Format("SELECT * FROM _members_ Where SchooTopID = '{0}' ORDER BY idx DESC;", (GameGlobals.SchooTopID + "").Replace("'", "''"));
        StartCoroutine(pRs.OpenSql(Sql, result_mem));
    }

    /// <summary>
    /// Only a non-empty result replaces GameGlobals.Dtmembers and rewrites the cache file. A null
    /// or empty result leaves both as they were.
    /// </summary>
    private void result_mem(DataTable dtresult)
    {
        if (dtresult != null && dtresult.Rows.Count > 0)
        {
            GameGlobals.Dtmembers = dtresult;
            string xccpath = string.Format("{0}/mems-{1}.qxcc", GameGlobals.RootPath, GameGlobals.SchooTopID);
            StringWriter SW = new StringWriter();
            // The table is written to XML and encrypted to disk, and LoadDTmembers then reads the
            // new file back; its return value is not used here.
            dtresult.WriteXml(SW);
            EncryptFile(SW.ToString(), xccpath, "CHANGEME");
            LoadDTmembers();
        }
        else
        {
            Debug.Log("데이터 로딩 실패 ");
            return;
        }
    }

    #endregion

    #region 암호화 xcc 파일처리하기
    /// <summary>
    /// Writes the string through a StreamWriter with its default UTF-8 encoding and rewinds to byte
    /// 0 so readers start at the beginning. The writer is not disposed, so the stream stays open.
    /// </summary>
    public System.IO.Stream GenerateStreamFromString(string s)
    {
        MemoryStream stream = new MemoryStream();
        StreamWriter writer = new StreamWriter(stream);
        writer.Write(s);
        writer.Flush();
        stream.Position = 0;
        return stream;
    }
    public void NoEncryptToFile(string SourceString, string sOutputFilename, string sKey)
    {
        System.IO.Stream fsread = GenerateStreamFromString(SourceString);

        FileStream fsEncrypted = new FileStream(sOutputFilename, FileMode.Create, FileAccess.Write);
        DESCryptoServiceProvider DES = new DESCryptoServiceProvider();

        DES.Key = ASCIIEncoding.ASCII.GetBytes(sKey);

        DES.IV = ASCIIEncoding.ASCII.GetBytes(sKey);

        ICryptoTransform desencrypt = DES.CreateEncryptor();

        CryptoStream cryptostream = new CryptoStream(fsEncrypted, desencrypt, CryptoStreamMode.Write);

        byte[] bytearrayinput = new byte[fsread.Length - 1 + 1];
        fsread.Read(bytearrayinput, 0, bytearrayinput.Length);

        fsEncrypted.Write(bytearrayinput, 0, bytearrayinput.Length);

        fsEncrypted.Close();
        fsread.Close();
        fsEncrypted.Close();

    }
    /// <summary>
    /// Any existing file is deleted first, and the whole string is then encrypted in one write.
    /// </summary>
    public void EncryptFile(string SourceString, string sOutputFilename, string sKey)
    {
        if (File.Exists(sOutputFilename))
        {
            File.Delete(sOutputFilename);
        }
        System.IO.Stream fsread = GenerateStreamFromString(SourceString);

        FileStream fsEncrypted = new FileStream(sOutputFilename, FileMode.Create, FileAccess.Write);
        DESCryptoServiceProvider DES = new DESCryptoServiceProvider();

        // Key and IV are both the ASCII bytes of sKey, so sKey must be 8 ASCII characters to match
        // the DES key and block size.
        DES.Key = ASCIIEncoding.ASCII.GetBytes(sKey);

        DES.IV = ASCIIEncoding.ASCII.GetBytes(sKey);

        ICryptoTransform desencrypt = DES.CreateEncryptor();

        CryptoStream cryptostream = new CryptoStream(fsEncrypted, desencrypt, CryptoStreamMode.Write);

        byte[] bytearrayinput = new byte[fsread.Length];
        fsread.Read(bytearrayinput, 0, bytearrayinput.Length);

        cryptostream.Write(bytearrayinput, 0, bytearrayinput.Length);

        // Closing the CryptoStream before the FileStream writes the final padded block. Closing in
        // the other order leaves the file cut short.
        cryptostream.Close();
        fsread.Close();
        fsEncrypted.Close();
    }
    //내부에서 다른곳에서 전달된 다른 스트림 문자를 디코딩 
    public string DecryptString_FromString(string EncryptedString, string sKey)
    {
        // Uses the same key and IV scheme as DecryptString, but reads the UTF-8 bytes of the given
        // string instead of a file.
        DESCryptoServiceProvider DES = new DESCryptoServiceProvider();

        DES.Key = ASCIIEncoding.ASCII.GetBytes(sKey);

        DES.IV = ASCIIEncoding.ASCII.GetBytes(sKey);

        System.IO.Stream fsread = GenerateStreamFromString(EncryptedString);


        ICryptoTransform desdecrypt = DES.CreateDecryptor();

        CryptoStream cryptostreamDecr = new CryptoStream(fsread, desdecrypt, CryptoStreamMode.Read);

        StreamReader decryptreader = new StreamReader(cryptostreamDecr);

        string decryptedString = decryptreader.ReadToEnd();
        return decryptedString;
    }
    //sInputFileName에foramtstring 결과를 출력해준다
    public string DecryptString(string sInputFilename, string sKey)
    {
        if (File.Exists(sInputFilename) == false)
        {
            return "";
        }
        DESCryptoServiceProvider DES = new DESCryptoServiceProvider();

        DES.Key = ASCIIEncoding.ASCII.GetBytes(sKey);

        DES.IV = ASCIIEncoding.ASCII.GetBytes(sKey);

        using FileStream fsread = new FileStream(sInputFilename, FileMode.Open, FileAccess.Read);
        // A zero-length file is closed, deleted and reported as an empty string without any
        // decryption.
        if (fsread.Length == 0)
        {
            fsread.Close();
            File.Delete(sInputFilename);
            return "";
        }


        ICryptoTransform desdecrypt = DES.CreateDecryptor();

        CryptoStream cryptostreamDecr = new CryptoStream(fsread, desdecrypt, CryptoStreamMode.Read);

        StreamReader decryptreader = new StreamReader(cryptostreamDecr);

        string decryptedString = decryptreader.ReadToEnd();

        fsread.Close();
        cryptostreamDecr.Close();
        return decryptedString;
    }
    #endregion

    #region 데이터 테이블 
    //스트링을 dt로 전환
    public DataTable ReadXmlToDT(string xmltext)
    {
        StringReader StrStream = new StringReader(xmltext);
        DataTable xmldt;
        DataSet ds = new DataSet();
        //Read the data into the dataset
        XmlTextReader xmlReader = new XmlTextReader(StrStream);
        xmlReader.DtdProcessing = DtdProcessing.Prohibit;
        xmlReader.XmlResolver = null;
        ds.ReadXml(xmlReader);
        StrStream.Close();
        StrStream.Dispose();
        //Check if there is any data in dataset
        if (ds.Tables.Count > 0)
        {
            xmldt = ds.Tables[0];
            // step and stepcnt are added as ints with a default of 0. The other question columns
            // are added as strings, so later code can read any of them without checking first.
            if (xmldt.Columns.Contains("step") == false)
            {
                xmldt.Columns.Add("step", typeof(int)).DefaultValue = 0;
            }
            if (xmldt.Columns.Contains("stepcnt") == false)
            {
                xmldt.Columns.Add("stepcnt", typeof(int)).DefaultValue = 0;
            }

            if (xmldt.Columns.Contains("Qtype") == false)
            {
                xmldt.Columns.Add("Qtype");
            }
            if (xmldt.Columns.Contains("Que") == false)
            {
                xmldt.Columns.Add("Que");
            }
            if (xmldt.Columns.Contains("Ans") == false)
            {
                xmldt.Columns.Add("Ans");
            }
            if (xmldt.Columns.Contains("img") == false)
            {
                xmldt.Columns.Add("img");
            }
            if (xmldt.Columns.Contains("snd") == false)
            {
                xmldt.Columns.Add("snd");
            }
            if (xmldt.Columns.Contains("vdo") == false)
            {
                xmldt.Columns.Add("vdo");
            }
            if (xmldt.Columns.Contains("QExplain") == false)
            {
                xmldt.Columns.Add("QExplain");
            }
            if (xmldt.Columns.Contains("SAns") == false)
            {
                xmldt.Columns.Add("SAns");
            }
            if (xmldt.Columns.Contains("O") == false)
            {
                xmldt.Columns.Add("O");
            }
            if (xmldt.Columns.Contains("X") == false)
            {
                xmldt.Columns.Add("X");
            }
            if (xmldt.Columns.Contains("isVisible") == false)
            {
                xmldt.Columns.Add("isVisible");
            }
            if (xmldt.Columns.Contains("isChecked") == false)
            {
                xmldt.Columns.Add("isChecked");
            }
            return xmldt;
        }
        return null;
    }
    /// <summary>
    /// Reads &lt;RootPath&gt;/&lt;book code&gt;.qxcc, where a code of 1234 gives "1234.qxcc". It
    /// returns null when the file is missing.
    /// </summary>
    public DataTable GetBookDataToDt(double getBookcode)
    {
        string xccpath = string.Format("{0}/{1}.qxcc", GameGlobals.RootPath, getBookcode.ToString());
        if (File.Exists(xccpath))
        {
            string strxccDecrypt = DecryptString(xccpath, "CHANGEME");
            return ReadXmlToDT(strxccDecrypt);
        }
        return null;
    }

    //인터넷에서 qxcc 다운로드받아서 메모리에 올려주기
    public IEnumerator GetBookDataFileSave_Read(double getBookcode, Action<bool> Output_Result)
    {
        // A book code of 0 or less reports false straight away.
        if (getBookcode <= 0)
        {
            Output_Result(false);
            yield break;
        }

        string diskcache = GameGlobals.bookmediaPath;
        //저장공간 체크
        if (!Directory.Exists(diskcache))
        {
            Directory.CreateDirectory(diskcache);
        }

        string xccpath = string.Format("{0}/{1}.qxcc", GameGlobals.RootPath, getBookcode.ToString());
        // A book already on disk is loaded into GameGlobals.dtQAll and reported as true without
        // downloading.
        if (File.Exists(xccpath))
        {
            string strxccDecrypt = DecryptString(xccpath, "CHANGEME");
            GameGlobals.dtQAll = ReadXmlToDT(strxccDecrypt);
            Output_Result(true);
            Debug.Log("xcc있다 다운로드 안한다.");
            yield break;
        }
        else
        {
            //인터넷에서 xccfile을 다운받아서 지정 위치에 저장
            Debug.Log("없다 통해서 다운로드 받는다.");
            // When the file is missing, the callback is passed to fbsavebookdata, and this
            // coroutine does not call it on this path.
            Mainobj.GetComponent<fbsavebookdata>().DownBookQxcc_FromFb(getBookcode, Output_Result);
        }

        yield break;
    }

    #endregion 
    #region 미디어 파일 저장하기

    /// <summary>
    /// For each question row, fetches its sound and image when they are not already on disk. For
    /// Qtype 0 and 1 rows it also makes speech files with cnavertts. It reports false only when
    /// Dtsource is null.
    /// </summary>
    public IEnumerator mediaDn(double bookcode, DataTable Dtsource, Action<bool> Output_Result)
    {
        Debug.Log("다운로드 시작");
        if (Dtsource == null)
        {
            Output_Result(false);
            yield break;
        }

        string serverurl = mediaurl;
        foreach (DataRow dtr in Dtsource.Rows)
        {
            string snd = dtr["snd"].ToString();
            string ImgFile = dtr["img"].ToString();
            string http_request;
            // A sound name with a backslash is taken as a server path under mediaurl. Otherwise
            // the file is looked for in the book code's folder.
            if (snd.Contains("\\"))
            {
                http_request = serverurl + snd;
            }
            else
            {
                http_request = serverurl + bookcode.ToString() + "/" + snd;
            }
            string LocalBookdir = GameGlobals.bookmediaPath;
            if (Directory.Exists(LocalBookdir) == false)
            {
                Directory.CreateDirectory(LocalBookdir);
            }
            string LocalPath;
            if (snd.Equals("") == false) // 사운드 파일이 존재 했다면
            {
                if (snd.Contains("\\"))
                {
                    // Only the last backslash segment is used as the local file name, so
                    // "a\b\c.mp3" is saved as c.mp3.
                    LocalPath = LocalBookdir + "/" + snd.Split('\\')[snd.Split('\\').Length - 1];
                }
                else
                {
                    LocalPath = LocalBookdir + "/" + snd;

                }


                // The file is downloaded only when its path resolves inside the media folder and
                // is not already there.
                if (IsInsideDir(LocalBookdir, LocalPath) && File.Exists(LocalPath) == false)
                {
                    using (WWW www = new WWW(http_request))
                    {
                        yield return www;
                        // A response is written unless there was an error, or it is exactly 1466
                        // bytes long and its text contains "404".
                        if (string.IsNullOrEmpty(www.error) && (www.bytes.Length != 1466 || www.text.Contains("404") == false))
                        {
                            File.WriteAllBytes(LocalPath, www.bytes);
                        }
                    }
                }


                //TTS변환했을글, 로컬에서 더하기
                if (Convert.ToInt16(dtr["Qtype"]) == 0)//단어
                {
                    LocalPath = string.Format("{0}/k{1}.mp3", LocalBookdir, dtr["idx"].ToString());
                    if (File.Exists(LocalPath) == false)
                    {
                        cnavertts.SaveHan(dtr["Ans"].ToString(), LocalPath);
                    }
                }
            }
            else//사운드 파일이 존재 하지 않으면
            {
                // Qtype 0 and 1 are handled the same way. For idx 57 this makes k57.mp3 from Ans
                // and 57.mp3 from Que, and sets snd to "57.mp3" in the given table. Other types
                // get no audio.
                switch (Convert.ToInt16(dtr["Qtype"]))
                {
                    case 0://단어
                        if (dtr["Ans"] != null)
                        {
                            LocalPath = string.Format("{0}/k{1}.mp3", LocalBookdir, dtr["idx"].ToString());
                            if (File.Exists(LocalPath) == false)
                            {
                                cnavertts.SaveHan(dtr["Ans"].ToString(), LocalPath);
                            }
                            dtr["snd"] = string.Format("{0}.mp3", dtr["idx"].ToString());
                        }
                        LocalPath = string.Format("{0}/{1}.mp3", LocalBookdir, dtr["idx"].ToString());
                        if (File.Exists(LocalPath) == false)
                        {
                            cnavertts.SaveEng(dtr["Que"].ToString(), LocalPath);
                        }
                        break;
                    case 1://문장
                        if (dtr["Ans"] != null)
                        {
                            LocalPath = string.Format("{0}/k{1}.mp3", LocalBookdir, dtr["idx"].ToString());
                            if (File.Exists(LocalPath) == false)
                            {
                                cnavertts.SaveHan(dtr["Ans"].ToString(), LocalPath);
                            }
                            dtr["snd"] = string.Format("{0}.mp3", dtr["idx"].ToString());
                        }
                        LocalPath = string.Format("{0}/{1}.mp3", LocalBookdir, dtr["idx"].ToString());
                        if (File.Exists(LocalPath) == false)
                        {
                            cnavertts.SaveEng(dtr["Que"].ToString(), LocalPath);
                        }

                        break;
                }
            }

            // Images follow the same path rules as sounds: a backslash path goes straight under
            // mediaurl, and any other name goes under the book code's folder.
            http_request = serverurl + bookcode.ToString() + "/" + ImgFile;
            if (ImgFile.Equals("") == false)
            {
                if (ImgFile.Contains("\\"))
                {
                    LocalPath = LocalBookdir + "/" + ImgFile.Split('\\')[ImgFile.Split('\\').Length - 1];
                    http_request = serverurl + ImgFile;
                }
                else
                {
                    LocalPath = LocalBookdir + "/" + ImgFile;
                }

                if (IsInsideDir(LocalBookdir, LocalPath) && File.Exists(LocalPath) == false)
                {
                    using (WWW www = new WWW(http_request))
                    {
                        yield return www;
                        if (string.IsNullOrEmpty(www.error) && (www.bytes.Length != 1466 || www.text.Contains("404") == false))
                        {
                            File.WriteAllBytes(LocalPath, www.bytes);
                        }
                    }
                }
            }

        }

        // Reports true once every row has been handled, even if some downloads failed or were
        // skipped.
        Output_Result(true);

    }

    /// <summary>
    /// Resolves both paths to full paths. The base gets one trailing separator, so "media" does not
    /// match "media2/x". An empty base means the current directory, and the compare is ordinal.
    /// </summary>
    private static bool IsInsideDir(string baseDir, string path)
    {
        string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
        string fullPath = Path.GetFullPath(path);
        return fullPath.StartsWith(fullBase, StringComparison.Ordinal);
    }





    #endregion
}
