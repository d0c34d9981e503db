using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One battle room in the room list: its title, description and the room's key.
/// </summary>
public class csroomitem : MonoBehaviour
{
    public Text tbTitle;
    public Text tbDesc;
    public string roomname;

    public void SetTitle(string title)
    {
        tbTitle.text = title;
    }

    public void Setdesc(string desc)
    {
        tbDesc.text = desc;
    }
}
