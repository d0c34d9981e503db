/*
 * Runs a dictation quiz on a DataRow, one chunk at a time. makechunk splits the row's Ans text
 * into '|'-separated chunks and stores their count in stepcnt. showq reveals the chunks before the
 * row's step, blanks the rest with underscores, and puts the current chunk and a later one on two
 * cards in random order; checkq then scores the student's pick. A right pick advances step and
 * adds 4 points, a wrong one raises X and takes 12, and once step reaches stepcnt the row is
 * closed and its O/X result and points go out through the controller's RealtimeDb. State lives in
 * the row's columns, in GameGlobals and in the shared Qcontroller, and the chunkO counter decides
 * whether the quiz ends or starts over from the first row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;

/// <summary>
/// A name paired with a point value, compared by Getpt in ascending order, so a lower score sorts
/// first.
/// </summary>
class resultline : MonoBehaviour
{
    public string Name { get; set; }
    public double Getpt { get; set; }

    public resultline(string name, double getpt)
    {
        Name = name;
        Getpt = getpt;
    }

    /// <summary>
    /// Returns the sign of comparing the two Getpt values, e.g. 3 against 7 gives a negative
    /// result; any argument that is not a resultline, null included, reaches the throw.
    /// </summary>
    public int CompareTo(object obj)
    {
        if (obj is resultline)
        {
            // Orders the lines by their points.
            return (Getpt).CompareTo((obj as resultline).Getpt);
        }
        throw new System.ArgumentException("Object is not a User");
    }
}

public class QDictation : MonoBehaviour
{
    /// <summary>
    /// Shared controller holding the UI, timers, current answer (m_nowAns), question table and
    /// database link that both showq and checkq read and write.
    /// </summary>
    public Qcontroller QuestionController;

    /// <summary>
    /// Number of correct picks needed to finish; checkq compares chunkO with it on the last row,
    /// and it is not assigned in this class.
    /// </summary>
    public int ChunkCnt;
    /// <summary>
    /// Running count of correct picks across all rows, raised once per correct answer in checkq.
    /// </summary>
    public int chunkO;

    /// <summary>
    /// Scores one pick for the row's current chunk. The pick counts as right only when it is
    /// non-blank and contained in m_nowAns, the card number ("1" or "2") that showq stored, so "2"
    /// matches only "2". SAns records every pick, right or wrong.
    /// </summary>
    public void checkq(ref DataRow qdtr, ref string StuAns)
    {
        QuestionController.CmStartTimer(5);
        Debug.Log("학생정답" + StuAns);
        QuestionController.Qplaying = false;
        QuestionController.GetAllSans();
        // Keeps the question box 900 wide and makes it as tall as its current text needs.
        QuestionController.TvQmain.rectTransform.sizeDelta = new UnityEngine.Vector2(900, QuestionController.TvQmain.preferredHeight);

        qdtr["SAns"] = StuAns;

        if (QuestionController.m_nowAns.Contains(StuAns) && !StuAns.Trim().Equals(""))
        {
            // step moves on to the next chunk; showq uses it as the index of the chunk to blank
            // and put on the true card.
            qdtr["step"] = Convert.ToInt16(qdtr["step"]) + 1;
            QuestionController.Explode2();
            // jumsu rises once per correct chunk, not once per row, and feeds the score line
            // below.
            GameGlobals.jumsu++;
            qdtr["O"] = Convert.ToInt16(qdtr["O"]) + 1;

            QuestionController.CorrectImage.SetActive(true);

            GameGlobals.co.Del_Odab(ref qdtr);

            QuestionController.cakr.dicuser[GameGlobals.mem_id].setstate(1); //정답표시
            // Each right chunk gives +4 and each wrong pick −12, so a row of 4 chunks with one
            // miss nets 4×4 − 12 = 4.
            QuestionController.cakr.dicuser[GameGlobals.mem_id].getpt += 4;
            GameGlobals.mem_Point_temp += 4;

            chunkO++;
            // Equals compares the two boxed column values directly, not numbers after conversion.
            if (qdtr["step"].Equals(qdtr["stepcnt"]))
            {
                // isChecked = 1 switches showq to the review view for this row, and RemainCnt
                // falls once per finished row.
                qdtr["isChecked"] = 1;
                QuestionController.RemainCnt--;

                // "O" is sent when the row's rate, as showq shows it, is 80% or more: one wrong
                // pick in 4 chunks gives 75% and "X".
                if ((1 - Convert.ToDouble(qdtr["X"]) / Convert.ToInt16(qdtr["stepcnt"])) * 100 >= 80)
                {
                    QuestionController.RealtimeDb.InputSans(GameGlobals.SchooTopID, GameGlobals.SClass, GameGlobals.nbookcode, GameGlobals.nNameIndex, GameGlobals.mem_id, QuestionController.QuestionIndex, "O");
                }
                else
                {
                    QuestionController.RealtimeDb.InputSans(GameGlobals.SchooTopID, GameGlobals.SClass, GameGlobals.nbookcode, GameGlobals.nNameIndex, GameGlobals.mem_id, QuestionController.QuestionIndex, "X");
                }

                // Points are pushed only when ptRecieved is set, and both paths add mem_Point_temp
                // to a stored base. For example, temp 8 with getpt_record 20 writes 28 to the
                // class path, and with mem_Point 100 writes 108 to the member path.
                if (QuestionController.ptRecieved)
                {
                    string dataKeypath;
                    Dictionary<string, object> TempNumTarget = new Dictionary<string, object>();
                    dataKeypath = string.Format("/{0}/{1}/{2}/{3}/{4}/getpt", GameGlobals.SchooTopID, GameGlobals.SClass, GameGlobals.nbookcode, GameGlobals.nNameIndex, GameGlobals.mem_id);
                    TempNumTarget[dataKeypath] = (GameGlobals.mem_Point_temp) + (QuestionController.getpt_record);
                    dataKeypath = string.Format("/{0}/members/{1}", GameGlobals.SchooTopID, GameGlobals.mem_id);
                    TempNumTarget[dataKeypath] = (GameGlobals.mem_Point_temp) + (GameGlobals.mem_Point);

                    // Both paths go out in one KeyUpdate call; the callback only logs its success
                    // flag.
                    QuestionController.RealtimeDb.KeyUpdate(TempNumTarget, delegate (bool outokbool)
                    {
                        Debug.Log("업데이트 기록 됨" + outokbool);
                    });
                }
            }
        }
        else
        {
            //틀림
            QuestionController.Explode();
            // A miss leaves step unchanged, so the next showq blanks the same chunk again; X
            // counts misses for the whole row and is what the review rate divides by stepcnt.
            qdtr["X"] = Convert.ToInt16(qdtr["X"]) + 1;
            QuestionController.WrongImage.SetActive(true);
            GameGlobals.co.Reg_Odab(ref qdtr);

            QuestionController.cakr.dicuser[GameGlobals.mem_id].setstate(2);
            QuestionController.cakr.dicuser[GameGlobals.mem_id].getpt -= 12;
            GameGlobals.mem_Point_temp -= 12;
        }
        QuestionController.cakr.dicuser[GameGlobals.mem_id].refreshState();


        // ShowQ is called before the last-row check below, and called again there if play loops
        // back to row 0.
        QuestionController.ShowQ();

        // per is recomputed only when playQcnt is positive; otherwise it keeps its previous value.
        if (GameGlobals.playQcnt > 0) {
            GameGlobals.per = ((int)(GameGlobals.jumsu / GameGlobals.playQcnt * 100));
        }
        QuestionController.ScoreText.text = GameGlobals.jumsu + "/" + GameGlobals.playQcnt + "(" + GameGlobals.per + "%)";

        // With subbool set, the text input is cleared and refocused for the next entry.
        if (QuestionController.subbool)
        {
            QuestionController.inputStuAns.text = "";
            QuestionController.inputStuAns.Select();
            QuestionController.inputStuAns.ActivateInputField();
        }

        // Reached only when the last row of AllQuestionTable has just been completed.
        if (QuestionController.QuestionIndex + 1 == QuestionController.AllQuestionTable.Rows.Count && qdtr["step"].Equals(qdtr["stepcnt"]))
        {
            // Finishing needs chunkO to equal ChunkCnt exactly; any other count sets QuestionIndex
            // back to 0 instead.
            if (chunkO == ChunkCnt)
            {
                QuestionController.AlrightEnd = true;
                QuestionController.DidFinished();
            }
            else
            {
                    QuestionController.QuestionIndex = 0;
                    QuestionController.ShowQ();
                    QuestionController.RefreshState();
            }
        }
    }

    /// <summary>
    /// Builds the view for the row's current step, or the review view once the row is checked.
    /// </summary>
    public void showq(ref DataRow qdtr)
    {
        QuestionController.CmStartTimer(15);

        // Two wide 650×400 cards replace the five-card layout; cards 3–5, their choice layers and
        // the next card are hidden, and every card's back image is turned off.
        QuestionController.m_card1.GetComponent<RectTransform>().sizeDelta = new UnityEngine.Vector2(650, 400);
        QuestionController.m_card2.GetComponent<RectTransform>().sizeDelta = new UnityEngine.Vector2(650, 400);
        QuestionController.m_card3.gameObject.SetActive(false);
        QuestionController.m_card4.gameObject.SetActive(false);
        QuestionController.m_card5.gameObject.SetActive(false);
        foreach (GameObject obj in QuestionController.cards)
        {
            obj.GetComponent<scrcard>().Backimg.gameObject.SetActive(false);
        }

        QuestionController.ChoiceLayer3.gameObject.SetActive(false);
        QuestionController.ChoiceLayer4.gameObject.SetActive(false);
        QuestionController.ChoiceLayer5.gameObject.SetActive(false);

        QuestionController.m_nextcard.gameObject.SetActive(false);
        QuestionController.m_nextcard.target = QuestionController.ChoiceLayer3;

        QuestionController.TvQmain.fontSize = 40;

        // CurrentQuestion starts as the Que text, and the chunk line built below is later put in
        // front of it.
        QuestionController.CurrentQuestion = qdtr["Que"].ToString() + "\n";

        // Ans must already be in makechunk's '|' form, with each piece as one step.
        string[] Qars = qdtr["Ans"].ToString().Split('|');

        //정답은 좌우 
        int intAns = UnityEngine.Random.Range(1, 3);
        // Random.Range on ints excludes its max, so the true chunk lands on card 1 or 2, and
        // m_nowAns records which one checkq must match.
        QuestionController.m_nowAns = intAns.ToString();

        string ImgPath = $"{GameGlobals.bookmediaPath}/{qdtr["img"].ToString()}";
        QuestionController.img_load(QuestionController.QuestionImage, ImgPath);
        scrcard scrcardTrue, scrcardFalse;

        if (intAns == 1)
        {
            scrcardTrue = QuestionController.m_card1;
            scrcardFalse = QuestionController.m_card2;
        }
        else
        {
            scrcardTrue = QuestionController.m_card2;
            scrcardFalse = QuestionController.m_card1;
        }

        string nQue = "";
        for (int i = 0; i < Qars.Length; i++)
        {
            if (Convert.ToInt16(qdtr["step"]) > i)
            {
                nQue += string.Format("{0} ", Qars[i]);

            }
            else if (Convert.ToInt16(qdtr["step"]) == i)
            {
                nQue += string.Format("{0} ", GetUnderbar(Qars[i]));
                // The true card shows the trimmed current chunk with O on its back.
                scrcardTrue.frontText.text = (Qars[i]).Trim();
                scrcardTrue.BackText.text = "O";

                // On the last chunk there is no later chunk to borrow, so the false card shows
                // "?".
                if (i == Qars.Length - 1)
                {
                    scrcardFalse.frontText.text = "?";
                    scrcardFalse.BackText.text = "X";
                }
                else
                {
                    // The distractor is a random later chunk with an index from i+1 to
                    // Qars.Length−1; with 5 chunks at step 2 it is chunk 3 or 4.
                    int falseintAns = UnityEngine.Random.Range(i + 1, Qars.Length);
                    scrcardFalse.frontText.text = Qars[falseintAns].Trim();
                    scrcardFalse.BackText.text = "X";
                }
            }
            else
            {
                nQue += string.Format("{0} ", GetUnderbar(Qars[i]));
            }
        }

        // Result: the chunk line, a newline, then the Que text with its trailing newline.
        QuestionController.CurrentQuestion = string.Format("{0}\n{1}", nQue, QuestionController.CurrentQuestion);



        // A finished row is shown as a review: all cards flipped, the timer stopped, the student's
        // last pick restored and the explanation appended.
        if (qdtr["isChecked"].ToString() == "1")
        {
            QuestionController.FlipAllCard(true);
            QuestionController.Qplaying = false;
            QuestionController.AnswerTimer.StopTimer();
            csAndroidKeyInput cak = QuestionController.cakr.dicuser[GameGlobals.mem_id];
            cak.tbstuinput.text = qdtr["SAns"].ToString();
            // Any right pick at all (O ≥ 1) shows the correct image first; the rate check below
            // then sets the state again.
            if (Convert.ToInt32(qdtr["O"].ToString()) >= 1)
            {
                QuestionController.CorrectImage.SetActive(true);
                cak.setstate(1);
            }
            else
            {
                QuestionController.WrongImage.SetActive(true);
                cak.setstate(2);
            }
            QuestionController.TvQmain.text = QuestionController.CurrentQuestion + "\r\n" + qdtr["QExplain"].ToString();
            QuestionController.m_card1.BackText.text = "이 문장의 ";
            // The rate is 100 − X/stepcnt×100, so X=1 with stepcnt=4 gives 75 and state 2. It
            // drops below zero once misses outnumber chunks (X=5, stepcnt=4 gives −25), and
            // Convert.ToInt16 rounds it to a whole number for display.
            double rate = Convert.ToDouble(qdtr["X"].ToString());
            rate = rate / Convert.ToDouble(qdtr["stepcnt"].ToString());
            rate = 100 - (rate * 100);
            QuestionController.m_card2.BackText.text = string.Format("정답률:{0}%", Convert.ToInt16(rate).ToString());
            if (rate >= 80)
            {
                QuestionController.cakr.dicuser[GameGlobals.mem_id].setstate(1);
            }
            else
            {
                QuestionController.cakr.dicuser[GameGlobals.mem_id].setstate(2);
            }
            QuestionController.PlaySnd(GameGlobals.bookmediaPath + "/" + qdtr["snd"].ToString());
            QuestionController.CmStartTimer(8);
            QuestionController.GetAllSans();
        }
        else
        {
            QuestionController.Qplaying = true;
            QuestionController.CmStartTimer(15);
            QuestionController.TvQmain.text = QuestionController.CurrentQuestion;

            // When snd is exactly "<idx>.mp3", the same name with a "k" prefix is played instead;
            // any other name plays as stored.
            if (qdtr["snd"].Equals($"{qdtr["idx"]}.mp3"))
            {
                QuestionController.PlaySnd(GameGlobals.bookmediaPath + "/k" + qdtr["snd"].ToString());
            }
            else
            {
                QuestionController.PlaySnd(GameGlobals.bookmediaPath + "/" + qdtr["snd"].ToString());
            }

        }


    }

    /// <summary>
    /// Words that close a chunk after themselves.
    /// </summary>
    private string[] cutterback = new string[] { "over" };
    /// <summary>
    /// Function words that open a new chunk. A token matches only as an exact, case-sensitive whole
    /// word, so "It" does not match.
    /// </summary>
    private string[] cutterfront = new string[] { "it", "is", "am", "are", "their", "but", "and", "at", "near", "which", "very", "when", "where", "what", "of", "be", "in", "on", "to", "who", "that", "this", "has", "have", "can", "will", "would", "with", "were", "was", "a", "an", "my", "your", "his", "its", "our", "your", "their", "need" };
    /// <summary>
    /// Rewrites the row's Ans into '|'-separated chunks and sets stepcnt to their count. Line
    /// breaks become spaces first. A word then gets '|' before it if it is in cutterfront, and
    /// after it if it is in cutterback or holds , ! . or ?.
    /// </summary>
    public void makechunk(ref DataRow qdtr)
    {
        string dbtext = qdtr["Ans"].ToString();

        dbtext = dbtext.Replace("\n", " ");

        dbtext = dbtext.Replace("\r", " ");

        char[] cc1 = new char[] { ' ' };
        string[] strarr = dbtext.Trim().Split(cc1, System.StringSplitOptions.RemoveEmptyEntries);
        // A copy of the plain words, taken before any '|' is added, for the word-by-word branch
        // below.
        string[] strarrcopy = (string[])strarr.Clone();

        for (int i = 0; i < strarr.Length; i++)
        {
            strarr[i] = strarr[i].Trim();
            strarr[i] = strarr[i].Replace("\n", "");

            if (!strarr[i].Equals(""))
            {
                if (System.Array.IndexOf(cutterfront, strarr[i]) >= 0)
                {
                    strarr[i] = "|" + strarr[i];
                }
                if (System.Array.IndexOf(cutterback, strarr[i]) >= 0)
                {
                    strarr[i] = strarr[i] + "|";
                }
                if (strarr[i].Contains(",") || strarr[i].Contains("!") || strarr[i].Contains(".") || strarr[i].Contains("?"))
                {
                    strarr[i] = strarr[i] + "|";
                }

            }
        }
        string strnew = String.Join(" ", strarr);
        // A break after one word followed by a break before the next, as in "good,| |and",
        // collapses to a single '|'.
        strnew = strnew.Replace("| |", "|");
        char[] cc2 = new char[] { '|' };
        if (strnew.Contains("|"))
        {
            strarr = strnew.Split(cc2, System.StringSplitOptions.RemoveEmptyEntries);
            strnew = String.Join("|", strarr);
        }
        else if (strarr.Length > 0)
        {
            // With no cut point, the whole sentence is one chunk.
            strarr = new string[] { strnew };
        }

        //청크가 5개 이하이고 단어가 2~9개이면 단어 단위로 나눕니다.
        if (strarr.Length <= 5 && strarrcopy.Length < 10 && strarrcopy.Length > 1)
        {
            // That example has 3 chunks and 5 words, so it becomes "I|think|it|is|good." with
            // stepcnt 5; a single word, or ten words or more, keeps the chunk split.
            strnew = String.Join("|", strarrcopy);
            strnew = strnew.Replace("| |", "|");
            qdtr["stepcnt"] = strarrcopy.Length;
        }
        else
        {
            // A blank Ans gives no tokens, so Ans becomes "|" and stepcnt becomes 1.
            if (strarr.Length == 0)
            {
                qdtr["stepcnt"] = 1;
                strnew = "|" + strnew;
            }
            else
            {
                qdtr["stepcnt"] = strarr.Length;
            }
        }
        qdtr["Ans"] = strnew;
    }

    /// <summary>
    /// Returns one underscore per character, spaces included, so "it " gives three.
    /// </summary>
    private string GetUnderbar(string inputext)
    {
        string outstr = "";
        for (int i = 0; i < inputext.Length; i++)
        {
            outstr = outstr + "_";
        }
        return outstr;
    }
}
