using System.IO;
using System.Data;
using NAudio.Wave;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Newtonsoft.Json.Bson;
using DG.Tweening;
/// <summary>
/// Exports a book's rows from SQL to an encrypted .qxcc file, uploads it to Firebase Storage as
/// "&lt;bookcode&gt;/&lt;bookcode&gt;.qxcc", and downloads it back.
/// </summary>
public class fbsavebookdata : MonoBehaviour
{
	public GameObject mainObj;
	/// <summary>
	/// These fields are static, so every instance shares them. result_qxcc is handed the book of
	/// its own query, so a second SaveBookQxcc before the query returns does not change it.
	/// </summary>
	private static double nbookcode;
	private static csFirebase cf;
	// Start is called before the first frame update
	void Start()
	{
		GameGlobals.EnableCb = this.gameObject;
		cf = mainObj.GetComponent<csFirebase>();
	}
	public void TestDn(Action<bool> Output_Result)
	{
		if (cf == null)
			cf = new csFirebase();
		// 저장할 파일의 경로를 지정합니다.
		var downloadFilePath = String.Format("{0}/{1}.qxcc", GameGlobals.RootPath, 0);
		// The remote path reuses argument {0}, e.g. 1818 becomes "1818/1818.qxcc". The local file
		// is named 0.qxcc.
		cf.DownloadFile(String.Format("{0}/{0}.qxcc", 1818), downloadFilePath, Output_Result);
	}
	public void DownBookQxcc_FromFb(double bookcode, Action<bool> Output_Result)
	{
		nbookcode = bookcode;

		// 저장할 파일의 경로를 지정합니다.
		var downloadFilePath = String.Format("{0}/{1}.qxcc", GameGlobals.RootPath, bookcode.ToString());

		if (cf == null)
			cf = new csFirebase();

		cf.DownloadFile(String.Format("{0}/{0}.qxcc", bookcode.ToString()), downloadFilePath, Output_Result);

	}
	public void SaveBookQxcc(double bookcode)
	{
		nbookcode = bookcode;
		// bookcode is inserted straight into the SQL text as its ToString form.
		string sqy = string.Format("Select * from bookdata Where (bookcode= {0})", bookcode.ToString());
		postRecordset PR = new postRecordset(clsall.enum_Serveriplist.s103, "qdb");
		StartCoroutine(PR.OpenSql(sqy, dt => result_qxcc(dt, bookcode)));
	}
	void result_qxcc(DataTable dtresult, double nbookcode)
	{
		if (GameGlobals.cb == null)
			GameGlobals.cb = new csBookFilehandle();
		if (dtresult == null)
			return;
		if (dtresult.Rows.Count > 0)
		{
			string downloadFilePath = string.Format("{0}/{1}.qxcc", GameGlobals.RootPath, nbookcode.ToString());
			// Any old file is deleted first so that the encrypt step writes a fresh copy.
			if (System.IO.File.Exists(downloadFilePath))
				System.IO.File.Delete(downloadFilePath);
			System.IO.StringWriter writer = new System.IO.StringWriter();
			dtresult.WriteXml(writer);
			// The table is serialised to XML and then encrypted. Storage upload only happens after
			// this point and only when at least one row came back.
			GameGlobals.cb.EncryptFile(writer.ToString(), downloadFilePath, "CHANGEME");
			upload_tofbstorage(nbookcode);
		}
		else
		{
			Debug.Log("데이터 로딩 실패 ");
		}
	}
	void upload_tofbstorage(double bookcode)
	{

		var downloadFilePath = String.Format("{0}/{1}.qxcc", GameGlobals.RootPath, bookcode.ToString());
		// The upload uses the csFirebase on this object, not cf, which comes from mainObj.
		var comp = this.GetComponent<csFirebase>();
		comp.UploadFile(downloadFilePath, String.Format("{0}/{0}.qxcc", bookcode.ToString()));
	}

}
