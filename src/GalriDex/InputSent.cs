/*
 * Holds movement, turn and action inputs as plain fields; Clear resets them so one instance can be
 * reused for the next input.
 */
using UnityEngine;

namespace GalriDex { 
    public class InputSent
    {
        public Vector2 movement;
        public float turn;
        public bool jump;
        public bool walk;
        public bool runSlide;
        public bool roll;
        public bool crouch;
        public bool sprint;

        /// <summary>
        /// The values match the field defaults, so a cleared object is equal to a new one.
        /// </summary>
        public void Clear() //Clear all values to the initaliser
        {
            movement = Vector2.zero;
            turn = 0;
            jump = false;
            walk = false;
            runSlide = false;
            roll = false;
            crouch = false;
            sprint = false;
        }
    }
}
