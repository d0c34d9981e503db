/*
 * Holds only a public Qcontroller reference and runs no logic.
 */
using UnityEngine;

public class QSubjective : MonoBehaviour
{
	public Qcontroller QuestionController;
}
