/*
 * Lays out a multiple-choice question on up to five numbered cards. It plays the row's sound,
 * loads its image and marks the card matching m_nowAns with O on its back and the others with X.
 * CurrentQuestion is split at the circled numbers ① to ⑤ into a question stem and card texts. A
 * row with isChecked set is shown as a finished review with the answer, explanation and the
 * student's submission; otherwise play opens and the timer starts. CurrentQuestion and m_nowAns
 * come from the shared Qcontroller, so they must be set before showq runs.
 */
using DG.Tweening.Core.Easing;
using Firebase.Database;
using System;
using System.Data;
using UnityEngine;
using UnityEngine.UI;
using NAudio.Wave;
using DG.Tweening;
using UnityEngine.Playables;
using System.Linq;

public class QObjective : MonoBehaviour
{
	public Qcontroller QuestionController;

	/// <summary>
	/// Trims the text, then removes every "\n", so an inner "\r" stays; null gives an empty string.
	/// </summary>
	public string oneline(string inputstr)
	{
		if(inputstr == null)
		{
			return "";
		}
		return (inputstr).Trim().Replace("\n", "");
	}

	public void showq(ref DataRow dtr)
	{
		// Five narrower 300×400 cards are used, with choice layers 3–5 shown; the circled-number
		// split below may hide cards again.
		QuestionController.m_card1.GetComponent<RectTransform>().sizeDelta = new UnityEngine.Vector2(300, 400);
		QuestionController.m_card2.GetComponent<RectTransform>().sizeDelta = new UnityEngine.Vector2(300, 400);
		QuestionController.m_nextcard.GetComponent<RectTransform>().sizeDelta = new UnityEngine.Vector2(300, 400);
		QuestionController.TvQmain.fontSize = 45;

		QuestionController.m_card3.gameObject.SetActive(true);
		QuestionController.m_card4.gameObject.SetActive(true);
		QuestionController.m_card5.gameObject.SetActive(true);
		QuestionController.ChoiceLayer3.gameObject.SetActive(true);
		QuestionController.ChoiceLayer4.gameObject.SetActive(true);
		QuestionController.ChoiceLayer5.gameObject.SetActive(true);
		QuestionController.m_nextcard.gameObject.SetActive(false);

		QuestionController.PlaySnd(GameGlobals.bookmediaPath+"/" + dtr["snd"].ToString());
		Sprite spr = QuestionController.img_Getsprite($"{GameGlobals.bookmediaPath}/{dtr["img"].ToString()}");
		QuestionController.img_Set(QuestionController.QuestionImage, spr);
		int iAns = 1;
		// m_nowAns is parsed as the answer number, falling back to 1 when it is not an integer. It
		// is parsed again after the "{!!" step, and that second value picks the card.
		if (!int.TryParse(QuestionController.m_nowAns, out iAns)) iAns = 1;
		// A question holding "{!!" is passed to RandomQuestion, and the row's Ans is then
		// overwritten with m_nowAns.
		if (QuestionController.CurrentQuestion.Contains("{!!"))
		{
			QuestionController.CurrentQuestion = QuestionController.RandomQuestion(QuestionController.CurrentQuestion, false);
			dtr["Ans"] = QuestionController.m_nowAns;
		}
		// With subbool off, checkq in the dictation and sentence quizzes does not clear or refocus
		// the text input.
		QuestionController.subbool = false;
		if (!int.TryParse(QuestionController.m_nowAns, out iAns)) iAns = 1;
		QuestionController.m_card1.frontText.text = "1";
		QuestionController.m_card2.frontText.text = "2";
		QuestionController.m_card3.frontText.text = "3";
		QuestionController.m_card4.frontText.text = "4";
		QuestionController.m_card5.frontText.text = "5";
		QuestionController.m_card1.BackText.text = "X";
		QuestionController.m_card2.BackText.text = "X";
		QuestionController.m_card3.BackText.text = "X";
		QuestionController.m_card4.BackText.text = "X";
		QuestionController.m_card5.BackText.text = "X";

		scrcard scrnow;

		// A number outside 1–5 falls back to card 1.
		switch (iAns)
		{
			case 1: scrnow = QuestionController.m_card1; break;
			case 2: scrnow = QuestionController.m_card2; break;
			case 3: scrnow = QuestionController.m_card3; break;
			case 4: scrnow = QuestionController.m_card4; break;
			case 5: scrnow = QuestionController.m_card5; break;
			default: scrnow = QuestionController.m_card1; break;
		}
		scrnow.BackText.text = "O";

		// Text before ① becomes the stem in vdoText, and each circled-number segment fills the
		// next card. "Q ①a ②b ③c" gives cards a, b and c with cards 4 and 5 hidden; card 4's text
		// is emptied and card 5 keeps "5".
		if (QuestionController.CurrentQuestion.Contains("①"))
		{
			// Only the first ① counts: taking index 1 keeps just the text between it and any
			// second ①.
			string strTempQue = (QuestionController.CurrentQuestion).Split('①')[0];
			QuestionController.vdoText.text = strTempQue; //문제입니다.

			strTempQue = (QuestionController.CurrentQuestion).Split('①')[1];
			if (strTempQue.Contains("②"))
			{ //5문항
				QuestionController.m_card1.frontText.text = oneline((strTempQue).Split('②')[0]);
				strTempQue = (strTempQue).Split('②')[1];
			}
			else
			{//종료
				QuestionController.m_card1.frontText.text = oneline(strTempQue);
				strTempQue = "";
			}

			if (strTempQue.Contains("③"))
			{ //5문항
				QuestionController.m_card2.frontText.text = oneline((strTempQue).Split('③')[0]);
				strTempQue = (strTempQue).Split('③')[1];
				QuestionController.m_card3.gameObject.SetActive(true);
			}
			else
			{//종료
				QuestionController.m_card2.frontText.text = oneline(strTempQue);
				strTempQue = "";
				QuestionController.m_card3.gameObject.SetActive(false);
			}

			if (strTempQue.Contains("④"))
			{ //5문항
				QuestionController.m_card3.frontText.text = oneline((strTempQue).Split('④')[0]);
				strTempQue = (strTempQue).Split('④')[1];
				QuestionController.m_card4.gameObject.SetActive(true);
			}
			else
			{//종료
				QuestionController.m_card3.frontText.text = oneline(strTempQue);
				strTempQue = "";
				QuestionController.m_card4.gameObject.SetActive(false);
			}

			if (strTempQue.Contains("⑤"))
			{ //5문항
				QuestionController.m_card4.frontText.text = oneline((strTempQue).Split('⑤')[0]);
				strTempQue = (strTempQue).Split('⑤')[1];
				QuestionController.m_card5.frontText.text = oneline(strTempQue);
				QuestionController.m_card5.gameObject.SetActive(true);
			}
			else
			{//종료
				QuestionController.m_card4.frontText.text = oneline(strTempQue);
				strTempQue = "";
				QuestionController.m_card5.gameObject.SetActive(false);
			}
		}

		// Review of a finished row: cards flipped, timer stopped and the saved pick restored. Only
		// an O value of exactly "1" counts as correct here.
		if (dtr["isChecked"].ToString() == "1")
		{
			QuestionController.FlipAllCard(true);
			QuestionController.Qplaying = false;
			QuestionController.AnswerTimer.StopTimer();
			csAndroidKeyInput cak = QuestionController.cakr.dicuser[GameGlobals.mem_id];
			cak.tbstuinput.text = dtr["SAns"].ToString();
			if (dtr["O"].ToString() == "1")
			{
				QuestionController.CorrectImage.SetActive(true);
				cak.setstate(1);
			}
			else
			{
				QuestionController.WrongImage.SetActive(true);
				cak.setstate(2);
			}
			QuestionController.TvQmain.text = QuestionController.CurrentQuestion + "\r\n" + dtr["Ans"].ToString() + "\r\n" + dtr["QExplain"].ToString()
		  + "\r\n\r\n 제출 : " + dtr["SAns"].ToString();
			QuestionController.GetAllSans();
		}
        else
        {
			QuestionController.Qplaying = true;
			QuestionController.CmStartTimer(15);
			QuestionController.TvQmain.text = QuestionController.CurrentQuestion;

		}

	}




}
