/*
 * Holds a map chip's entry direction and turn code.
 */
using UnityEngine;

namespace Sea
{
    public class MapChip : MonoBehaviour
    {
        public int inDirection;     //進入方向（0→北、1→東、2→西、3→南）
        public int outDirection;    //進行方向（0→左、1→右、-1→まっすぐ）
    }
}
