/*
 * Sets up a two-card quiz round for one question row: showq picks a distractor row from the
 * current step's block of nqc.AllQuestionTable and places the correct row at random on card 1 or
 * card 2. It then fills both cards by step mode and either replays a saved answer or starts the
 * answer timer. Check plays a follow-up sound for the step. Both methods share their state through
 * the Qcontroller nqc, and Check reads nqc.stepidx as showq last set it.
 */
using Firebase.Database;
using System;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class qword : MonoBehaviour
{
    public Qcontroller nqc;
    public void showq(ref DataRow dtr)
    {
        // Switches to the two-card layout: three cards get a 500 by 400 size, cards 3 to 5 and
        // choice layers 4 and 5 are hidden, and the next card is aimed at ChoiceLayer3.
        nqc.m_card1.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(500, 400);
        nqc.m_card2.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(500, 400);
        nqc.m_nextcard.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(500, 400);
        nqc.m_card3.gameObject.SetActive(false);
        nqc.m_card4.gameObject.SetActive(false);
        nqc.m_card5.gameObject.SetActive(false);
        nqc.ChoiceLayer4.gameObject.SetActive(false);
        nqc.ChoiceLayer5.gameObject.SetActive(false);
        nqc.TvQmain.fontSize = 67;
        nqc.ChoiceLayer3.gameObject.SetActive(true);
        nqc.m_nextcard.gameObject.SetActive(true);
        nqc.m_nextcard.target = nqc.ChoiceLayer3;
        if (nqc.objinput.activeSelf)
        {
            nqc.objinput.SetActive(false);
        }
        // 9999 marks that no separate distractor row was chosen; dr2 starts as the current row, so
        // the wrong card falls back to this row's data.
        int wrongidx = 9999;
        DataRow dr2 = dtr;
        scrcard q_qcheck = nqc.m_card1;
        scrcard q_qcheck2 = nqc.m_card2;
        // Rows whose Que text contains "{!!" skip the whole card setup, so the cards keep their
        // earlier texts and anscard is not updated; only the answered or timer branch below runs.
        if (!dtr["Que"].ToString().Contains("{!!"))
        {
            wrongidx = nqc.QuestionIndex;

            // 次の問題を作る
            int iset;
            // int.TryParse sets stepidx to 0 when the step text is not a number, so such rows are
            // handled as step 0.
            int.TryParse(dtr["step"].ToString(), out nqc.stepidx);
            // The table is treated as five equal blocks, one per step, each Rows.Count / 5 rows
            // long. A random 1-based position in the block becomes a 0-based table index: with 20
            // rows and stepidx 2, picks 1 to 4 become indexes 8 to 11. The draw repeats until it
            // differs from QuestionIndex.
            while (nqc.AllQuestionTable.Rows.Count / 5 > 1)
            {
                // Get a random number from 1-n
                wrongidx = UnityEngine.Random.Range(1, nqc.AllQuestionTable.Rows.Count / 5 + 1);
                wrongidx += nqc.stepidx * (nqc.AllQuestionTable.Rows.Count / 5) - 1;
                if (wrongidx != nqc.QuestionIndex)
                {
                    //if qeq not equal to the current qeq, break and expose that card
                    break;
                }
            }
            // With a one-row block wrongidx stays QuestionIndex, so the wrong card comes from the
            // current row and its text becomes "???".
            if (nqc.AllQuestionTable.Rows.Count <= 1) wrongidx = 9999; else dr2 = nqc.AllQuestionTable.Rows[wrongidx];

            // The int overload of Random.Range excludes its upper bound, so iset is 1 or 2.
            // m_nowAns stores it as the correct card's position, 1 for m_card1 and 2 for m_card2,
            // while q_qcheck always gets the current row.
            iset = UnityEngine.Random.Range(1, 3);
            nqc.m_nowAns = iset.ToString();

            if (iset != 1)
            {
                q_qcheck = nqc.m_card2;
                q_qcheck2 = nqc.m_card1;
            }
            else
            {
                q_qcheck = nqc.m_card1;
                q_qcheck2 = nqc.m_card2;
            }

            string svdo, ss2, ss3;
            Sprite sp;
            // The distractor image is loaded only when a different row was picked; the main image
            // and the correct card share one sprite from the current row.
            if (nqc.QuestionIndex != wrongidx)
            {
                //화면의 카드1,2를 세팅하는 부분 qword 에서 해줌
                if (dr2 != null)
                {
                    string tps = GameGlobals.bookmediaPath + "/" + dr2["img"].ToString();
                    nqc.img_load(q_qcheck2.Backimg, tps);
                }
            }
            sp = nqc.img_Getsprite(GameGlobals.bookmediaPath + "/" + dtr["img"].ToString());
            nqc.img_Set(nqc.QuestionImage, sp);
            nqc.img_Set(q_qcheck.Backimg, sp); //同じimageを置きます        
            // Step 0 asks with Que and puts Ans on the card fronts, while steps 1 to 4 ask with
            // Ans and put Que on the fronts; the other field goes on the backs. When both rows
            // give the same front text, the distractor shows "???" so the two cards do not read
            // alike.
            switch (nqc.stepidx)
            {
                case 0:
                    nqc.CurrentQuestion = dtr["Que"].ToString();
                    ss2 = dtr["Ans"].ToString().Trim();
                    ss3 = dr2["Ans"].ToString().Trim();
                    if (ss2.Equals(ss3)) ss3 = "???";
                    q_qcheck.frontText.text = ss2;
                    q_qcheck2.frontText.text = ss3;

                    ss2 = dtr["Que"].ToString().Trim();
                    ss3 = dr2["Que"].ToString().Trim();
                    q_qcheck.BackText.text = ss2;
                    q_qcheck2.BackText.text = ss3;
                    svdo = dtr["vdo"].ToString();
                    if (svdo == null) svdo = "";
                    // A vdo value containing "mp4" is played through GiFView and the still image
                    // is hidden; otherwise the still image is shown.
                    if (svdo.Contains("mp4"))
                    {
                        nqc.GiFView(svdo);
                        nqc.imgmain.SetActive(false);
                    }
                    else
                    {
                        if (!nqc.imgmain.activeSelf) nqc.imgmain.SetActive(true);
                    }
                    nqc.PlaySnd(GameGlobals.bookmediaPath + "/" + dtr["snd"].ToString());
                    break;
                case 1:
                    nqc.CurrentQuestion = dtr["Ans"].ToString();
                    //意味

                    ss2 = dtr["Que"].ToString().Trim();
                    ss3 = dr2["Que"].ToString().Trim();
                    if (ss2.Equals(ss3)) ss3 = "???";
                    q_qcheck.frontText.text = ss2;
                    q_qcheck2.frontText.text = ss3;
                    ss2 = dtr["Ans"].ToString().Trim();
                    ss3 = dr2["Ans"].ToString().Trim();
                    q_qcheck.BackText.text = ss2;
                    q_qcheck2.BackText.text = ss3;
                    nqc.vdopanel.SetActive(false);
                    nqc.imgmain.SetActive(false);
                    break;
                case 2:
                    nqc.CurrentQuestion = dtr["Ans"].ToString();
                    // In steps 2, 3 and 4 the text prompt is cleared when the row has an image,
                    // sound or video respectively, so the media alone carries the question.
                    if (dtr["img"].ToString().Equals("") == false) nqc.CurrentQuestion = "";
                    //img match

                    ss2 = dtr["Que"].ToString().Trim();
                    ss3 = dr2["Que"].ToString().Trim();
                    if (ss2.Equals(ss3)) ss3 = "???";
                    q_qcheck.frontText.text = ss2;
                    q_qcheck2.frontText.text = ss3;
                    ss2 = dtr["Ans"].ToString().Trim();
                    ss3 = dr2["Ans"].ToString().Trim();
                    q_qcheck.BackText.text = ss2;
                    q_qcheck2.BackText.text = ss3;
                    if (!nqc.imgmain.activeSelf) nqc.imgmain.SetActive(true);
                    break;
                case 3:
                    nqc.CurrentQuestion = dtr["Ans"].ToString();
                    if (dtr["snd"].ToString().Equals("") == false) nqc.CurrentQuestion = "";

                    ss2 = dtr["Que"].ToString().Trim();
                    ss3 = dr2["Que"].ToString().Trim();
                    if (ss2.Equals(ss3)) ss3 = "???";
                    q_qcheck.frontText.text = ss2;
                    q_qcheck2.frontText.text = ss3;
                    ss2 = dtr["Ans"].ToString().Trim();
                    ss3 = dr2["Ans"].ToString().Trim();
                    q_qcheck.BackText.text = ss2;
                    q_qcheck2.BackText.text = ss3;
                    nqc.PlaySnd(GameGlobals.bookmediaPath + "/" + dtr["snd"].ToString());
                    break;
                case 4:
                    nqc.CurrentQuestion = dtr["Ans"].ToString();
                    if (dtr["vdo"].ToString().Equals("") == false) nqc.CurrentQuestion = "";
                    //video match

                    ss2 = dtr["Que"].ToString().Trim();
                    ss3 = dr2["Que"].ToString().Trim();
                    if (ss2.Equals(ss3)) ss3 = "???";
                    q_qcheck.frontText.text = ss2;
                    q_qcheck2.frontText.text = ss3;

                    ss2 = dtr["Ans"].ToString().Trim();
                    ss3 = dr2["Ans"].ToString().Trim();
                    q_qcheck.BackText.text = ss2;
                    q_qcheck2.BackText.text = ss3;
                    svdo = dtr["vdo"].ToString();
                    if (svdo == null) svdo = "";
                    if (svdo.Contains("mp4"))
                    {
                        nqc.GiFView(svdo);
                    }
                    if (svdo.Equals("") == false)
                    {
                        nqc.imgmain.SetActive(false);
                    }
                    else
                    {
                        if (!nqc.imgmain.activeSelf) nqc.imgmain.SetActive(true);
                    }
                    break;
            }
            nqc.anscard = q_qcheck;
        }
        // isChecked "1" marks an answered row: the cards flip, the timer stops, and the saved SAns
        // goes into the current member's input. O "1" shows the correct mark with state 1;
        // anything else shows the wrong mark with state 2.
        if (dtr["isChecked"].ToString() == "1")
        {
            nqc.FlipAllCard(true);

            nqc.Qplaying = false;
            nqc.AnswerTimer.StopTimer();
            csAndroidKeyInput cak = nqc.cakr.dicuser[GameGlobals.mem_id];
            cak.tbstuinput.text = dtr["SAns"].ToString();

            if (dtr["O"].ToString().Equals("1"))
            {
                nqc.CorrectImage.SetActive(true);
                cak.setstate(1);
            }
            else
            {
                nqc.WrongImage.SetActive(true);
                cak.setstate(2);
            }

            // The main text shows three lines: the prompt, the field that was not the prompt for
            // this step, and QExplain.
            if (nqc.stepidx >= 1)
                nqc.TvQmain.text = nqc.CurrentQuestion + "\r\n" + dtr["Que"].ToString() + "\r\n" + dtr["QExplain"].ToString();
            else
                nqc.TvQmain.text = nqc.CurrentQuestion + "\r\n" + dtr["Ans"].ToString() + "\r\n" + dtr["QExplain"].ToString();

            nqc.GetAllSans();
        }
        else
        {
            // An unanswered row starts play with a timer value of 15 and shows only the prompt.
            nqc.Qplaying = true;
            nqc.CmStartTimer(15);
            nqc.TvQmain.text = nqc.CurrentQuestion;
        }
    }
    public void Check(ref DataRow dtr)
    {
        // Steps 0 and 3 play a clip named k plus the row's idx with an .mp3 extension, steps 1, 2
        // and 4 play the row's snd file, and any other step plays nothing.
        switch (nqc.stepidx)
        {
            case 0:
                nqc.PlaySnd(GameGlobals.bookmediaPath + "/k" + dtr["idx"].ToString() + ".mp3");
                break;
            case 1:
                nqc.PlaySnd(GameGlobals.bookmediaPath + "/" + dtr["snd"].ToString());
                break;
            case 2:
                nqc.PlaySnd(GameGlobals.bookmediaPath + "/" + dtr["snd"].ToString());
                break;
            case 3:
                nqc.PlaySnd(GameGlobals.bookmediaPath + "/k" + dtr["idx"].ToString() + ".mp3");
                break;
            case 4:
                nqc.PlaySnd(GameGlobals.bookmediaPath + "/" + dtr["snd"].ToString());
                break;
        }
    }
    void setimgactive()
    {
    }
}
