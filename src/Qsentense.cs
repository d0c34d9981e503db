/*
 * Runs a sentence-building quiz in chunks, with the same scoring flow as the dictation quiz but
 * the row's two texts swapped. makechunk cuts the Que text into '|'-separated chunks. showq shows
 * the Ans text above a line of revealed and blanked chunks, with two cards offering the current
 * chunk and a later one. checkq scores each pick, moves step on a right answer, closes the row
 * when step reaches stepcnt and sends its O/X result and points, then restarts from the first row
 * unless chunkO has reached ChunkCnt. State sits in the row's columns, in GameGlobals and in the
 * shared Qcontroller.
 */
using System; 
using System.Collections.Generic; 
using System.Data;
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.InteropServices;
using DG.Tweening;

public class qsentense : MonoBehaviour
{
	public Qcontroller QuestionController;

	/// <summary>
	/// Number of correct picks needed to finish; checkq compares chunkO with it on the last row,
	/// and it is not assigned in this class.
	/// </summary>
	public int ChunkCnt;
	public int chunkO; //정답을 맞출 때마다 올라가는 청크 수

	/// <summary>
	/// The pick counts as right only when it is non-blank and contained in m_nowAns, the card
	/// number ("1" or "2") that showq stored; SAns keeps every pick.
	/// </summary>
	public void checkq(ref DataRow qdtr, ref string StuAns)
	{

		QuestionController.CmStartTimer(5);
		Debug.Log("학생정답" + StuAns);
		QuestionController.Qplaying = false;
		QuestionController.GetAllSans();
		QuestionController.TvQmain.rectTransform.sizeDelta = new UnityEngine.Vector2(900, QuestionController.TvQmain.preferredHeight);

		qdtr["SAns"] = StuAns;


		if (QuestionController.m_nowAns.Contains(StuAns) && !StuAns.Trim().Equals(""))
		{
			//OK!!!
			qdtr["step"] = Convert.ToInt16(qdtr["step"]) + 1;
			QuestionController.Explode2();
			GameGlobals.jumsu ++;
			qdtr["O"] = Convert.ToInt16(qdtr["O"]) + 1;
			QuestionController.CorrectImage.SetActive(true);

			GameGlobals.co.Del_Odab(ref qdtr);

			QuestionController.cakr.dicuser[GameGlobals.mem_id].setstate(1);//정답표시
			// A row of 3 chunks finished with one miss nets 3×4 − 12 = 0 points.
			QuestionController.cakr.dicuser[GameGlobals.mem_id].getpt += 4;
			GameGlobals.mem_Point_temp += 4;
			chunkO++;
			// Equals compares the boxed column values of step and stepcnt directly.
			if (qdtr["step"].Equals(qdtr["stepcnt"]))
			{
				// isChecked = 1 switches showq to the review view for this row, and RemainCnt
				// falls once per finished row.
				qdtr["isChecked"] = 1;
                QuestionController.RemainCnt--;

				// "O" is sent when the row's rate, as showq shows it, is 80% or more: one wrong pick
				// in 3 chunks gives 67% and "X".
				if ((1 - Convert.ToDouble(qdtr["X"]) / Convert.ToInt16(qdtr["stepcnt"])) * 100 >= 80)
				{
					QuestionController.RealtimeDb.InputSans(GameGlobals.SchooTopID, GameGlobals.SClass, GameGlobals.nbookcode, GameGlobals.nNameIndex, GameGlobals.mem_id, QuestionController.QuestionIndex, "O");
				}
				else
				{
					QuestionController.RealtimeDb.InputSans(GameGlobals.SchooTopID, GameGlobals.SClass, GameGlobals.nbookcode, GameGlobals.nNameIndex, GameGlobals.mem_id, QuestionController.QuestionIndex, "X");
				}

                // Sent only when ptRecieved is set: the class path gets mem_Point_temp +
                // getpt_record and the member path gets mem_Point_temp + mem_Point, both in one
                // KeyUpdate.
                if (QuestionController.ptRecieved)
                {
                    string dataKeypath;
                    Dictionary<string, object> TempNumTarget = new Dictionary<string, object>();
                    dataKeypath = string.Format("/{0}/{1}/{2}/{3}/{4}/getpt", GameGlobals.SchooTopID, GameGlobals.SClass, GameGlobals.nbookcode, GameGlobals.nNameIndex, GameGlobals.mem_id);
                    TempNumTarget[dataKeypath] = (GameGlobals.mem_Point_temp) + (QuestionController.getpt_record);
                    dataKeypath = string.Format("/{0}/members/{1}", GameGlobals.SchooTopID, GameGlobals.mem_id);
                    TempNumTarget[dataKeypath] = (GameGlobals.mem_Point_temp) + (GameGlobals.mem_Point);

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
			// A miss leaves step unchanged, so the next showq blanks the same chunk again; X feeds
			// the rate shown in review.
			qdtr["X"] = Convert.ToInt16(qdtr["X"]) + 1;
			QuestionController.WrongImage.SetActive(true);

			GameGlobals.co.Reg_Odab(ref qdtr);
			QuestionController.cakr.dicuser[GameGlobals.mem_id].setstate(2);
			QuestionController.cakr.dicuser[GameGlobals.mem_id].getpt -= 12;
			GameGlobals.mem_Point_temp -= 12;
		}
		QuestionController.cakr.dicuser[GameGlobals.mem_id].refreshState();


		// ShowQ runs before the last-row check, and again after QuestionIndex is reset to 0.
		QuestionController.ShowQ();


		// per is recomputed only when playQcnt is positive; otherwise it keeps its previous value.
		if (GameGlobals.playQcnt > 0)
		{
			// jumsu and playQcnt are doubles: 2 out of 3 shows 66%.
			GameGlobals.per = (int)(GameGlobals.jumsu / GameGlobals.playQcnt * 100);
		}
		QuestionController.ScoreText.text = GameGlobals.jumsu + "/" + GameGlobals.playQcnt + "(" + GameGlobals.per + "%)";

		if (QuestionController.subbool)
		{
			QuestionController.inputStuAns.text = "";
			QuestionController.inputStuAns.Select();
			QuestionController.inputStuAns.ActivateInputField();
		}

		// Reached only when the last table row has just been completed; finishing also needs
		// chunkO to equal ChunkCnt.
		if (QuestionController.QuestionIndex + 1 == QuestionController.AllQuestionTable.Rows.Count && qdtr["step"].Equals(qdtr["stepcnt"]))
		{
			if (chunkO == ChunkCnt)
			{
				QuestionController.AlrightEnd = true;
				QuestionController.DidFinished();
			}
			else
			{
				//완료가 아니다.
				QuestionController.QuestionIndex = 0;
				QuestionController.ShowQ();
				QuestionController.RefreshState();
			}
		}
	}

	public void showq(ref DataRow qdtr)
	{
		QuestionController.CmStartTimer(15);
		// Two wide 650×400 cards are used, while cards 3–5, their choice layers and the next card
		// are hidden.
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

		// Unlike the dictation view, the Ans text comes first here and the chunk line is appended
		// after it.
		QuestionController.CurrentQuestion = qdtr["Ans"].ToString() + "\n";

		// Que must already be in makechunk's '|' form, with each piece as one step.
		string[] Qars = qdtr["Que"].ToString().Split('|');

		//정답은 좌우 
		int intAns = UnityEngine.Random.Range(1, 3);
		// Random.Range(1, 3) excludes 3, so the true chunk goes on card 1 or 2, and m_nowAns
		// stores which.
		QuestionController.m_nowAns = intAns.ToString();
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
		for (int i = 0; i < Qars.Length; i++)
		{
			if (Convert.ToInt16(qdtr["step"]) > i)
			{
				QuestionController.CurrentQuestion = QuestionController.CurrentQuestion + (Qars[i]) + " ";
			}
			else if (Convert.ToInt16(qdtr["step"]) == i)
			{
                QuestionController.CurrentQuestion = QuestionController.CurrentQuestion + GetUnderbar(Qars[i]) + " ";
                // Card text is not trimmed here, so a chunk's edge spaces stay on the card and are
                // counted by its underscores.
                scrcardTrue.frontText.text = (Qars[i]);
				scrcardTrue.BackText.text = "O";

				// On the last chunk no later chunk exists, so the false card shows "?".
				if (i == Qars.Length - 1)
				{
					scrcardFalse.frontText.text = "?";
					scrcardFalse.BackText.text = "X";
				}
				else
				{
					// The distractor index runs from i+1 to Qars.Length−1; with 4 chunks at step 1
					// it is 2 or 3.
					int falseintAns = UnityEngine.Random.Range(i + 1, Qars.Length);
					scrcardFalse.frontText.text = (Qars[falseintAns]);
					scrcardFalse.BackText.text = "X";
				}
			}
			else
			{
				QuestionController.CurrentQuestion = QuestionController.CurrentQuestion + GetUnderbar(Qars[i]) + " ";
			}

		}
		// Review of a finished row: O ≥ 1 first sets the correct image, then the rate check sets
		// the state again.
		if (qdtr["isChecked"].ToString() == "1")
		{
			QuestionController.FlipAllCard(true);
			QuestionController.Qplaying = false;
			QuestionController.AnswerTimer.StopTimer();
			csAndroidKeyInput cak = QuestionController.cakr.dicuser[GameGlobals.mem_id];
			cak.tbstuinput.text = qdtr["SAns"].ToString();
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
			// The rate is 100 − X/stepcnt×100, so X=2 with stepcnt=5 gives 60 and state 2; it
			// drops below zero once misses outnumber chunks.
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
			QuestionController.PlaySnd(GameGlobals.bookmediaPath+"/" + qdtr["snd"].ToString());
			QuestionController.CmStartTimer(8);
			QuestionController.GetAllSans();
		}
        else
        {
			QuestionController.Qplaying = true;
			QuestionController.CmStartTimer(15);
			QuestionController.TvQmain.text = QuestionController.CurrentQuestion;
            // The sentence sound plays only at step 0, not on each later chunk, and a snd equal to
            // "<idx>.mp3" is played from the "k"-prefixed file.
            if (Convert.ToInt32(qdtr["step"]) == 0)
            {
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
	}

	/// <summary>
	/// Function words that open a new chunk, matched only as exact, case-sensitive tokens.
	/// </summary>
	private string[] cutterfront = new string[] { "it", "is", "am","are","their","but", "and", "at", "near", "which", "very", "when", "where", "what", "of", "be", "in", "on", "to", "who", "that", "this", "has", "have", "can", "will", "would", "with", "were", "was", "a", "an", "my", "your", "his", "its", "our", "your", "their", "need" };
	private string[] cutterback = new string[] { "over" };
	public void makechunk(ref DataRow qdtr)
	{
		string dbtext = qdtr["Que"].ToString();

		char[] cc1 = new char[] { ' ' };
		string[] strarr = dbtext.Trim().Split(cc1, System.StringSplitOptions.RemoveEmptyEntries);

		for (int i = 0; i < strarr.Length; i++)
		{
			strarr[i] = strarr[i].Trim();
			strarr[i] = strarr[i].Replace("\n", "");

			if (!strarr[i].Equals(""))
			{
				if (Array.IndexOf(cutterfront, strarr[i]) >= 0)
				{
					strarr[i] = "|" + strarr[i];
				}
				if (Array.IndexOf(cutterback, strarr[i]) >= 0)
				{
					strarr[i] = strarr[i] + "|";
				}
				if (strarr[i].Contains(",") || strarr[i].Contains("!") || strarr[i].Contains(".") || strarr[i].Contains("?"))
				{
					strarr[i] = strarr[i] + "|";
				}

			}
		}
		// A '|' ending one word next to a '|' opening the next appear as "| |" after the join and
		// collapse to one break.
		string strnew = String.Join(" ", strarr);
		strnew = strnew.Replace("| |", "|");
		char[] cc2 = new char[] { '|' };
		if (strnew.Contains("|"))
		{
			// RemoveEmptyEntries drops the empty pieces from a leading or trailing '|'.
			strarr = strnew.Split(cc2, System.StringSplitOptions.RemoveEmptyEntries);
			strnew = String.Join("|", strarr);
		}
		else if (strarr.Length > 0)
		{
			strarr = new string[] { strnew };
		}

		// A blank Que gives no tokens, so it is stored as "|" with stepcnt 1.
		if (strarr.Length == 0)
		{
			qdtr["stepcnt"] = 1;
			strnew = "|" + strnew;
		}
		else
		{
			qdtr["stepcnt"] = strarr.Length;
		}
		qdtr["Que"] = strnew;
	}

	/// <summary>
	/// Returns one underscore per character, spaces included.
	/// </summary>
	private string GetUnderbar(string inputext)
	{
		string outstr = "";
		for(int i = 0; i < inputext.Length; i++)
        {
			outstr = outstr + "_";
        }
		return outstr;
	}


}
