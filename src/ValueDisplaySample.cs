/*
 * Start launches an endless coroutine that raises the value displays by random steps of 0 or 1
 * every 0.1 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ChartsAndGraphs3D;

public class ValueDisplaySample : MonoBehaviour
{

    public List<ValueDisplay> ValueDisplays;


    void Start()
    {
        StartCoroutine(Loop());
    }

    IEnumerator Loop()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.1f);
            // The last three entries are skipped here; with ten displays, 0 to 6 rise
            // independently, 8 and 9 share draw py, and 7 gets none.
            for (int i = 0; i < ValueDisplays.Count - 3; i++)
            {
                ValueDisplays[i].IncreaseValue(Random.Range(0, 2));
            }
            int py = Random.Range(0, 2);
            ValueDisplays[9].IncreaseValue(py);
            ValueDisplays[8].IncreaseValue(py);
        }
    }

    void Update()
    {

    }
}
