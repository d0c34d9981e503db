/*
 * Relays the start, pause and stop buttons to every CircularTimer in circularTimers and writes the
 * matching status word into text; DidFinishedTimer only sets "Finished".
 */
using UnityEngine;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{

	public CircularTimer[] circularTimers;
	public Text text;

	public void StartTimer()
	{
		text.text = "Start";
		foreach (CircularTimer circularTimer in circularTimers)
		{
			circularTimer.StartTimer();
		}
	}

	public void PauseTimer()
	{
		text.text = "Pause";
		foreach (CircularTimer circularTimer in circularTimers)
		{
			circularTimer.PauseTimer();
		}
	}

	public void StopTimer()
	{
		text.text = "Stop";
		foreach (CircularTimer circularTimer in circularTimers)
		{
			circularTimer.StopTimer();
		}
	}

	public void DidFinishedTimer()
	{
		text.text = "Finished";
	}
}
