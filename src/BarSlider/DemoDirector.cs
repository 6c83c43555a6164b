/*
 * Logs a message when OnButtonClicked receives a button named DwellButton; any other name is
 * ignored.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BarSlider
{
    public class DemoDirector : MonoBehaviour
    {
        public void OnButtonClicked(Button button)
        {
            switch (button.name)
            {
                case "DwellButton":
                    Debug.Log("Dwell Button Pushed.");
                    break;
            }
        }

    }
}
