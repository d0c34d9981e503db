/*
 * Holds the UI references, plan row and book code for one vertical list button.
 */
using System;
using System.Data;
using UnityEngine;
using UnityEngine.UI;

public class VerticalButtonScr : MonoBehaviour
{
    public Button vb_Bt;
    public Text vb_tbTitle;
    public Text vb_tbDesc;
    public Image vb_backimg;
    public DataRow splandtr;
    public Double bookcode;
}
