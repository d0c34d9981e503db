using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Finish report panel: score, study time, rank and one more line.
/// </summary>
public class crReportWindows : MonoBehaviour
{
    public Text tbScore;
    public Text tbTime;
    public Text tbRank;
    public Text tbExtra;

    public void SetText(string score, string time, string rank, string extra)
    {
        tbScore.text = score;
        tbTime.text = time;
        tbRank.text = rank;
        tbExtra.text = extra;
    }
}
