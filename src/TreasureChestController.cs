/*
 * Plays a chest-opening sound chosen by id; ids other than 0 and 1 play nothing.
 */
using UnityEngine;

public class TreasureChestController : MonoBehaviour
{
    public void OnOpened(int id)
    {
        if (id == 0)
        {
            AudioManager.SingletonMonoBehaviour<AudioManager.SEManager>.Instance.Play("SE/Nyu2");
        }
        else if (id == 1)
        {
            AudioManager.SingletonMonoBehaviour<AudioManager.SEManager>.Instance.Play("SE/OpenTheTreasureChest");
        }
    }
}
