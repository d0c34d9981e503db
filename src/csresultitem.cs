/*
 * Shows a selection count with its percentage of a student total and switches between two marker
 * images. setCnt must run before setSelectCnt for the percentage to use the real total.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;
using UnityEngine.UI;

public class csresultitem : MonoBehaviour
{
    public Text tbtitle;
    public Text tbselectcnt;
    public Text tbselectpercent;
    public GameObject oimg;
    public GameObject ximg;
    public Double nstucnt;
    public Double nselstu;
    public void setCnt(int stucnt)
    {
        nstucnt = stucnt;
    }
    public void setSelectCnt(int selectStu)
    {
        nselstu = selectStu;
        this.tbselectcnt.text = selectStu + "명";
        
        // Without a total, the count itself becomes the total, giving 100%, or 0% when nothing was
        // selected. With a total of 30 and 12 selected, the result is 40%.
        if(nstucnt == 0)
        {
            nstucnt = selectStu;
        }
        double percent = nstucnt == 0 ? 0 : (selectStu / nstucnt) * 100;
        this.tbselectpercent.text = string.Format("{0:f0}", percent) + "%";
    }

    public void SetImg(bool OimgOn)
    {
        if (OimgOn)
        {
            this.oimg.SetActive(true);
            this.ximg.SetActive(false);
        }
        else
        {
            this.oimg.SetActive(false);
            this.ximg.SetActive(true);
        }
    }
    
}
