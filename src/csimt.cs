/*
 * MonoBehaviour with an empty constructor and no fields or behavior.
 */
using UnityEngine;

using DG.Tweening;



public class csimt : MonoBehaviour
{


    public csimt()
    {
    }



}
