// Stand-in for the store asset ChartsAndGraphs3D: a line chart's values and a value display.
using System.Collections.Generic;
using UnityEngine;

namespace ChartsAndGraphs3D
{
    public class LineChart : MonoBehaviour
    {
        public List<float> StaticValues = new List<float>();
        public void AddValue(float value) => StaticValues.Add(value);
    }

    public class ValueDisplay : MonoBehaviour
    {
        public float Value;
        public void IncreaseValue(float amount) => Value += amount;
    }
}
