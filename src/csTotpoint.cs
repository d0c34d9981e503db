/*
 * Builds an UPDATE that adds GetP to a student's point, daypoint, monthpoint and imtpoint and a
 * tenth of it to lemon, with ifnull treating NULL columns as 0.
 */
using UnityEngine;
using Gb = GameGlobals;

public class csTotpoint : MonoBehaviour
{
    /// <summary>
    /// Returns an empty string when Gb.PreSchoolId_idxTot or GetP is 0. Example: GetP 50 adds 50 to
    /// each point column and 5 to lemon.
    /// </summary>
    public string SetTotPoint_Getsql(string mem_id, double GetP)     //소속 에따른  total 포인트
    {
        if (Gb.PreSchoolId_idxTot == 0)
            return "";

        if (GetP == 0)
            return "";

        return string.Format("update user  set point = ifnull(point,0) + {0}, "
                           + " daypoint = ifnull(daypoint,0) + {0}, monthpoint = ifnull(monthpoint,0) + {0},  "
                           + "lemon = ifnull(lemon,0) + {2}, imtpoint = ifnull(imtpoint,0) + {0} "
                      
                           + "where power = 'student' and  id = '{1}';"
                           , GetP, (mem_id ?? "").Replace("'", "''"), GetP * 0.10);
    }

}
