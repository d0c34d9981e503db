/*
 * Holds the state of one connected key device: the logged-in member, the typed key buffer, a block
 * flag and the score. It also holds the text fields and the correct and wrong images that show
 * this state on screen.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class csAndroidKeyInput : MonoBehaviour
{
    public TextMeshProUGUI tbstuinput;
    public TextMeshProUGUI tb_score;
    public TextMeshProUGUI tb_percent;
    public TextMeshProUGUI tb_getpt;
    public Text tbmem_nickname;
    public string mem_id;
    public string nickname;
    public string korname;
    public GameObject wrongImage;
    public GameObject correctImage;

    public int nowqstate;
    public bool logined;
    public string keyBuffer;
    public bool keyBlock;
    public int score;
    public int totalq;
    public double getpt = 0;
    public double getpt_record = 0;

    public void refreshState()
    {
        tb_score.text = score.ToString();
        // The shown points are the recorded total plus the points gained now, so 120 and 5 show
        // "125pt".
        tb_getpt.text = (getpt_record + getpt).ToString() + "pt";
    }

    public void setstate(int stateidx)
    {
        // 0 hides both marks, 1 shows only the correct image, and 2 shows only the wrong one. Any
        // other value leaves both images as they are.
        switch (stateidx)
        {
            case 0:
                correctImage.SetActive(false);
                wrongImage.SetActive(false);
                break;
            case 1:
                correctImage.SetActive(true);
                wrongImage.SetActive(false);
                break;
            case 2:
                correctImage.SetActive(false);
                wrongImage.SetActive(true);
                break;
        }
    }

    public void SetStuInput(string inputstr)
    {
        tbstuinput.text = inputstr;
    }
}
