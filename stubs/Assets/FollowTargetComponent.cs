// Stand-in for the store asset Fizzik.FollowTargetComponent: the game declares a field of this type
// and calls nothing of it, so the type alone stands here.
using UnityEngine;

namespace Fizzik
{
    public class FollowTargetComponent : MonoBehaviour
    {
        public GameObject target;
    }
}
