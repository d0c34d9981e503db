/*
 * Holds the widgets and data for one chapter entry and can copy its title, description and image
 * onto a separate enlarged view.
 */
using System.Collections.Generic;
using System.Data;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class chaperitemScr : MonoBehaviour
{
    public Button Bt;
    public Text tbTitle;
    public Text tbDesc;
    public string chaptername;
    public Image backimg;
    public DataRow splandtr;
    public Dictionary<string, double> dic_resultchapter = new Dictionary<string, double>();
    public GameObject magnic;

    public double myRepeatCnt;
    public void magnishow(bool onShow)
    {
        magnic.SetActive(onShow);

        // The magnified object must carry its own chaperitemScr, and its contents are copied only
        // when it is shown.
        if (onShow) {
            chaperitemScr tmpsc = magnic.GetComponent<chaperitemScr>();
            tmpsc.tbTitle.text = tbTitle.text;
            tmpsc.tbDesc.text = tbDesc.text;
            tmpsc.backimg.sprite = backimg.sprite;
        }
    }
}
