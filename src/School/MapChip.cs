using UnityEngine;

namespace School
{
    public class MapChip : MonoBehaviour
    {
        // N:0, E:1, W:2, S:3 inDirection is direction from previous position
        // inDirection is run first. then, outDirection run.
        public int inDirection = 0;
        public int outDirection = 0;
    }
}
