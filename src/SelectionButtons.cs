/*
 * Shows a preview video object while the pointer is over a stage button and hides every preview
 * when the pointer leaves. The video to show is chosen from the name of the object this component
 * sits on, so each button needs its own copy.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SelectionButtons : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Preview objects for the five buttons; any of them may be left empty.
    /// </summary>
    [SerializeField] private GameObject challenge1Video;
    [SerializeField] private GameObject challenge2Video;
    [SerializeField] private GameObject challenge3Video;
    [SerializeField] private GameObject schoolVideo;
    [SerializeField] private GameObject seaVideo;

    // Start is called before the first frame update
    private void Start()
    {
        HideAllVideos();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Hiding first leaves at most one preview visible, and an object name that matches no case
        // leaves all of them hidden.
        HideAllVideos();

        // The choice uses the host object's name, not the event data.
        switch (gameObject.name)
        {
            case "Challenge1Button":
                if (challenge1Video != null)
                {
                    challenge1Video.SetActive(true);
                }
                break;

            case "Challenge2Button":
                if (challenge2Video != null)
                {
                    challenge2Video.SetActive(true);
                }
                break;

            case "Challenge3Button":
                if (challenge3Video != null)
                {
                    challenge3Video.SetActive(true);
                }
                break;

            case "SchoolButton":
                if (schoolVideo != null)
                {
                    schoolVideo.SetActive(true);
                }
                break;
            case "SeaButton":
                if (seaVideo != null)
                {
                    seaVideo.SetActive(true);
                }
                break;
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        HideAllVideos();
    }

    /// <summary>
    /// Each field is null-checked, so leaving any video unassigned in the Inspector is allowed.
    /// </summary>
    private void HideAllVideos()
    {
        if (challenge1Video != null)
        {
            challenge1Video.SetActive(false);
        }

        if (challenge2Video != null)
        {
            challenge2Video.SetActive(false);
        }

        if (challenge3Video != null)
        {
            challenge3Video.SetActive(false);
        }

        if (schoolVideo != null)
        {
            schoolVideo.SetActive(false);
        }

        if (seaVideo != null)
        {
            seaVideo.SetActive(false);
        }
    }
}
