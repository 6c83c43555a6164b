// Stand-in for the Basic Motions asset's character controller (namespace GalriDex): it only keeps
// the state that ChangeState sets.
using UnityEngine;

namespace GalriDex
{
    public enum CharacterState { Idle, Walk }

    public class BasicMotionsCharacterController : MonoBehaviour
    {
        public CharacterState state { get; private set; }
        public void ChangeState(CharacterState newState) => state = newState;
    }
}
