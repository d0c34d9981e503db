/*
 * On start, stores the persistent data path as the root path, restores the remember toggle from
 * PlayerPrefs "tgreme" (it is on when the key is missing) and resets pre_books_idx and
 * pre_panel_idx to 0. A coroutine then fetches the stored version, and any mismatch with
 * GameGlobals.ver shows updatepanel. Each frame rungirl eases toward target on its unlocked axes.
 */
using UnityEngine;
using Firebase;
using Firebase.Database;
using System;
using static GameGlobals;
using Firebase.Storage;
using Firebase.Auth;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class scrloginmain : MonoBehaviour
{
    // Use this for initialization
    public Toggle reme;
    public GameObject rungirl;
    public GameObject target;
    public GameObject updatepanel;
    public bool posLockX;
    public bool posLockY;
    public bool posLockZ;
    public FirebaseRecordStore rb;
    void Start()
    {
        GameGlobals.RootPath = Application.persistentDataPath;
        if (PlayerPrefs.GetInt("tgreme", 1) == 1) reme.isOn = true; else reme.isOn = false;
        checkupdate();
        pre_books_idx = 0;
        pre_panel_idx = 0;
    }


    // Update is called once per frame
    void Update()
    {
        if (target != null)
        {
            Vector3 attractTarget;
            attractTarget = VectorWithAxisMask(rungirl.transform.position, target.transform.position);
            // The Lerp factor is a fraction of the remaining gap: at 60 fps each frame covers
            // about 0.8 percent of it, so the motion slows near target.
            rungirl.transform.position = Vector3.Lerp(rungirl.transform.position, attractTarget, Time.deltaTime * 0.5f);

        }
    }
    /// <summary>
    /// Axes whose lock flag is set keep the current coordinate; the others take the target's.
    /// </summary>
    Vector3 VectorWithAxisMask(Vector3 defaultVector, Vector3 target)
    {

        Vector3 result = defaultVector;

        if (posLockX == false)
        {
            result.x = target.x;
        }
        if (posLockY == false)
        {
            result.y = target.y;
        }
        if (posLockZ == false)
        {
            result.z = target.z;
        }

        return result;
    }
    public void openupdateurl()
    {
        Application.OpenURL("http://updates.example/2020/01/13/gmtrainnerbeta/");
    }
    public void checkupdate()
    {
        if (rb == null)
        {
            rb = new FirebaseRecordStore();
        }

        // The snapshot value goes through Convert.ToInt32, and a remote version above or below ver
        // opens the panel; nothing here hides it again.
        StartCoroutine(rb.Getversion((DataSnapshot outsnap) =>
        {
            if (Convert.ToInt32(outsnap.Value) != GameGlobals.ver) updatepanel.SetActive(true);
        }));
    }
}
